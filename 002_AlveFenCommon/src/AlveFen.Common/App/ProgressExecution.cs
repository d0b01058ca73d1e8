/*
 * Wraps a Progress so that it starts on construction and stops on Dispose, which lets a using
 * block bracket a long operation. The text comes either from a ready Progress or from a resource
 * string looked up through the application's UI mediator and formatted with args.
 */
using System;
using System.Linq.Expressions;

namespace AlveFen.Common.App {
  public class ProgressExecution: IDisposable {
    public Progress Progress { get; private set; }
    public ProgressExecution(Progress progress) {
      Progress = progress;
      Progress.Start();
    }
    public ProgressExecution(string resourceKey, string[] args, double count = 0, bool isIndeterminate = false, bool canCancel = false, bool isVisible = true) {
      var ui = AppController.GetInstance().UIMediator;
      var text = ui.GetResourceString(resourceKey, "");
      // With null args the resource text is used unformatted. The count-only overload passes an
      // empty array, which still runs string.Format, so any braces in that text must be valid
      // format items.
      if(args != null)
        text = string.Format(text, args);
      Progress = new Progress(text, count, isIndeterminate, canCancel, isVisible);
      Progress.Start();
    }
    public ProgressExecution(string resourceKey, double count, bool isIndeterminate = false, bool canCancel = false, bool isVisible = true): this(resourceKey, new string[0], count, isIndeterminate, canCancel, isVisible) {
    }

    /// <summary>
    /// This is an explicit implementation, so Dispose is reached only through an IDisposable
    /// reference, as a using statement does.
    /// </summary>
    void IDisposable.Dispose() {
      Progress.Stop();
    }
  }
}
