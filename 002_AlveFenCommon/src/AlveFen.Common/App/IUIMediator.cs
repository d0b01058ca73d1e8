/*
 * Defines message severities and the contract through which common code reaches the user
 * interface. That covers dialogs, file choosers, URLs, config creation, culture and resource
 * strings, help, diagnostics and application lifetime. Culture changes and refresh requests reach
 * listeners through the CultureChanged and OnRefreshAll events.
 */
using AlveFen.FFrx.Persistence.Config;
using System;

namespace AlveFen.Common.App {
  public enum MessageType {
    None,
    Confirmation,
    Information,
    Warning,
    Error,
  }
  public interface IUIMediator {
    event Action<string> CultureChanged;
    event Action<object> OnRefreshAll;
    string ApplicationPath { get; }
    Version ApplicationVersion { get; }
    void OpenURL(string url);
    bool OpenFile(string format, string ext, out string fileName);
    bool SaveFile(string format, string ext, out string fileName);
    IConfig CreateConfig(string applicationName, ConfigScope scope, ConfigPermission permission);
    void ShowMessage(string caption, string message, MessageType type = MessageType.None);
    void ShowMessageAsync(string caption, string message, MessageType type = MessageType.None);
    /// <summary>
    /// Besides the yes/no result, this overload reports through canceled whether the question was
    /// dismissed; the overload below has no such out value.
    /// </summary>
    bool ConfirmMessage(string caption, string message, out bool canceled, MessageType type = MessageType.None);
    bool ConfirmMessage(string caption, string message, MessageType type = MessageType.None);
    /// <summary>
    /// The method returns void, so the answer arrives only through onResult.
    /// </summary>
    void ConfirmMessageAsync(Action<bool> onResult, string caption, string message, MessageType type = MessageType.None);
    string GetResourceString(string key, string fallback = "");
    void InitCulture();
    string[] GetAvailableCultures();
    string GetCultureDisplayName(string culture);
    string GetCulture();
    void SetCulture(string culture);
    double InchInPixel();
    void RefreshAll();
    void ShowHelp();
    void ShowDiagnostics();
    void ApplicationBringToFront();
    void ApplicationExit();
  }
}
