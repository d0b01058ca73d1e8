using AlveFen.Common.App;
using AlveFen.FFrx.Mvc;
using AlveFen.FFrx.MetaData;

namespace AlveFen.Common.Mvc
{
    /// <summary>
    /// ViewModel is an intermediary between a <see cref="AlveFen.FFrx.Common.Objects.RichObservableObject"/> and its view.
    /// </summary>
    public class RichViewModel : MvcViewModel
    {
        #region Fields
        /// <summary>
        /// Member of Property Commands.
        /// </summary>
        MvcCommandSet commands;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="RichViewModel" /> class.
        /// </summary>
        public RichViewModel() : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RichViewModel" /> class.
        /// </summary>
        /// <param name="key">Key to associate with the control in the identifier.</param>
        protected RichViewModel(string key) : base(key)
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the activation of the main AppController.
        /// </summary>
        /// <value>The AppActivation of the application.</value>
        public static AppActivation Activation
        {
            get
            {
                // Unlike RichCommand.UIMediator, this does not test IsInstanceAssigned, so an
                // AppController must be assigned before access.
                return AppController.GetInstance().Activation;
            }
        }

        /// <summary>
        /// Commands for this object, or from parent.
        /// </summary>
        public virtual MvcCommandSet Commands
        {
            get
            {
                if (commands == null)
                {
                    // Without its own set, this view model uses the set of its nearest
                    // RichViewModel ancestor that has one. The walk ends with null at a parent
                    // that is absent or not a RichViewModel. Setting null restores inheritance.
                    var parentVM = Parent as RichViewModel;

                    if (parentVM == null)
                    {
                        return null;
                    }

                    return parentVM.Commands;
                }

                return commands;
            }

            set
            {
                commands = value;
            }
        }

        /// <summary>
        /// Title of the View.
        /// </summary>
        public virtual string ViewTitle
        {
            get
            {
                // The resource key is built from Key, e.g. Key "Settings" gives "Label_Settings".
                return AppController.GetInstance().UIMediator.GetResourceString(string.Format("Label_{0}", Key), "");
            }
        }
        #endregion
    }
}
