/*
 * Wires the COVERmat application into the shared application framework. It sets the name, file
 * extension, file version and activation data before base initialization, and creates the main
 * view model on startup. It hooks recent-document reopening and command-line file arguments to
 * opening a new CMatProjectContext, and lets shutdown proceed only when every project context
 * agrees to close. GetInstance keeps a single controller in the base class's instance field.
 */
using AlveFen.Common.App;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Covermat.ViewModel;
using System;

namespace AlveFen.Product.Covermat.Controller
{
    public class CMatAppController : AppController
    {
        protected CMatAppController():base()
        {
        }

        public static readonly string ActivationFeature_Cutting = "CUTTING";

        public MvcContext DeployContext => MvcContext;

        protected override string PrivateKey => "XXXXX-XXXXX-XXXXX-XXXXX-XXXXX";

        /// <summary>
        /// Lazily creates the controller in the inherited instance field. If that field already
        /// holds an object of another AppController type, the cast is refused with an exception
        /// rather than returning a wrong singleton.
        /// </summary>
        public static CMatAppController GetInstance()
        {
            if (instance == null)
            {
                instance = new CMatAppController();
            }
            if (!(instance is CMatAppController))
            {
                throw new InvalidOperationException("Invalid AppObject-Instance!");
            }
            return (CMatAppController)instance;
        }

        public override void Startup()
        {
            base.Startup();

            // The result is discarded; the call is made only so the main view model singleton
            // exists before any document is opened.
            var _ = CMatMainViewModel.GetInstance();

            RecentDocuments.GetInstance().Initialize((s) =>
            {
                new CMatProjectContext().OpenFromFile(s);
            }, 10);


        }

        /// <summary>
        /// Shutdown is allowed only if CMatProjectContext.CloseAll returns true, so a project that
        /// refuses to close blocks application exit.
        /// </summary>
        public override bool CanShutdown()
        {
            return CMatProjectContext.CloseAll();
        }

        public override void Shutdown()
        {
            RecentDocuments.GetInstance().Finish();
            base.Shutdown();
        }

        /// <summary>
        /// Each argument ending in ".cmp" (the extension set in Initialize) is opened as a new
        /// project, and succeed becomes true if any was opened even when the base call failed. The
        /// window is brought to front in every case.
        /// </summary>
        public override bool ExecuteCommandLineArgs(string[] parameter)
        {
            var succeed = base.ExecuteCommandLineArgs(parameter);

            foreach (string para in parameter)
            {
                if (para.EndsWith("." + GetInstance().AppFileExtension))
                {
                    _ = CMatMainViewModel.GetInstance();
                    new CMatProjectContext().OpenFromFile(para);
                    succeed = true;
                }
            }

            UIMediator.ApplicationBringToFront();
            return succeed;

        }

        /// <summary>
        /// These properties are assigned before base.Initialize runs, so the base code sees the
        /// product-specific values.
        /// </summary>
        protected override void Initialize()
        {
            AppName = "COVERmat";
            AppPrefix = "CMat";
            AppFileExtension = "cmp";
            AppFileVersion = new Version("1.5");
            Activation = new AppActivation(PrivateKey, new[] { ActivationFeature_Cutting }, 2013, 2019, 1);
            base.Initialize();

        }
    }
}
