/*
 * A single view model drives the activation window on top of the application's activation object,
 * which it sets as its observable. Its private constructor registers the activation commands,
 * restores a stored licence when possible, creates the online, offline, evaluation and error
 * sub-view-models, and registers value injections. Each injection pairs a read transform with an
 * optional write transform; for example, the proxy fields pass through to ProductService.
 * GetInstance builds the instance lazily, only once an AppController exists, and ReActivate reuses
 * the online page for renewing a long-term licence.
 */
using AlveFen.FFrx;
using AlveFen.FFrx.Mvc;
using AlveFen.FFrx.Persistence;
using AlveFen.FFrx.Persistence.Config;
using AlveFen.Common.Mvc;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;

namespace AlveFen.Common.App
{
  public class AppActivationViewModel : RichViewModel
  {
    /// <summary>
    /// Lazily set by GetInstance; stays null until an AppController instance is assigned.
    /// </summary>
    static AppActivationViewModel instance;
    private AppActivationViewModel()
      : base("Activation")
    {
      this.OnCreate();
      this.Commands = new AlveFen.FFrx.Mvc.MvcCommandSet(AppController.GetInstance().MvcContext);
      this.Commands.RegisterCommands(typeof(AppActivationCommand));
      this.MetaSession = AppController.GetInstance().MetaSession;

      this.Observable = Activation;
      this.Navigation = new MvcViewModelNavigation(this);
      this.Navigation.Navigate(this);

      // The stored licence is not restored when the runtime is too old, and an already activated
      // licence is kept as it is.
      if (!Activation.CLRVersionConflict && !Activation.IsActivated) {
        Activation.ActivateFromConfiguration(AlveFen.FFrx.Persistence.Config.ConfigScope.All);
      }
      this.ActivateOnlineViewModel = this.UpdateSingle<AppActivationActivateOnlineViewModel>("ActivationOnline");
      this.ActivateOfflineViewModel = this.UpdateSingle<AppActivationActivateOfflineViewModel>("ActivationOffline");
      this.EvaluateOnlineViewModel = this.UpdateSingle<AppActivationEvaluateOnlineViewModel>("ActivationEvaluateOnline");
      this.EvaluateOfflineViewModel = this.UpdateSingle<AppActivationEvaluateOfflineViewModel>("ActivationEvaluateOffline");
      this.ErrorViewModel = this.UpdateSingle<AppActivationErrorViewModel>("ActivationError");
      // An empty or missing owner is shown as "-".
      this.RegisterValueInjection("LicenseOwner", (p, v) => { return !string.IsNullOrEmpty(v as string) ? v : "-"; }, null);

      this.ShowProgressBar = false;
      this.ShowError = false;
      this.Exit = false;
      // Setting ShowError to any value also hides the language choice; the value itself passes
      // through unchanged.
      this.RegisterValueInjection("ShowError", null, (p,v)=> { this.UpdateField("ShowLanguage", false); return v; });
      this.RegisterValueInjection("CLRVersionConflictText", (p, v) => { return string.Format(AppController.GetInstance().UIMediator.GetResourceString("Label_CLRVersionConflict"), Activation.CLRVersionRequired); }, null);

      if (Activation.CLRVersionConflict) {
        // Subscribed only for a runtime conflict, so that the conflict text, built from a resource
        // string, is rebuilt on each full refresh.
        AppController.GetInstance().UIMediator.OnRefreshAll += OnRefresh;
      }
      // The language choice appears only while there is no error and the product is not activated.
      this.RegisterValueInjection("ShowLanguage", (p, v) => { return (!(this.ShowError || this.AsDynamic.IsActivated)); }, null);
      this.RegisterValueInjection("ShowNotActivated", (p, v) => { return !Activation.IsActivated && !Activation.CLRVersionConflict; }, null);
      // Read once at construction: an activated product hides the window from the taskbar and
      // keeps it on top.
      this.AsDynamic.ShowInTaskbar = !this.AsDynamic.IsActivated;
      this.AsDynamic.Topmost = this.AsDynamic.IsActivated;

      // The host is trimmed before ProductService stores it.
      this.RegisterValueInjection("ProxyHost", (p, v) => { return ProductService.ProxyHost; }, (p, v) => { string host = (v as string).Trim(); ProductService.ProxyHost = host; return host; });
      this.RegisterValueInjection("ProxyPort", (p, v) => { return ProductService.ProxyPort; }, (p, v) => { int port = (int)v; ProductService.ProxyPort = port; return port; });
      this.AsDynamic.LanguageViewModel = LanguageViewModel.GetInstance();


      this.RegisterValueInjection("OfflineActivationURL", (p, v) => { return ProductService.EncaseUrl((string)v); }, null);
      this.RegisterValueInjection("OfflineEvaluationURL", (p, v) => { return ProductService.EncaseUrl((string)v); }, null);
      // Shows From alone when To is not greater than From; otherwise it shows "From-To".
      this.RegisterValueInjection("ProductCopyrightYears", (p, v) => { return ((dynamic)p).ProductCopyrightYearFrom.ToString() + (((dynamic)p).ProductCopyrightYearTo > ((dynamic)p).ProductCopyrightYearFrom ? "-" + ((dynamic)p).ProductCopyrightYearTo.ToString() : ""); }, null);
      // Splits AppName at its first non-upper-case character: "ABCdef" gives prefix "ABC" and
      // suffix "def". A name with no leading capitals gives an empty prefix.
      this.RegisterValueInjection("ProductNamePrefix", (p, v) => { return new string(AppController.GetInstance().AppName.TakeWhile(c=>char.IsUpper(c)).ToArray()); }, null);
      this.RegisterValueInjection("ProductNameSuffix", (p, v) => { return new string(AppController.GetInstance().AppName.SkipWhile(c=>char.IsUpper(c)).ToArray()); }, null);
    }

