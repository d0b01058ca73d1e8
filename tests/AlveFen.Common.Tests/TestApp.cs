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
            if (instance == null)
            {
                TestDispatchers.Start();
                var controller = new TstAppController { UIMediator = new TestUIMediator() };
                instance = controller;
                controller.Startup();
                controller.Configuration.WriteValue("ProductServiceUrl", Stub.BaseAddress);
            }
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

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>
    /// The test double of the user interface: resources answer their key, messages are recorded,
    /// confirmations answer <see cref="ConfirmAnswer"/>, settings live in a temporary folder.
    /// </summary>
    public class TestUIMediator : IUIMediator
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "alvefen-app-" + Guid.NewGuid().ToString("N"));

        public readonly List<string> Messages = new List<string>();

        public bool ConfirmAnswer { get; set; }

        public event Action<string> CultureChanged;

        public event Action<object> OnRefreshAll;

        public string ApplicationPath => Folder;

        public Version ApplicationVersion => new Version(1, 0);

        public IConfig CreateConfig(string applicationName, ConfigScope scope, ConfigPermission permission)
        {
            Directory.CreateDirectory(Folder);
            return new XmlConfig(Path.Combine(Folder, "Settings.config"), "tester", scope, permission);
        }

        public void ShowMessage(string caption, string message, MessageType type = MessageType.None) => Messages.Add(message);

        public void ShowMessageAsync(string caption, string message, MessageType type = MessageType.None) => Messages.Add(message);

        public bool ConfirmMessage(string caption, string message, out bool canceled, MessageType type = MessageType.None)
        {
            canceled = false;
            return ConfirmMessage(caption, message, type);
        }

        public bool ConfirmMessage(string caption, string message, MessageType type = MessageType.None)
        {
            Messages.Add(message);
            return ConfirmAnswer;
        }

        public void ConfirmMessageAsync(Action<bool> onResult, string caption, string message, MessageType type = MessageType.None) =>
            onResult(ConfirmMessage(caption, message, type));

        public string GetResourceString(string key, string fallback = "") => key;

        public void OpenURL(string url) => Messages.Add(url);

        public bool OpenFile(string format, string ext, out string fileName) => throw new NotSupportedException();

        public bool SaveFile(string format, string ext, out string fileName) => throw new NotSupportedException();

        public void InitCulture() { }

        public string[] GetAvailableCultures() => new[] { "en", "de" };

        public string GetCultureDisplayName(string culture) => culture;

        public string GetCulture() => "en";

        public void SetCulture(string culture) => CultureChanged?.Invoke(culture);

        public double InchInPixel() => 96;

        public void RefreshAll() => OnRefreshAll?.Invoke(this);

        public void ShowHelp() { }

        public void ShowDiagnostics() { }

        public void ApplicationBringToFront() { }

        public void ApplicationExit() => Messages.Add("exit");
    }
}
