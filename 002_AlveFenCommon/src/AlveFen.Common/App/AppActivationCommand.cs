/*
 * Implements every command of the license activation screen as one class whose behaviour is chosen
 * by its key string, with Register adding one instance per key to a command set. For each key,
 * IsVisible and DoCanExecute read the activation object held by the app controller and the shared
 * activation view model. DoExecute either moves the view model's page navigation or calls the
 * activation object, then shows an error or steps back through the pages depending on the result.
 * DoBeforeExecute clears the error flag and shows the progress bar; DoAfterExecute hides the
 * progress bar again.
 */
using AlveFen.FFrx;
using AlveFen.FFrx.Mvc;
using AlveFen.Common.Mvc;
using System;

namespace AlveFen.Common.App
{
    public class AppActivationCommand : RichCommand
    {
        public AppActivationCommand(string key, object targetObject = null) : base(key, targetObject)
        {
        }

        public const string CmdActivationNavigateActivateOnline = "CmdActivationNavigateActivateOnline";
        public const string CmdActivationNavigateActivateOffline = "CmdActivationNavigateActivateOffline";
        public const string CmdActivationNavigateEvaluateOffline = "CmdActivationNavigateEvaluateOffline";
        public const string CmdActivationNavigateBack = "CmdActivationNavigateBack";
        public const string CmdActivationActivateOnline = "CmdActivationActivateOnline";
        public const string CmdActivationActivateOffline = "CmdActivationActivateOffline";
        public const string CmdActivationEvaluateOnline = "CmdActivationEvaluateOnline";
        public const string CmdActivationEvaluateOffline = "CmdActivationEvaluateOffline";
        public const string CmdActivationRefreshOnline = "CmdActivationRefreshOnline";
        public const string CmdActivationReset = "CmdActivationReset";
        public const string CmdActivationBuy = "CmdActivationBuy";
        public const string CmdActivationExit = "CmdActivationExit";

        /// <summary>
        /// The two offline navigation keys appear only after a failure: the product must not be
        /// activated, the command must be executable, and the view model must report an error.
        /// Refresh and Reset follow IsEnabled. Every other key is shown only while the product is
        /// not activated.
        /// </summary>
        public override bool IsVisible
        {
            get
            {
                // Without an assigned app controller there is no activation object, so every
                // command is hidden.
                if (Activation == null)
                    return false;
                switch (Key)
                {
                    case CmdActivationNavigateActivateOffline:
                    case CmdActivationNavigateEvaluateOffline:
                        if (Activation.IsActivated == false && DoCanExecute())
                            return ViewModel.ShowError;
                        return false;
                    case CmdActivationRefreshOnline:
                    case CmdActivationReset:
                        return IsEnabled;
                    default:
                        return Activation.IsActivated == false;
                }
            }
        }

        protected override bool ActivationRequired => false;

        private AppActivationViewModel ViewModel => AppActivationViewModel.GetInstance();

        /// <summary>
        /// Yields null when no controller instance exists, which IsVisible and the general branch
        /// of DoCanExecute check before using it.
        /// </summary>
        private AppActivation Activation => AppController.IsInstanceAssigned() ? AppController.GetInstance().Activation : null;

        public static void Register(MvcCommandSet commandSet)
        {
            commandSet.Add(new AppActivationCommand(CmdActivationNavigateActivateOnline));
            commandSet.Add(new AppActivationCommand(CmdActivationNavigateActivateOffline));
            commandSet.Add(new AppActivationCommand(CmdActivationNavigateEvaluateOffline));
            commandSet.Add(new AppActivationCommand(CmdActivationNavigateBack));
            commandSet.Add(new AppActivationCommand(CmdActivationActivateOnline));
            commandSet.Add(new AppActivationCommand(CmdActivationActivateOffline));
            commandSet.Add(new AppActivationCommand(CmdActivationEvaluateOnline));
            commandSet.Add(new AppActivationCommand(CmdActivationEvaluateOffline));
            commandSet.Add(new AppActivationCommand(CmdActivationRefreshOnline));
            commandSet.Add(new AppActivationCommand(CmdActivationReset));
            commandSet.Add(new AppActivationCommand(CmdActivationBuy));
            commandSet.Add(new AppActivationCommand(CmdActivationExit));
        }