    public AppActivationActivateOnlineViewModel ActivateOnlineViewModel { get; private set; }
    public AppActivationActivateOfflineViewModel ActivateOfflineViewModel { get; private set; }
    public AppActivationEvaluateOnlineViewModel EvaluateOnlineViewModel { get; private set; }
    public AppActivationEvaluateOfflineViewModel EvaluateOfflineViewModel { get; private set; }
    public AppActivationErrorViewModel ErrorViewModel { get; private set; }
    public MvcViewModelNavigation Navigation { get; private set; }


    public bool ShowProgressBar {
      get { return this.AsDynamic.ShowProgressBar; }
      set { this.AsDynamic.ShowProgressBar = value; }
    }

    public bool Exit {
      get { return this.AsDynamic.Exit; }
      set { this.AsDynamic.Exit = value; }
    }

    public bool ShowError {
      get { return this.AsDynamic.ShowError; }
      set { this.AsDynamic.ShowError = value; }
    }

    // typed for the view: WPF converts the port typed as text to the number the injection stores
    public int ProxyPort {
      get { return this.AsDynamic.ProxyPort; }
      set { this.AsDynamic.ProxyPort = value; }
    }
    /// <summary>
    /// Returns null while no AppController instance is assigned, and later calls then create the
    /// instance.
    /// </summary>
    public static AppActivationViewModel GetInstance()
    {
      if (instance == null && AppController.IsInstanceAssigned())
      {
        instance = new AppActivationViewModel();
      }

      return instance;
    }

    /// <summary>
    /// Does nothing unless a long-term licence is past its 30 days. Otherwise it opens the online
    /// activation page and runs its command with true.
    /// </summary>
    public void ReActivate()
    {
      if (Activation.RequiresReActivation)
      {
        this.Navigation.Navigate(this.ActivateOnlineViewModel);
        this.Commands["AppActivation"]["CmdActivationActivateOnline"].Execute(true);
      }
    }


    private void OnRefresh(object sender)
    {
      // Re-evaluates every injected field, including the runtime conflict text.
      this.UpdateFields(true);
    }
  }
}
