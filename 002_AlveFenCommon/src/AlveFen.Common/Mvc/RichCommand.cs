using AlveFen.Common.App;
using AlveFen.FFrx.Mvc;

namespace AlveFen.Common.Mvc
{
    /// <summary>
    /// Rich command is a command with advanced features.
    /// </summary>
    public abstract class RichCommand : MvcCommand
    {
        #region Constants
        /// <summary>
        /// Standard command keys for the constructor. Each value equals its constant name.
        /// </summary>
        public const string CmdDocumentNew = "CmdDocumentNew";
        public const string CmdDocumentNewTab = "CmdDocumentNewTab";
        public const string CmdDocumentOpen = "CmdDocumentOpen";
        public const string CmdDocumentClose = "CmdDocumentClose";
        public const string CmdDocumentCloseAll = "CmdDocumentCloseAll";
        public const string CmdDocumentSave = "CmdDocumentSave";
        public const string CmdDocumentSaveAs = "CmdDocumentSaveAs";
        public const string CmdDocumentSaveAll = "CmdDocumentSaveAll";
        public const string CmdDocumentPrint = "CmdDocumentPrint";
        public const string CmdNew = "CmdNew";
        public const string CmdEdit = "CmdEdit";
        public const string CmdDelete = "CmdDelete";
        public const string CmdUndo = "CmdUndo";
        public const string CmdRedo = "CmdRedo";
        public const string CmdOk = "CmdOk";
        public const string CmdApply = "CmdApply";
        public const string CmdCancel = "CmdCancel";
        public const string CmdExecute = "CmdExecute";
        public const string CmdRefresh = "CmdRefresh";
        public const string CmdMoveUp = "CmdMoveUp";
        public const string CmdMoveDown = "CmdMoveDown";
        public const string CmdMoveLeft = "CmdMoveLeft";
        public const string CmdMoveRight = "CmdMoveRight";
        public const string CmdImport = "CmdImport";
        public const string CmdExport = "CmdExport";
        public const string CmdDownload = "CmdDownload";
        public const string CmdStart = "CmdStart";
        public const string CmdStop = "CmdStop";
        public const string CmdHelp = "CmdHelp";
        public const string CmdExit = "CmdExit";
        #endregion
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="RichCommand"/> class.
        /// </summary>
        /// <param name="key">Command name key.</param>
        /// <param name="targetObject">The target object.</param>
        protected RichCommand(string key, object targetObject = null) : base(key, targetObject)
        {
        }
        #endregion
        #region Properties
        /// <summary>
        /// Gets the UI mediator from the main <see cref="AppController"/> instance.
        /// </summary>
        /// <value>The UI mediator.</value>
        public IUIMediator UIMediator
        {
            get
            {
                // Null when no AppController has been assigned, so callers outside a running
                // application must check for null.
                return AppController.IsInstanceAssigned() ? AppController.GetInstance().UIMediator : null;
            }
        }

        /// <summary>
        /// Gets a displayable category.
        /// </summary>
        public override string Category
        {
            get
            {
                if (!AppController.IsInstanceAssigned())
                {
                    return string.Empty;
                }

                // Passes the concrete class name and the "Command" suffix to CleanName. With no
                // controller the category is empty rather than an exception.
                return AppController.GetInstance().CleanName(GetType().Name, "Command");
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is a background command (non-user interface command).
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is background; otherwise, <c>false</c>.
        /// </value>
        public virtual bool IsBackground
        {
            get
            {
                // By default the command runs on the calling thread.
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether activation is required for the command when executes?
        /// </summary>
        /// <value>
        ///   <c>true</c> if activation is required; otherwise, <c>false</c>.
        /// </value>
        protected virtual bool ActivationRequired
        {
            get
            {
                // Has an effect only together with a non-empty ActivationFeature. With the default
                // empty feature no activation check runs.
                return true;
            }
        }

        /// <summary>
        /// Gets the feature that must be activated to allow the execution of the command.
        /// </summary>
        /// <value>
        /// The activation feature name or empty if not needed.
        /// </value>
        protected virtual string ActivationFeature
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets a value indicating whether licence is required for the command when executes?
        /// </summary>
        /// <value>
        ///   <c>true</c> if licence is required; otherwise, <c>false</c>.
        /// </value>
        protected virtual bool LicenceRequired
        {
            get
            {
                // When true, the command is refused in an evaluation installation, whatever
                // features are activated.
                return false;
            }
        }
        #endregion
        #region Functions
        /// <summary>
        /// Checks that an AppController is assigned before calling the base class.
        /// </summary>
        public override bool CanExecute()
        {
            // Checked first because Execute and the properties dereference
            // AppController.GetInstance().
            return AppController.IsInstanceAssigned() &&
                   base.CanExecute();
        }

        /// <summary>
        /// Checks the common conditions, then calls the base class (in the background for a background command).
        /// </summary>
        public override void Execute(bool checkCanExecute = true)
        {
            // With checkCanExecute false, the caller must ensure an AppController is assigned,
            // since the next line uses it unconditionally.
            if (checkCanExecute && !CanExecute())
            {
                return;
            }

            var activation = AppController.GetInstance().Activation;

            // The licence check comes before the feature check, so an evaluation installation gets
            // the evaluation message, not the feature message. Each refusal shows a message and
            // returns without running the command.
            if (LicenceRequired && activation.IsEvaluation)
            {
                activation.ShowMessageNoEvaluationFeature();
                return;
            }

            if (this.ActivationRequired && !string.IsNullOrEmpty(this.ActivationFeature))
            {
                if (!activation.ContainsActivatedFeature(this.ActivationFeature))
                {
                    activation.ShowMessageNoLicensedFeature(this.ActivationFeature);
                    return;
                }
            }

            if (this.IsBackground)
            {
                // The checks above ran on the calling thread. base.Execute(false) keeps the base
                // from checking CanExecute again, here inside the background job.
                AppController.GetInstance().StartBackgroundJob(() =>
                {
                    base.Execute(false);
                }, true, null);
            }
            else
            {
                base.Execute(false);
            }
        }
        #endregion
    }
}
