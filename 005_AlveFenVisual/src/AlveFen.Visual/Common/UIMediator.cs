/*
 * Implements the program's UI services on WPF: file dialogs, message boxes, resource lookup,
 * culture switching, window refresh, help, and bringing forward or closing the application. Nearly
 * every member sends its work to the UI thread through UIDispatcher, using Synchronize when a
 * value must come back and Invoke otherwise. Culture handling shares state across calls:
 * InitCulture scans the Languages folder into cultures and then calls SetCulture. SetCulture swaps
 * the language resource dictionaries it tracks in languageFiles, installs a CultureInfo with fixed
 * number and date formats, picks a help file, refreshes all windows and raises CultureChanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using AlveFen.Common.App;
using AlveFen.FFrx.Persistence.Config;
using AlveFen.FFrx.Threading;
using AlveFen.Wpf.Diagnostics;
using Microsoft.Win32;

namespace AlveFen.Wpf.Common
{
    public sealed class UIMediator : IUIMediator
    {
        /// <summary>
        /// Stays null until SetCulture first runs; until then GetCulture reports "en-US".
        /// </summary>
        private CultureInfo currentCulture;
        /// <summary>
        /// Lowercase file-name prefixes found by InitCulture, without duplicates;
        /// GetAvailableCultures returns a copy of this list.
        /// </summary>
        private List<string> cultures = new List<string>();
        /// <summary>
        /// Full paths of every language dictionary SetCulture has merged, so the next switch can
        /// find those dictionaries by Source and remove them.
        /// </summary>
        private List<string> languageFiles = new List<string>();

        public event Action<string> CultureChanged;
        public event Action<object> OnRefreshAll;

        public string ApplicationPath
        {
            // Uses the executing assembly's folder, while ApplicationVersion reads the entry
            // assembly, so the two can refer to different assemblies.
            get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
        }

        public Version ApplicationVersion
        {
            get { return Assembly.GetEntryAssembly().GetName().Version; }
        }

        public void OpenURL(string url)
        {
            // UseShellExecute lets the shell open the URL with its default handler instead of
            // starting it as a program.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }

        public bool OpenFile(string format, string ext, out string fileName)
        {
            // Out parameters cannot be captured by a lambda, so the dialog writes into this local,
            // which is copied to fileName after Synchronize returns.
            string file = "";

            var result = UIDispatcher.GetInstance().Synchronize<bool>(() =>
            {
                var dlg = new OpenFileDialog();
                dlg.DefaultExt = "." + ext;
                // For format "Text" and ext "txt" the filter reads "Text (.txt)|*.txt".
                dlg.Filter = string.Format("{0} (.{1})|*.{1}", format, ext);
                if (dlg.ShowDialog().Value)
                {
                    file = dlg.FileName;
                    return true;
                }
                file = "";
                return false;
            });

            fileName = file;
            return result;
        }

        public bool SaveFile(string format, string ext, out string fileName)
        {
            // Same flow as OpenFile, but with a save dialog.
            string file = "";

            var result = UIDispatcher.GetInstance().Synchronize<bool>(() =>
            {
                var dlg = new SaveFileDialog();
                dlg.DefaultExt = "." + ext;
                dlg.Filter = string.Format("{0} (.{1})|*.{1}", format, ext);
                if (dlg.ShowDialog().Value)
                {
                    file = dlg.FileName;
                    return true;
                }
                file = "";
                return false;
            });

            fileName = file;
            return result;
        }

        public IConfig CreateConfig(string applicationName, ConfigScope scope, ConfigPermission permission)
        {
            // Settings go to Settings.config in the folder AppController opens, keyed by the
            // current Windows user name, with a RegistryConfig for the same scope and permission
            // passed as the last argument.
            return new XmlConfig(Path.Combine(AppController.GetInstance().OpenApplicationDataFolder(), "Settings.config"),
                Environment.UserName,
                scope,
                permission,
                new RegistryConfig("SOFTWARE\\FFE-Tech", applicationName, scope, permission, false, true));
        }

        public void ShowMessage(string caption, string message, MessageType type = MessageType.None)
        {
            UIDispatcher.GetInstance().Synchronize(() =>
            {
                System.Windows.MessageBox.Show(message, caption, System.Windows.MessageBoxButton.OK, MessageTypeToImage(type));
            });
        }

        public void ShowMessageAsync(string caption, string message, MessageType type = MessageType.None)
        {
            // Differs from ShowMessage only in using Invoke, so no result is handed back to the
            // caller.
            UIDispatcher.GetInstance().Invoke(() =>
            {
                System.Windows.MessageBox.Show(message, caption, System.Windows.MessageBoxButton.OK, MessageTypeToImage(type));
            });
        }

        public bool ConfirmMessage(string caption, string message, out bool canceled, MessageType type = MessageType.None)
        {
            bool cancel = false;
            var result = UIDispatcher.GetInstance().Synchronize<bool>(() =>
            {
                // Yes gives true and canceled false, No gives false and canceled false, and any
                // other result gives false with canceled true.
                var res = System.Windows.MessageBox.Show(message, caption, System.Windows.MessageBoxButton.YesNoCancel, MessageTypeToImage(type));
                switch (res)
                {
                    case System.Windows.MessageBoxResult.Yes:
                        cancel = false;
                        return true;
                    case System.Windows.MessageBoxResult.No:
                        cancel = false;
                        return false;
                    default:
                        cancel = true;
                        return false;
                }
            });
            canceled = cancel;
            return result;
        }

        public bool ConfirmMessage(string caption, string message, MessageType type = MessageType.None)
        {
            return UIDispatcher.GetInstance().Synchronize<bool>(() =>
            {
                // Two-button form: any answer other than Yes returns false.
                return System.Windows.MessageBox.Show(message, caption, System.Windows.MessageBoxButton.YesNo, MessageTypeToImage(type)) == System.Windows.MessageBoxResult.Yes;
            });
        }

        public void ConfirmMessageAsync(Action<bool> onResult, string caption, string message, MessageType type = MessageType.None)
        {
            UIDispatcher.GetInstance().Invoke(() =>
            {
                // The answer is handed to onResult from the dispatcher call rather than returned.
                onResult(System.Windows.MessageBox.Show(message, caption, System.Windows.MessageBoxButton.YesNo, MessageTypeToImage(type)) == System.Windows.MessageBoxResult.Yes);
            });
        }

        public string GetResourceString(string key, string fallback = "")
        {
            return UIDispatcher.GetInstance().Synchronize<string>(() =>
            {
                // TryFindResource yields null for a missing key, so fallback is returned; a found
                // non-string resource is returned as its ToString text.
                var text = System.Windows.Application.Current.TryFindResource(key);
                if (text != null)
                    return text.ToString();
                return fallback;
            });
        }

        /// <summary>
        /// Initialize the current culture
        /// </summary>
        public void InitCulture()
        {
            // Cleared so that repeated calls rebuild the list instead of adding to it.
            cultures.Clear();

            // check available cultures in the Languages folder
            var folder = ApplicationPath + "\\Languages";
            if (Directory.Exists(folder))
            {
                foreach (var f in Directory.GetFiles(folder))
                {
                    var file = Path.GetFileName(f);
                    // Requiring index > 0 skips files with no dot or a leading dot;
                    // "de.Strings.xaml" yields "de".
                    int index = file.IndexOf(".");
                    if (index > 0)
                    {
                        var lang = file.Substring(0, index).ToLower();
                        if (!cultures.Contains(lang))
                            cultures.Add(lang);
                    }
                }
            }

            // Before any culture is set this is "en-US", which the dash cut reduces to "en";
            // "de-DE" likewise becomes "de".
            var current = GetCulture();

            // overwrite current for two part cultures
            if (current.Contains("-"))
                current = current.Substring(0, current.IndexOf("-"));

            // set current culture again to get correct resource files if it is not default supported
            SetCulture(current);
        }

        public string[] GetAvailableCultures()
        {
            return cultures.ToArray();
        }

        public string GetCultureDisplayName(string culture)
        {
            var cultureInfo = new CultureInfo(culture);
            cultureInfo.ClearCachedData();
            return cultureInfo.DisplayName;
        }

        public string GetCulture()
        {
            if (currentCulture == null)
                return new CultureInfo("en-US").Name;
            return currentCulture.Name;
        }

        public void SetCulture(string culture)
        {
            var dictionaryList = new List<System.Windows.ResourceDictionary>();
            // A snapshot is enumerated and the removals are done in a second loop, because
            // removing from the live collection while iterating over it would throw.
            foreach (System.Windows.ResourceDictionary md in System.Windows.Application.Current.Resources.MergedDictionaries.ToList())
            {
                if (md.Source != null && languageFiles.Contains(md.Source.OriginalString))
                {
                    dictionaryList.Add(md);
                } 
            }
            foreach (var md in dictionaryList)
            {
                System.Windows.Application.Current.Resources.MergedDictionaries.Remove(md);
            }

            var folder = ApplicationPath + "\\Languages";
            if (Directory.Exists(folder))
            {
                foreach (var f in Directory.GetFiles(folder))
                {
                    // Case-insensitive prefix match that includes the dot: "de" matches
                    // "DE.Strings.xaml" but not "deu.xaml", and every matching file is merged.
                    if (Path.GetFileName(f).ToLower().StartsWith(culture.ToLower() + "."))
                    {
                        System.Windows.Application.Current.Resources.MergedDictionaries.Add(
                            new System.Windows.ResourceDictionary()
                            {
                                Source = new Uri(f, UriKind.Absolute)
                            });
                        languageFiles.Add(f);
                    }
                }
            }
            
            currentCulture = new CultureInfo(culture);
            // Separators and patterns are overridden so that numbers and dates look the same in
            // every language: 3.5 prints as "3.5" even for "de", and short dates use yyyy-MM-dd.
            currentCulture.NumberFormat.NumberDecimalSeparator = ".";
            currentCulture.DateTimeFormat.DateSeparator = "-";
            currentCulture.DateTimeFormat.ShortDatePattern = "yyyy-MM-dd";
            currentCulture.DateTimeFormat.ShortTimePattern = "HH:mm";
            currentCulture.DateTimeFormat.LongTimePattern = "HH:mm:ss";
            // This default applies to threads that set no culture of their own; the running UI
            // thread is set separately below.
            CultureInfo.DefaultThreadCurrentCulture = currentCulture;

            // set culture of current thread as well
            UIDispatcher.GetInstance().Invoke(() =>
            {
                CultureInfo.CurrentCulture = currentCulture;
            }, false);
            UIDispatcher.GetInstance().Invoke(() =>
            {
                CultureInfo.CurrentUICulture = currentCulture;
            }, false);

            // Runs after the new dictionaries are merged, so the refresh and CultureChanged
            // handlers see the new resources.
            SetHelpFile(culture);

            // refresh all windows
            RefreshAll();

            // invoke event
            if (CultureChanged != null)
                CultureChanged(culture);
        }

        public double InchInPixel()
        {
            // Fixed at 96 because WPF measures in device-independent units of 1/96 inch.
            return 96.0;
        }

        // to refresh or update the host text boxes and others
        public void RefreshAll()
        {
            UIDispatcher.GetInstance().Invoke(() =>
            {
                // Clearing each window's DataContext and restoring it makes every binding
                // re-evaluate, picking up new resources and formats.
                foreach (System.Windows.Window win in System.Windows.Application.Current.Windows)
                {
                    var ds = win.DataContext;
                    win.DataContext = null;
                    win.DataContext = ds;
                }

                // Raised on the dispatcher after the windows are rebound, with this mediator as
                // the argument.
                if (OnRefreshAll != null)
                    OnRefreshAll(this);
            }, false);
        }

        public void ShowHelp()
        {
            // Opens the "Introduction" topic of whichever file SetHelpFile last chose.
            HelpProvider.ShowHelpTopic(HelpProvider.DefaultHelpFile, "Introduction");
        }

        public void ShowDiagnostics()
        {
            UIDispatcher.GetInstance().Invoke(() =>
            {
                new DiagnosticsDialog().ShowDialog();
            }, false);
        }

        public void ApplicationBringToFront()
        {
            UIDispatcher.GetInstance().Invoke(() =>
            {
                if (System.Windows.Application.Current.MainWindow != null)
                {
                    // A minimized window is restored first so that activating it actually shows
                    // it.
                    if (System.Windows.Application.Current.MainWindow.WindowState == System.Windows.WindowState.Minimized)
                        System.Windows.Application.Current.MainWindow.WindowState = System.Windows.WindowState.Normal;
                    System.Windows.Application.Current.MainWindow.Activate();
                    System.Windows.Application.Current.MainWindow.BringIntoView();
                }
            }, false);
        }

        public void ApplicationExit()
        {
            UIDispatcher.GetInstance().Invoke(() =>
            {
                if (System.Windows.Application.Current.MainWindow != null)
                {
                    // Closing the main window is tried first; Shutdown is used only when there is
                    // no main window.
                    System.Windows.Application.Current.MainWindow.Close();
                }
                else
                {
                    System.Windows.Application.Current.Shutdown();
                }
            }, false);
        }

        private System.Windows.MessageBoxImage MessageTypeToImage(MessageType type)
        {
            // Any type without a case, including None, shows no icon.
            switch (type)
            {
                case MessageType.Confirmation:
                    return System.Windows.MessageBoxImage.Question;
                case MessageType.Information:
                    return System.Windows.MessageBoxImage.Asterisk;
                case MessageType.Warning:
                    return System.Windows.MessageBoxImage.Exclamation;
                case MessageType.Error:
                    return System.Windows.MessageBoxImage.Hand;
                default:
                    return System.Windows.MessageBoxImage.None;
            }
        }

        private void SetHelpFile(string culture)
        {
            // For culture "de" and AppName "Viewer" this gives
            // "<ApplicationPath>\Help\de.Viewer.chm"; an empty culture drops the prefix and dot,
            // giving "Help\Viewer.chm".
            var helpFile = ApplicationPath + "\\Help\\" + culture + (string.IsNullOrEmpty(culture) ? "" : ".") + AppController.GetInstance().AppName + ".chm";
            if (File.Exists(helpFile))
                HelpProvider.DefaultHelpFile = helpFile;
            else
            {
                // A missing localized file triggers one retry with the culture-neutral name; if
                // that file is also missing, DefaultHelpFile keeps its previous value.
                if (!string.IsNullOrEmpty(culture))
                    SetHelpFile("");
            }
        }
    }
}
