/*
 * Adds XmlDocument extensions that write and check a file-format marker, stored as a
 * document-level processing instruction named "ffe-format" whose text holds attribute pairs. When
 * saving, WriteXmlDeclaration and WriteFFEFormat append nodes in the order they are called. When
 * loading, LoadAndEvaluate loads the file, reads the marker and passes it to EvaluateFFEFormat.
 * That method compares product, file format and file version with the expected values, asks for
 * confirmation through the application's UI mediator on any mismatch, and may copy the original
 * file to a free ".bak" name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using AlveFen.Common.App;

namespace System.Xml
{
    public static class XmlDocumentEx
    {
        /// <summary>
        /// Resolved from the AppController singleton on every access, and all Confirm methods go
        /// through it.
        /// </summary>
        public static IUIMediator UIMediator
        {
            get
            {
                return AppController.GetInstance().UIMediator;
            }
        }

        public struct FFEFormat
        {
            public string Product;
            public Version Version;
            public string FileFormat;
            public Version FileVersion;

            /// <summary>
            /// Product and Version always come from the running application, so only the file
            /// format and file version are chosen by the caller.
            /// </summary>
            public FFEFormat(string fileFormat, Version fileVersion)
            {
                this.Product = AppController.GetInstance().AppName;
                this.Version = AppController.GetInstance().AppVersion;
                this.FileFormat = fileFormat;
                this.FileVersion = fileVersion;
            }

            /// <summary>
            /// The application Version is not compared. FileVersion uses Version.CompareTo, so 1.2
            /// and 1.2.0 are unequal because the unset build part is -1.
            /// </summary>
            public bool Compare(FFEFormat format)
            {
                if(this.Product!=format.Product) return false;
                if(this.FileFormat!=format.FileFormat) return false;
                if(this.FileVersion.CompareTo(format.FileVersion)!=0) return false;
                return true;
            }
        }

        public static void WriteXmlDeclaration(this XmlDocument document)
        {
            document.AppendChild(document.CreateXmlDeclaration("1.0", null, null));
        }

        public static bool TryReadProcessingInstruction(this XmlDocument document, String name, out XmlProcessingInstruction result)
        {
            // The path is relative to the document node, so only a top-level processing
            // instruction with this target is found.
            result = document.SelectSingleNode("processing-instruction('" + name + "')") as XmlProcessingInstruction;
            if (result == null) return false;
            return true;
        }

        public static bool TryReadProcessingInstructionAsElement(this XmlDocument document, String name, out XmlElement result)
        {
            XmlProcessingInstruction pi;
            if(document.TryReadProcessingInstruction(name, out pi))
            {
                // The instruction text is parsed as attributes. For example, Product="A"
                // FileFormat="B" becomes <pi Product="A" FileFormat="B"/>. The element is owned by
                // the document but not inserted, and malformed text makes the reader throw.
                result = pi.OwnerDocument.ReadNode(System.Xml.XmlReader.Create(new System.IO.StringReader("<pi " + pi.Value + "/>"))) as XmlElement;

                return true;
            }
            result = null;
            return false;
        }

        public static void WriteProcessingInstruction(this XmlDocument document, String name, IEnumerable<KeyValuePair<String, String>> attributes)
        {
            // Produces space-separated key="value" pairs in enumeration order, and the leading
            // space is trimmed off.
            String value = "";
            foreach (KeyValuePair<String, String> attribute in attributes)
            {
                value += " " + attribute.Key + "=\"" + attribute.Value + "\"";
            }
            value = value.Trim();
            // The node goes after any existing children, so call order decides where it sits.
            document.AppendChild(document.CreateProcessingInstruction(name, value));
        }


        public static bool TryReadFFEFormat(this XmlDocument document, out FFEFormat result)
        {
          // When no marker exists, the result keeps null strings and null versions. A missing or
          // malformed version attribute yields an empty or invalid string, and the Version
          // constructor throws on it.
          result = default(FFEFormat);
          XmlElement formatElement;
          if(document.TryReadProcessingInstructionAsElement("ffe-format", out formatElement))
          {
              result.Product = formatElement.GetAttribute("Product");
              result.Version = new Version(formatElement.GetAttribute("Version"));
              result.FileFormat = formatElement.GetAttribute("FileFormat");
              result.FileVersion = new Version(formatElement.GetAttribute("FileVersion"));
              return true;
          }

          return false;
        }

        public static void WriteFFEFormat(this XmlDocument document, FFEFormat format)
        {
            // Version.ToString fails here if either version is null, as in a default FFEFormat.
            List<KeyValuePair<String, String>> attributes=new List<KeyValuePair<String,String>>();
            attributes.Add(new KeyValuePair<string, string>("Product", format.Product));
			attributes.Add(new KeyValuePair<string, string>("Version", format.Version.ToString()));
			attributes.Add(new KeyValuePair<string, string>("FileFormat", format.FileFormat));
			attributes.Add(new KeyValuePair<string, string>("FileVersion", format.FileVersion.ToString()));
			document.WriteProcessingInstruction("ffe-format", attributes);
        }

        public static String GetBackupFileName(this XmlDocument document, String filename)
        {
            String directory=Path.GetDirectoryName(filename);
            String ext=Path.GetExtension(filename);
            String title = Path.GetFileNameWithoutExtension(filename);

            int count=0;
            String backupFilename;
            do
            {
                count++;
                backupFilename = Path.Combine(directory, title + ".bak" + (count>1 ? "." + count.ToString() : "") + ext);
            } while(File.Exists(backupFilename));

            return backupFilename;
        }

        public static String CreateBackup(this XmlDocument document, String filename, String backupfilename="")
        {
            // A null or empty name falls back to the next free backup name. File.Copy does not
            // overwrite, so it throws if the target already exists.
            if(String.IsNullOrEmpty(backupfilename))
                backupfilename=document.GetBackupFileName(filename);
            File.Copy(filename, backupfilename);
            return backupfilename;
        }

        public static bool ConfirmBackupMessage(this XmlDocument document, String filename, out String backupfilename)
        {
            // The name is chosen before asking so the prompt can show it in the resource text's
            // {0} placeholder.
            backupfilename=document.GetBackupFileName(filename);
            String message = UIMediator.GetResourceString("Message_FileFormat_CreateBackup", "");
            return UIMediator.ConfirmMessage(filename, String.Format(message, backupfilename), MessageType.Confirmation);
        }

        public static bool ConfirmUnknownFormatMessage(this XmlDocument document, String caption)
        {
            String message = UIMediator.GetResourceString("Message_FileFormat_Unsupported", "") + ".\r\n" + UIMediator.GetResourceString("Message_FileFormat_Open", "") + "?";
            return UIMediator.ConfirmMessage(caption, message, MessageType.Warning);
        }

        public static bool ConfirmFileVersionOlderMessage(this XmlDocument document, String caption)
        {
            // The {0} in the resource text receives the application name.
            String message = String.Format(UIMediator.GetResourceString("Message_FileFormat_Older", ""), AppController.GetInstance().AppName) + ".\r\n" + UIMediator.GetResourceString("Message_FileFormat_ConvertOpen", "") + "?";
            return UIMediator.ConfirmMessage(caption, message, MessageType.Warning);
        }

        public static bool ConfirmFileVersionNewerMessage(this XmlDocument document, String caption)
        {
            String message = String.Format(UIMediator.GetResourceString("Message_FileFormat_Newer", ""), AppController.GetInstance().AppName) + ".\r\n" + UIMediator.GetResourceString("Message_FileFormat_Open", "") + "?";
            return UIMediator.ConfirmMessage(caption, message, MessageType.Warning);
        }

        /// <summary>
        /// Returns false only when the user declines a mismatch warning, and a fully matching
        /// format returns true without prompting. Declining the backup still returns true.
        /// </summary>
        public static bool EvaluateFFEFormat(this XmlDocument document, String filename, FFEFormat format, FFEFormat expectedFormat)
        {
            Boolean createBackup=false;

            // A default format from a missing marker has a null Product, so it lands here unless
            // the expected product is also null.
            if(format.Product!=expectedFormat.Product || format.FileFormat!=expectedFormat.FileFormat)
            {
                //Show message, format unsupported
                if(!document.ConfirmUnknownFormatMessage(filename))
                    return false;
                createBackup=true;
			}
			else
  		    {
				// A file at 1.0 against an expected 2.0 gives a negative result and the
				// older-version prompt.
				int versionComparison=format.FileVersion.CompareTo(expectedFormat.FileVersion);
				if(versionComparison<0)
				{
					if(!document.ConfirmFileVersionOlderMessage(filename))
						return false;
					createBackup=true;
				}
				else if(versionComparison>0)
				{
                    if(!document.ConfirmFileVersionNewerMessage(filename))
						return false;
					createBackup=true;
				}
			}

			// The backup copies the file on disk, not the loaded document.
			if(createBackup)
			{
				String backupFileName;
			    if(document.ConfirmBackupMessage(filename, out backupFileName))
					document.CreateBackup(filename, backupFileName);
			}
	
			return true;
        }

        public static bool LoadAndEvaluate(this XmlDocument document, String filename, FFEFormat expectedFormat)
        {
            // Load throws on unreadable or malformed XML. The false result from TryReadFFEFormat
            // is ignored, so a missing marker arrives as a default FFEFormat and triggers the
            // unsupported-format prompt.
            document.Load(filename);
            FFEFormat format;
            TryReadFFEFormat(document, out format);
            return document.EvaluateFFEFormat(filename, format, expectedFormat);
        }
    }
}