        /// <summary>
        /// Refresh and Reset are decided before the null and activated checks below, because they
        /// apply to an already activated product. Refresh needs a non-evaluation, long-term
        /// activation. Reset needs any non-evaluation activation.
        /// </summary>
        protected override bool DoCanExecute()
        {
            switch (Key)
            {
                case CmdActivationRefreshOnline:
                    if (Activation.IsActivated && Activation.IsEvaluation == false)
                        return Activation.IsLongTermActivation;
                    return false;
                case CmdActivationReset:
                    if (Activation.IsActivated)
                        return Activation.IsEvaluation == false;
                    return false;
            }

            // From here on, commands only apply while the product is not activated.
            if (Activation == null || Activation.IsActivated)
                return false;
            // A runtime version conflict blocks every key except Exit. A visible progress bar or a
            // requested exit blocks every key, including Exit.
            if (ViewModel == null || (Activation.CLRVersionConflict && Key != CmdActivationExit) || ViewModel.ShowProgressBar || ViewModel.Exit)
                return false;
            switch (Key)
            {
                case CmdActivationNavigateActivateOnline:
                    // Each navigation command is disabled while its target page is already
                    // current, so it cannot push the same page twice.
                    return ViewModel.Navigation.Current != ViewModel.ActivateOnlineViewModel;
                case CmdActivationNavigateActivateOffline:
                    return ViewModel.Navigation.Current != ViewModel.ActivateOfflineViewModel;
                case CmdActivationNavigateEvaluateOffline:
                    return ViewModel.Navigation.Current != ViewModel.EvaluateOfflineViewModel;
                case CmdActivationNavigateBack:
                    return ViewModel.Navigation.CanNavigateBack();
                case CmdActivationActivateOnline:
                case CmdActivationActivateOffline:
                case CmdActivationEvaluateOnline:
                case CmdActivationEvaluateOffline:
                    return !Activation.IsActivated;
                case CmdActivationBuy:
                    return true;
                case CmdActivationExit:
                    return !ViewModel.Exit;
                default:
                    return false;
            }
        }

        protected override void DoBeforeExecute()
        {
            base.DoBeforeExecute();
            // Clearing the error flag first means a failure in DoExecute sets it afresh. Showing
            // the progress bar makes DoCanExecute false for every key until DoAfterExecute runs.
            ViewModel.ShowError = false;
            ViewModel.ShowProgressBar = true;
        }

        protected override void DoAfterExecute()
        {
            // Hiding the progress bar lets DoCanExecute pass again.
            ViewModel.ShowProgressBar = false;
            base.DoAfterExecute();
        }

