/*
 * Backs the About view as a lazily created singleton that exposes product name parts, the display
 * version and a rating and review pair held in dynamic members. On construction it loads any saved
 * rating and review from the configuration. For evaluation or freeware activations with no saved
 * rating, it decides from a stored due date whether a rating prompt is pending, and rewrites that
 * date each time. CheckForRequireRatingDialog consumes the pending flag once and arms an
 * application exit after the next successful SendReview. SendReview posts the rating and review
 * online and stores them locally only when the service confirms.
 */
using System;
using System.Globalization;
using System.Linq;
using AlveFen.FFrx;
using AlveFen.FFrx.Mvc;
using AlveFen.FFrx.Persistence.Config;
using AlveFen.Common.Mvc;

namespace AlveFen.Common.App
{
  /// <summary>
  /// The application about content view model.
  /// It is a singleton object.
  /// </summary>
  public class AboutViewModel : RichViewModel
  {
    public const string OnlineRatingURL = "service/activate-online/";

    private static AboutViewModel instance = null;

    private bool ratingRequired = false;
    private bool exitAfterSend;


    private AboutViewModel()
      : base("About")
    {
      OnCreate();
      Commands = new MvcCommandSet(AppController.GetInstance().MvcContext);
      Commands.RegisterCommands(typeof(AboutCommand));
      MetaSession = AppController.GetInstance().MetaSession;
      // The prefix is the run of leading uppercase characters of AppName and the suffix is the
      // rest, so a name like "ABCtool" gives "ABC" and "tool".
      RegisterValueInjection("ProductNamePrefix",
        (p, v) => new string(AppController
          .GetInstance().AppName.TakeWhile(c => Char.IsUpper(c)).ToArray())
      );
      RegisterValueInjection("ProductNameSuffix",
        (p, v) => new string(AppController
          .GetInstance().AppName.SkipWhile(c => Char.IsUpper(c)).ToArray())
      );
      RegisterValueInjection("ProductVersion",
        (p, v) => AppController.GetInstance().AppVersionForDisplay
      );

      // Prepare data for product rating.

      ProductRating = AppController.GetInstance().Configuration
        .ReadIntValue("ProductRating", -1);
      ProductReview = AppController.GetInstance().Configuration
        .ReadStringValue("ProductReview", null);

      // Determine rating requirement from activation type and elapsed time.

      AppActivation activation = AppController.GetInstance().Activation;
      // A saved rating of zero or more skips the whole due-date check, so rated installs are never
      // prompted.
      if (ProductRating < 0 && (activation.IsEvaluation || activation.IsFreeware))
      {
        DateTime next = DateTime.Now.Date.AddDays(1);
        // Set before the try so that a stored date that cannot be parsed leaves the prompt
        // required.
        ratingRequired = true;
        try
        {
          // With nothing stored, the default is tomorrow, so the first run is not prompted and the
          // due date becomes tomorrow.
          string stored = AppController.GetInstance().Configuration
            .ReadStringValue("ProductRatingDate",
              next.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
          // a date stored in the culture's short form before is still read as it was written
          next = DateTime.TryParseExact(stored, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date)
            ? date : DateTime.Parse(stored);
          // A stored date of today or earlier makes the prompt due.
          ratingRequired = (next <= DateTime.Now.Date);
        }
        catch
        {
          // An invalid stored date keeps the rating required.
        }
        finally
        {
          if (ratingRequired)
          {
            // Once due, the date moves to tomorrow, so an unrated install is prompted at most once
            // per calendar day.
            next = DateTime.Now.Date.AddDays(1);
          }

          AppController.GetInstance().Configuration
            .WriteValue("ProductRatingDate",
              next.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
            );
        }
      }

      // Register and initialize product service view model.

      AsDynamic.ProductServiceViewModel = ProductServiceViewModel.GetInstance();
    }

    /// <summary>
    /// Pseudo property to signalize pending product rating.
    /// </summary>
    public bool RatingRequired
    {
      // Any rating of zero or more hides the prompt, even when the flag is still set.
      get { return ProductRating < 0 && ratingRequired; }
      set { ratingRequired = value; }
    }

    public int ProductRating
    {
      get
      {
        return AsDynamic.ProductRating;
      }
      set
      {
        AsDynamic.ProductRating = value;
      }
    }

    public string ProductReview
    {
      get
      {
        return AsDynamic.ProductReview;
      }
      set
      {
        AsDynamic.ProductReview = value;
      }
    }

    public static AboutViewModel GetInstance()
    {
      // Returns null until an AppController instance exists, and a later call retries the
      // creation.
      if (instance == null && AppController.IsInstanceAssigned())
      {
        instance = new AboutViewModel();
      }

      return instance;
    }

    public bool CanSendReview()
    {
      // The initial value of -1 means not rated, and zero counts as a rating.
      return ProductRating >= 0;
    }

    public void SendReview()
    {
      string identification = AppController.GetInstance().Activation.IdentificationKey;
      string result = String.Empty;

      string title = AppController.GetInstance().UIMediator.GetResourceString("Label_CmdAboutSendReview");
      string messageSent = AppController.GetInstance().UIMediator.GetResourceString("Label_About_Rating_Review_Sent");
      string messageSentError = AppController.GetInstance().UIMediator.GetResourceString("Label_About_Rating_Review_SentError");

      try
      {
        using (new ProgressExecution("Label_CmdAboutSendReview", 0, true))
        {
          result = ProductService.RequestOnlineContent(
            "service/product-review-online/",
            "identification_key=" + identification +
            "&rating=" + ProductRating.ToString() +
            "&review=" + Uri.EscapeDataString(ProductReview ?? ""),
            true,
            20000
          );
        }

        // Check for successfull response.

        if (result.ToLower() != "successfull")
        {
          // A response that does not match, ignoring case, is sent into the same error path as a
          // failed request.
          throw new Exception();
        }

        // Show successfull information.

        AppController.GetInstance().UIMediator.ShowMessage(
          title, messageSent, MessageType.None);
      }
      catch
      {
        AppController.GetInstance().UIMediator.ShowMessage(
          title, messageSentError, MessageType.Error);
        // Leaving here skips local storage, so a failed send keeps the install unrated and it may
        // be prompted again.
        return;
      }

      // Store local values.

      AppController.GetInstance().Configuration
        .WriteValue("ProductRating", ProductRating);

      AppController.GetInstance().Configuration
        .WriteValue("ProductReview", ProductReview);

      // The due date is set to today, and the saved rating stops any further prompts.
      AppController.GetInstance().Configuration
        .WriteValue("ProductRatingDate",
          DateTime.Now.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
        );

      // Optionally close aplication if rating was required at app start.

      if (exitAfterSend)
      {
        AppController.GetInstance().UIMediator.ApplicationExit();
      }
    }

    public bool CheckForRequireRatingDialog()
    {
      if (!RatingRequired)
      {
        return false;
      }

      // Clearing the flag makes this return true at most once for the singleton.
      RatingRequired = false;
      // This is the only place that arms the exit, so reviews sent from the About view without a
      // prompt leave the application running.
      exitAfterSend = true;

      return true;
    }
  }
}
