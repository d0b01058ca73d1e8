/*
 * Writes and reads a file header kept as an ffe-format processing instruction ahead of the XML
 * root, and decides whether a loaded file may be opened. WriteFFEFormat turns an FFEFormat into
 * pseudo-attributes and TryReadFFEFormat parses them back. Evaluate compares the result with the
 * expected format, asks the user through the UI mediator when they differ, and offers a backup
 * copy first.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AlveFen.Common.App;

namespace AlveFen.Common.Persistence.Xml
{
    /// <summary>
    /// The project-file header for XDocument (twin of XmlDocumentEx): the processing instruction
    /// &lt;?ffe-format Product=".." Version=".." FileFormat=".." FileVersion=".."?&gt; and its evaluation on load.
    /// </summary>
    public static class XDocumentEx
    {
        /// <summary>
        /// Writing and reading both match on this target, so a file whose instruction has another
        /// name counts as having no header.
        /// </summary>
        private const string FormatName = "ffe-format";

        /// <summary>
        /// Fetched from the application controller on every access, not cached.
        /// </summary>
        private static IUIMediator UIMediator => AppController.GetInstance().UIMediator;

        public struct FFEFormat
        {
            public string Product;
            public Version Version;
            public string FileFormat;
            public Version FileVersion;

            /// <summary>
            /// Product and Version come from the running application, so the caller chooses only
            /// the file format and its version.
            /// </summary>
            public FFEFormat(string fileFormat, Version fileVersion)
            {
                Product = AppController.GetInstance().AppName;
                Version = AppController.GetInstance().AppVersion;
                FileFormat = fileFormat;
                FileVersion = fileVersion;
            }

            public bool Compare(FFEFormat format)
            {
                // The application Version is ignored: two headers match when product, file format
                // and file version agree, and the static Equals also copes with a null
                // FileVersion.
                return Product == format.Product && FileFormat == format.FileFormat && Equals(FileVersion, format.FileVersion);
            }

            /// <summary>This format, keeping the file version of a format read from a file of a newer version.</summary>
            public FFEFormat TakeOver(FFEFormat format)
            {
                // Works on a struct copy, so this instance stays unchanged: an own FileVersion of
                // 1.2 and a read 1.3 of the same product and format give 1.3, while a read 1.1
                // keeps 1.2.
                var result = this;
                if (Product == format.Product && FileFormat == format.FileFormat && format.FileVersion > FileVersion)
                    result.FileVersion = format.FileVersion;
                return result;
            }
        }

        public static void WriteXmlDeclaration(this XDocument document)
        {
            document.Declaration = new XDeclaration("1.0", null, null);
        }

        public static void WriteFFEFormat(this XDocument document, FFEFormat format)
        {
            // Null fields become empty strings inside the quoted values.
            var value = string.Format("Product=\"{0}\" Version=\"{1}\" FileFormat=\"{2}\" FileVersion=\"{3}\"",
                format.Product, format.Version, format.FileFormat, format.FileVersion);
            var instruction = new XProcessingInstruction(FormatName, value);
            // Inserting before the root keeps the instruction among the top-level nodes, where
            // TryReadFFEFormat looks for it.
            if (document.Root != null)
                document.Root.AddBeforeSelf(instruction);
            else
                document.Add(instruction);
        }

        public static bool TryReadFFEFormat(this XDocument document, out FFEFormat result)
        {
            result = default(FFEFormat);
            var instruction = document.Nodes().OfType<XProcessingInstruction>().FirstOrDefault(p => p.Target == FormatName);
            if (instruction == null)
                return false;
            try
            {
                // The data has attribute syntax, so wrapping it in a dummy element lets the XML
                // parser read it. A missing Version or FileVersion makes new Version(null) throw
                // ArgumentNullException, which the filter below catches as ArgumentException; a
                // missing Product or FileFormat just leaves null.
                var element = XElement.Parse("<pi " + instruction.Data + "/>");
                result.Product = (string)element.Attribute("Product");
                result.Version = new Version((string)element.Attribute("Version"));
                result.FileFormat = (string)element.Attribute("FileFormat");
                result.FileVersion = new Version((string)element.Attribute("FileVersion"));
                return true;
            }
            catch (Exception e) when (e is System.Xml.XmlException || e is ArgumentException || e is FormatException || e is OverflowException)
            {
                result = default(FFEFormat);   // a header that cannot be read: an unknown file
                return false;
            }
        }

        /// <summary>
        /// True when the loaded document may be opened: of the expected format, or confirmed by the user
        /// (another product's or an unknown file, an older or a newer version), with a backup offered then.
        /// </summary>
        public static bool Evaluate(this XDocument document, string filePath, FFEFormat expected)
        {
            string question;
            // Checks run in order: no readable header or another product or format, then an older
            // file version, then a newer one; an equal file version opens without asking.
            if (!document.TryReadFFEFormat(out var format) || format.Product != expected.Product || format.FileFormat != expected.FileFormat)
                question = UIMediator.GetResourceString("Message_FileFormat_Unsupported", "") + ".\r\n" + UIMediator.GetResourceString("Message_FileFormat_Open", "") + "?";
            else if (format.FileVersion < expected.FileVersion)
                question = string.Format(UIMediator.GetResourceString("Message_FileFormat_Older", ""), AppController.GetInstance().AppName) + ".\r\n" + UIMediator.GetResourceString("Message_FileFormat_ConvertOpen", "") + "?";
            else if (format.FileVersion > expected.FileVersion)
                question = string.Format(UIMediator.GetResourceString("Message_FileFormat_Newer", ""), AppController.GetInstance().AppName) + ".\r\n" + UIMediator.GetResourceString("Message_FileFormat_Open", "") + "?";
            else
                return true;

            // Declining the question stops the open, and no backup is offered.
            if (!UIMediator.ConfirmMessage(filePath, question, MessageType.Warning))
                return false;
            // The backup name is fixed before the second question so it can be shown in it; the
            // copy is made only if the user agrees.
            var backup = GetBackupFileName(filePath);
            if (UIMediator.ConfirmMessage(filePath, string.Format(UIMediator.GetResourceString("Message_FileFormat_CreateBackup", ""), backup), MessageType.Confirmation))
                File.Copy(filePath, backup);
            return true;
        }

        /// <summary>
        /// Inserts .bak before the extension and counts up until the name is free: for plan.xml it
        /// tries plan.bak.xml, then plan.bak.2.xml, plan.bak.3.xml and so on.
        /// </summary>
        private static string GetBackupFileName(string filePath)
        {
            var directory = Path.GetDirectoryName(filePath);
            var title = Path.GetFileNameWithoutExtension(filePath);
            var ext = Path.GetExtension(filePath);
            string result;
            var count = 0;
            do
            {
                count++;
                result = Path.Combine(directory, title + ".bak" + (count > 1 ? "." + count : "") + ext);
            } while (File.Exists(result));
            return result;
        }
    }
}
