using System;

namespace AlveFen.Common.App {
  /// <summary>
  /// The application's controller, one instance per process: each product derives its own and assigns <c>instance</c>
  /// in its GetInstance. The start sets the UIMediator (the seam to the user interface). (The rest: issue 5.)
  /// </summary>
  public abstract class AppController {
    protected static AppController instance;

    public static AppController GetInstance() {
      if (instance == null) {
        throw new InvalidOperationException("No AppController instance assigned!");
      }
      return instance;
    }

    public static bool IsInstanceAssigned() {
      return instance != null;
    }

    public IUIMediator UIMediator { get; set; }
  }
}
