/*
 * Lists three file chooser kinds: open file, save file and open directory.
 */
using AlveFen.FFrx;

namespace AlveFen.Common.App {
  public enum FileChooserType {
    OpenFile,
    SaveFile,
    OpenDirectory
  }
}
