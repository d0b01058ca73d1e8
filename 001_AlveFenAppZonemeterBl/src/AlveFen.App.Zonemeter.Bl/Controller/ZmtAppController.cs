/*
 * Configures the Zonemeter application singleton. Initialize sets the name, prefix, file
 * extension, file version and activation, and then runs the base initialization. Startup creates
 * the main view model and wires the recent-documents list so each chosen path opens in a fresh
 * ZmtProjectContext. Command-line arguments ending in the application's extension are opened the
 * same way. Shutdown is allowed only after every project context has closed, and it then releases
 * the recent-documents list.
 */
using System;
using AlveFen.Common.App;
using AlveFen.Common.Geometry;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Objects;
using AlveFen.FFrx.Mvc;
using AlveFen.FFrx.Persistence;
using AlveFen.FFrx.Persistence.Xml;
using AlveFen.App.Zonemeter.Model;
using AlveFen.App.Zonemeter.ViewModel;

namespace AlveFen.App.Zonemeter.Controller
{
    public class ZmtAppController : AppController
    {
        protected ZmtAppController() { }

        public MvcContext DeployContext { get { return MvcContext; } }

        protected override string PrivateKey { get { return "XXXXX-XXXXX-XXXXX-XXXXX-XXXXX"; } }

        /// <summary>
        /// Creates the shared instance lazily on the first call; later calls return the object
        /// already held in instance, cast to this type.
        /// </summary>
        public new static ZmtAppController GetInstance()
        {
            if (instance == null)
            {
                instance = new ZmtAppController();
            }
            if (!instance.GetType().IsAssignableFrom(typeof(ZmtAppController))) {  throw new InvalidOperationException("Invalid AppObject-Instance!"); }
            return (ZmtAppController)instance;
        }
        public override void Startup()
        {
            base.Startup();
            ZmtMainViewModel.GetInstance();
            // The callback opens a picked path in a new context; OpenFromFile selects an existing
            // context instead if that path is already open.
            RecentDocuments.GetInstance().Initialize((string s) => { new ZmtProjectContext().OpenFromFile(s); }, 10);
        }
        public override bool CanShutdown()
        {
            // Shutdown may proceed only when every open project context agreed to close; a
            // cancelled save prompt stops it.
            return ZmtProjectContext.CloseAll();
        }
        public override void Shutdown()
        {
            RecentDocuments.GetInstance().Finish();
            base.Shutdown();
        }
        public override bool ExecuteCommandLineArgs(string[] parameter)
        {
            var result = base.ExecuteCommandLineArgs(parameter);
            // Each argument with the extension, for example "plan.zmp" when the extension is
            // "zmp", is opened; result becomes true once any file opens, even if the base handled
            // nothing.
            foreach (var s in parameter)
            {
                if (s.EndsWith("." + GetInstance().AppFileExtension))
                {
                    // Touches the main view model singleton before opening, the same way Startup
                    // does.
                    ZmtMainViewModel.GetInstance();
                    new ZmtProjectContext().OpenFromFile(s);
                    result =  true;
                }
            }
            UIMediator.ApplicationBringToFront();
            return result;
        }

        protected override void Initialize()
        {
            AppName = "ZONEmeter";
            AppPrefix = "Zmt";
            AppFileExtension = "zmp";
            AppFileVersion = new Version("1.2");
            Activation = new AppActivation(PrivateKey, null, 2014, 2016);
            // The application fields are assigned before base.Initialize runs.
            base.Initialize();
        }
    }
}
