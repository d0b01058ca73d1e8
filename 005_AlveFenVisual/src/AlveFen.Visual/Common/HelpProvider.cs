using System.Diagnostics;
using System.IO;

namespace AlveFen.Wpf.Common {
    /// <summary>
    /// Opens topics of the program's compiled HTML help (CHM) in the Windows help viewer
    /// </summary>
    public static class HelpProvider {
        public static string DefaultHelpFile { get; set; }

        public static void ShowHelpTopic(string helpFile, string topic) {
            if (string.IsNullOrEmpty(helpFile) || !File.Exists(helpFile)) {
                return;
            }
            Process.Start(new ProcessStartInfo("hh.exe", "\"" + helpFile + "::/" + topic + ".htm\"") { UseShellExecute = true });
        }
    }
}