        protected override void DoExecute()
        {
            switch (Key)
            {
                case CmdActivationNavigateActivateOnline:
                    ViewModel.Navigation.Navigate(ViewModel.ActivateOnlineViewModel);
                    break;
                case CmdActivationNavigateActivateOffline:
                    ViewModel.Navigation.Navigate(ViewModel.ActivateOfflineViewModel);
                    break;
                case CmdActivationNavigateEvaluateOffline:
                    ViewModel.Navigation.Navigate(ViewModel.EvaluateOfflineViewModel);
                    break;
                case CmdActivationNavigateBack:
                    ViewModel.Navigation.NavigateBack(1);
                    // If one step back lands on the evaluate-online page, a second step skips past
                    // it, so Back never stops on that page.
                    if (ViewModel.Navigation.Current is AppActivationEvaluateOnlineViewModel)
                        ViewModel.Navigation.NavigateBack(1);
                    break;
                case CmdActivationActivateOnline:
                    // On success one page is removed, leaving the online form. On failure the form
                    // stays open with the error flag set.
                    if (Activation.ActivateOnline(ViewModel.ActivateOnlineViewModel.LicenseKey))
                        ViewModel.Navigation.NavigateBack(1);
                    else
                        ViewModel.ShowError = true;
                    break;
                case CmdActivationActivateOffline:
                    // On success two pages are removed: the offline form and the page it was
                    // reached from. On failure the error page is pushed.
                    if (Activation.Activate(ViewModel.ActivateOfflineViewModel.LicenseKey, ViewModel.ActivateOfflineViewModel.LicenseOwner, ViewModel.ActivateOfflineViewModel.ActivationKey))
                        ViewModel.Navigation.NavigateBack(2);
                    else
                    {
                        ViewModel.ShowError = true;
                        ViewModel.Navigation.Navigate(ViewModel.ErrorViewModel);
                    }
                    break;
                case CmdActivationEvaluateOnline:
                    // A successful online evaluation leaves navigation unchanged. A failure pushes
                    // the evaluate-online page with the error flag set.
                    if (!Activation.EvaluateOnline())
                    {
                        ViewModel.ShowError = true;
                        ViewModel.Navigation.Navigate(ViewModel.EvaluateOnlineViewModel);
                    }
                    break;
                case CmdActivationEvaluateOffline:
                    // The evaluation key is passed with an empty string as the second argument. On
                    // success or failure the pages change as in the offline activation case.
                    if (Activation.Evaluate(ViewModel.EvaluateOfflineViewModel.EvaluationKey, ""))
                        ViewModel.Navigation.NavigateBack(2);
                    else
                    {
                        ViewModel.ShowError = true;
                        ViewModel.Navigation.Navigate(ViewModel.ErrorViewModel);
                    }
                    break;
                case CmdActivationRefreshOnline:
                    bool activated = false;
                    // The online call runs inside the progress scope. The scope is disposed before
                    // any message box is shown.
                    using (var progress = new ProgressExecution("Label_CmdActivationRefreshOnline", 0d, true, false, true))
                    {
                        activated = Activation.ActivateOnline(Activation.LicenseKey);
                    }
                    // A failed refresh tells the user the product is not licensed and then exits
                    // the application. A successful refresh only shows an information message.
                    if (activated == false)
                    {
                        AppController.GetInstance().UIMediator.ShowMessage(AppController.GetInstance().UIMediator.GetResourceString("Label_Activation"), AppController.GetInstance().UIMediator.GetResourceString("Label_Activation_NotLicensed") + Environment.NewLine + AppController.GetInstance().UIMediator.GetResourceString("Label_CmdActivationExit"), MessageType.Error);
                        AppController.GetInstance().UIMediator.ApplicationExit();
                    }
                    else
                        AppController.GetInstance().UIMediator.ShowMessage(AppController.GetInstance().UIMediator.GetResourceString("Label_Activation"), AppController.GetInstance().UIMediator.GetResourceString("Label_Activation_Licensed"), MessageType.Information);
                    break;
                case CmdActivationReset:
                    // Nothing changes unless the user confirms. After Reset(true) the user is told
                    // the activation was reset, and the application exits.
                    if (AppController.GetInstance().UIMediator.ConfirmMessage(AppController.GetInstance().UIMediator.GetResourceString("Label_Activation"), AppController.GetInstance().UIMediator.GetResourceString("Message_Activation_AskReset"), MessageType.Confirmation))
                    {
                        Activation.Reset(true);
                        AppController.GetInstance().UIMediator.ShowMessage(AppController.GetInstance().UIMediator.GetResourceString("Label_Activation"), AppController.GetInstance().UIMediator.GetResourceString("Message_Activation_Reset"), MessageType.Information);
                        AppController.GetInstance().UIMediator.ApplicationExit();
                    }
                    break;
                case CmdActivationBuy:
                    AppController.GetInstance().UIMediator.OpenURL(AppController.GetInstance().Homepage);
                    break;
                case CmdActivationExit:
                    // Setting Exit makes DoCanExecute false for every key from now on.
                    ViewModel.Exit = true;
                    break;
            }
        }
    }
}
