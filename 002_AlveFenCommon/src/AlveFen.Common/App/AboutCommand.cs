/*
 * Exposes the About screen's review action as MVC commands: Register adds one instance per key to
 * a command set, and both availability and execution switch on Key and forward to the shared
 * AboutViewModel.
 */
using AlveFen.FFrx.Mvc;

namespace AlveFen.Common.App
{
    public class AboutCommand : Mvc.RichCommand
    {
        public AboutCommand(string key, object targetObject = null)
            : base(key, targetObject)
        {
        }

        /// <summary>
        /// Looked up on every access rather than cached, so it can be null; DoCanExecute checks for
        /// that before dispatching.
        /// </summary>
        private AboutViewModel ViewModel
        {
            get { return AboutViewModel.GetInstance(); }
        }

        public const string CmdAboutSendReview = "CmdAboutSendReview";

        public static void Register(AlveFen.FFrx.Mvc.MvcCommandSet commandSet)
        {
            commandSet.Add(new AboutCommand(CmdAboutSendReview));
            commandSet.Add(new AboutCommand(CmdExit));
        }

        protected override bool NeedsRefresh()
        {
            return true;
        }

        protected override bool DoCanExecute()
        {
            if (ViewModel == null)
            {
                return false;
            }
            switch (Key)
            {
                case CmdAboutSendReview:
                    return ViewModel.CanSendReview();
                // Every key other than CmdAboutSendReview reports false here.
                default:
                    return false;
            }
        }

        protected override void DoExecute()
        {
            switch (Key)
            {
                case CmdAboutSendReview:
                    {
                        ViewModel.SendReview();
                    } break;
            }
        }
    }
}
