using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using AlveFen.Common.App;
using AlveFen.FFrx.Persistence.Config;
using AlveFen.Stubs;

namespace AlveFen.Common.Tests
{
    /// <summary>
    /// The app controller of the tests, started as a product's start does, but without the splash screen:
    /// the tests begin behind the licence gate, with the placeholder private key.
    /// </summary>
    public class TstAppController : AppController
    {
        private TstAppController()
        {
        }

        protected override string PrivateKey => "XXXXX-XXXXX-XXXXX-XXXXX-XXXXX";

        public static TstAppController Start()
        {
            // Only the first call builds and starts the controller; later calls reuse it.
            if (instance == null)
            {
                TestDispatchers.Start();
                var controller = new TstAppController { UIMediator = new TestUIMediator() };
                // Assigned before Startup, so code calling GetInstance during startup finds this
                // controller.
                instance = controller;
                controller.Startup();
                // Points the product service at the local stub.
                controller.Configuration.WriteValue("ProductServiceUrl", Stub.BaseAddress);
            }
            // Runs on every call, because the UI dispatcher is bound to the calling thread, which
            // may differ between tests.
            TestDispatchers.Start();
            return (TstAppController)instance;
        }

        /// <summary>The product service stand-in, on a free port of this machine.</summary>
        public static ProductServiceStub Stub { get; } = new ProductServiceStub(FreePort());

        public static TestUIMediator UI => (TestUIMediator)GetInstance().UIMediator;

        protected override void Initialize()
        {
            AppName = "TestApp";
            AppPrefix = "Tst";
            AppFileExtension = "tst";
            AppFileVersion = new Version("1.2");
            Activation = new AppActivation(PrivateKey, new[] { "CUTTING" }, 2013, 2019, 1);
            base.Initialize();
        }

        /// <summary>
        /// Port 0 picks a free port; the listener is stopped so the stub can bind it, though
        /// another process could take it in between.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
