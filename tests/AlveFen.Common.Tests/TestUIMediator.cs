/*
 * Records every message, confirmation text, opened URL and exit request in Messages, in the order
 * they are called. Culture is kept in a field. SetCulture stores the new culture before raising
 * CultureChanged, and GetResourceString reads it on every call. Settings are written to an
 * XmlConfig file inside Folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AlveFen.Common.App;
using AlveFen.FFrx.Persistence.Config;

namespace AlveFen.Common.Tests
{
    /// <summary>
    /// The test double of the user interface: resources answer their key (prefixed by the culture, if it is not "en"), messages are recorded,
    /// confirmations answer <see cref="ConfirmAnswer"/> (or are cancelled, <see cref="ConfirmCancel"/>), settings live in a temporary folder.
    /// </summary>
    public class TestUIMediator : IUIMediator
    {
        /// <summary>
        /// The Guid gives each mediator instance its own folder, so settings written by one test
        /// instance never appear in another.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "alvefen-app-" + Guid.NewGuid().ToString("N"));

        public readonly List<string> Messages = new List<string>();

        public bool ConfirmAnswer { get; set; }

        public bool ConfirmCancel { get; set; }

        public event Action<string> CultureChanged;

        public event Action<object> OnRefreshAll;

        public string ApplicationPath => Folder;

        public Version ApplicationVersion => new Version(1, 0);

        public IConfig CreateConfig(string applicationName, ConfigScope scope, ConfigPermission permission)
        {
            // The folder is created only when a config is requested. CreateDirectory does nothing
            // if the folder already exists.
            Directory.CreateDirectory(Folder);
            return new XmlConfig(Path.Combine(Folder, "Settings.config"), "tester", scope, permission);
        }

        public void ShowMessage(string caption, string message, MessageType type = MessageType.None) => Messages.Add(message);

        public void ShowMessageAsync(string caption, string message, MessageType type = MessageType.None) => Messages.Add(message);

        /// <summary>
        /// canceled is set from ConfirmCancel before the question is asked. With ConfirmAnswer true
        /// and ConfirmCancel true, the method returns false and reports canceled, and the message
        /// is recorded once by the overload it calls.
        /// </summary>
        public bool ConfirmMessage(string caption, string message, out bool canceled, MessageType type = MessageType.None)
        {
            canceled = ConfirmCancel;
            return ConfirmMessage(caption, message, type) && !canceled;
        }

        public bool ConfirmMessage(string caption, string message, MessageType type = MessageType.None)
        {
            Messages.Add(message);
            return ConfirmAnswer;
        }

        /// <summary>
        /// onResult is called synchronously, before this method returns.
        /// </summary>
        public void ConfirmMessageAsync(Action<bool> onResult, string caption, string message, MessageType type = MessageType.None) =>
            onResult(ConfirmMessage(caption, message, type));

        private string culture = "en";

        /// <summary>
        /// After SetCulture("de"), the key "Title" is returned as "de:Title". The fallback is never
        /// used.
        /// </summary>
        public string GetResourceString(string key, string fallback = "") => culture == "en" ? key : culture + ":" + key;

        public void OpenURL(string url) => Messages.Add(url);

        /// <summary>The file that the open and save dialogs answer; null cancels them.</summary>
        public string FileName { get; set; }

        /// <summary>
        /// fileName is always assigned, even when it is null. A null FileName makes both dialog
        /// methods return false.
        /// </summary>
        public bool OpenFile(string format, string ext, out string fileName) => (fileName = FileName) != null;

        public bool SaveFile(string format, string ext, out string fileName) => (fileName = FileName) != null;

        public void InitCulture() { }

        public string[] GetAvailableCultures() => new[] { "en", "de" };

        public string GetCultureDisplayName(string culture) => culture;

        public string GetCulture() => culture;

        /// <summary>
        /// The parameter hides the field, so this.culture is the field. It is assigned before the
        /// event is raised, so handlers that call GetCulture already see the new value.
        /// </summary>
        public void SetCulture(string culture) => CultureChanged?.Invoke(this.culture = culture);

        public double InchInPixel() => 96;

        public void RefreshAll() => OnRefreshAll?.Invoke(this);

        public void ShowHelp() { }

        public void ShowDiagnostics() { }

        public void ApplicationBringToFront() { }

        /// <summary>
        /// Exiting only records "exit", so a test can check for the request while the test process
        /// keeps running.
        /// </summary>
        public void ApplicationExit() => Messages.Add("exit");
    }
}
