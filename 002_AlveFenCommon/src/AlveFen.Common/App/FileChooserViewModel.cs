/*
 * Backs a file and directory chooser dialog: it lists the visible entries of the current directory
 * as the "Items" set, tracks the selected entry and the typed file name, and decides when the
 * dialog may close with Ok. Opening a directory replaces the items and notifies FilePath, while
 * selecting a file item through the IsSelected injection copies its name into FileName. ExecuteOk
 * applies the rule for the chooser type, possibly asking the user to confirm an overwrite
 * asynchronously, then sets Ok and raises Closed. Hidden entries, unlistable directories and files
 * with another extension are filtered out.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AlveFen.FFrx.Mvc;

namespace AlveFen.Common.App
{
  public sealed class FileChooserViewModel : MvcViewModel
  {
    public FileChooserViewModel()
      : base("FileChooser")
    {
      backItems = new Stack<DirectoryInfo>();
      nextItems = new Stack<DirectoryInfo>();
      Commands = new MvcCommandSet();

      FileChooserCommand.Register(this, Commands);

      // Each injection receives an item wrapper whose Observable is the listed FileSystemInfo.
      RegisterValueInjection("Items.Type", (p, v) => ((FileSystemInfo)((dynamic)p).Observable) is DirectoryInfo ? "Directory" : "File", null);
      RegisterValueInjection("Items.Name", (p, v) => { return ((FileSystemInfo)((dynamic)p).Observable).Name; }, null);
      // Setting true selects this entry and, for a file, copies its name into FileName; setting
      // false clears Selected only when this entry is still the selection, so deselecting an old
      // item cannot wipe a newer choice.
      RegisterValueInjection("Items.IsSelected", (p, v) => { return Selected == ((dynamic)p).Observable; }, (p, v) => { if ((bool)v) { Selected = ((dynamic)p).Observable; if (Selected is FileInfo) FileName = Selected.Name; } else { if (Selected == ((dynamic)p).Observable) Selected = null; } return v; });
    }

    public FileChooserType FileChooserType { get; set; }
    public string Caption {
      get
      {
        switch (FileChooserType)
        {
          case FileChooserType.OpenFile: return AppController.GetInstance().UIMediator.GetResourceString("Label_FileChooser_OpenFile");
          case FileChooserType.SaveFile: return AppController.GetInstance().UIMediator.GetResourceString("Label_FileChooser_SaveFile");
          case FileChooserType.OpenDirectory: return AppController.GetInstance().UIMediator.GetResourceString("Label_FileChooser_OpenDirectory");
          default: return "";
        }
      }
    }
    public DirectoryInfo HomeDirectory { get; set; }
    public DirectoryInfo CurrentDirectory
    {
      // Kept in the dynamic model so bound views see changes.
      get { return AsDynamic.CurrentDirectory; }
      private set { AsDynamic.CurrentDirectory = value; }
    }
    public DirectoryInfo ParentDirectory
    {
      get
      {
        // Skips hidden or unlistable ancestors and yields null past the root; CurrentDirectory
        // must already be set.
        DirectoryInfo dir = CurrentDirectory.Parent;
        while (dir != null && !IsItemVisible(dir)) dir = dir.Parent;

        return dir;
      }
    }
    public string FileExtension { get; set; }
    public string FileName
    {
      get { return AsDynamic.FileName; }
      // FilePath is derived from FileName, so its binding must be refreshed too.
      set { AsDynamic.FileName = value; NotifyField("FilePath"); }
    }
    public string FilePath
    {
      get
      {
        string fname = FileName;
        string fileExt = FileExtension ?? "";
        // With FileExtension "txt" and FileName "a", fileExt becomes ".txt" and the path ends in
        // "a.txt"; "a.txt" is left as is; with no extension set nothing is appended.
        if (!fileExt.StartsWith(".")) fileExt = "." + fileExt;
        if (!string.IsNullOrEmpty(FileExtension) && Path.GetExtension(FileName) != fileExt) fname += fileExt;

        return Path.Combine(CurrentDirectory.FullName, fname);
      }
    }
    public FileSystemInfo Selected { get; private set; }
    public MvcCommandSet Commands { get; private set; }
    /// <summary>
    /// The dynamic value stays null until set, which reads as false.
    /// </summary>
    public bool Ok { get { return AsDynamic.Ok ?? false; } }
    public bool Canceled { get { return AsDynamic.Canceled ?? false; } }
    public event EventHandler Closed;

    public void OpenDirectory(DirectoryInfo directory)
    {
      // Comparing full names skips the reload when the same directory is reopened, and the
      // null-conditional handles a first call with no current directory.
      if (CurrentDirectory?.FullName != directory?.FullName)
      {
        CurrentDirectory = directory;
        NotifyField("FilePath");
        RefreshItems();
      }
    }
    public void RefreshItems()
    {
      ReplaceSet("Items", GetItems(CurrentDirectory));
    }
    public bool CanExecuteOk(bool askUser, Action onAsyncOk = null)
    {
      switch (FileChooserType)
      {
        case FileChooserType.OpenFile:
          return File.Exists(FilePath);

        case FileChooserType.SaveFile:
          {
            if (string.IsNullOrEmpty(FileName)) return false;
            if (!File.Exists(FilePath)) return true;
            // Without asking, an existing file is accepted for overwrite.
            if (!askUser) return true;

            string message = AppController.GetInstance().UIMediator.GetResourceString("Message_FileChooser_OverwriteFile");
            if (onAsyncOk == null)
              return AppController.GetInstance().UIMediator.ConfirmMessage(Caption, message, MessageType.Warning);
            else
            {
              // Returns false now; the callback finishes the Ok only if the user confirms.
              AppController.GetInstance().UIMediator.ConfirmMessageAsync((b) => { if (b) onAsyncOk(); }, Caption, message, MessageType.Warning);
              return false;
            }
          }

        case FileChooserType.OpenDirectory:
          return (Selected as DirectoryInfo) != null;
      }

      return false;
    }
    public void ExecuteOk()
    {
      // Passing FinalizeOk lets a confirmed asynchronous overwrite still complete the dialog.
      if (!CanExecuteOk(true, FinalizeOk)) return;
      FinalizeOk();
    }
    public bool CanDeleteFile()
    {
      if (string.IsNullOrEmpty(FileName)) return false;
      if (!File.Exists(FilePath)) return false;

      return true;
    }
    public void ExecuteDeleteFile()
    {
      string message = AppController.GetInstance().UIMediator.GetResourceString("Message_FileChooser_DeleteFile");
      AppController.GetInstance().UIMediator.ConfirmMessageAsync(
        (b) =>
        {
          if (b) File.Delete(FilePath);
          // The list is reloaded whether or not the user confirmed the delete.
          RefreshItems();
        }
        , Caption, message, MessageType.Warning
      );
    }
    public void ExecuteCancel()
    {
      AsDynamic.Canceled = true;
      Close();
    }
    public void Close()
    {
      if (Closed != null)
      {
        Closed(this, EventArgs.Empty);
        // Clearing the handlers makes Closed fire at most once; later calls do nothing.
        Closed = null;
      }
    }

    internal Stack<DirectoryInfo> backItems;
    internal Stack<DirectoryInfo> nextItems;
    private bool IsItemVisible(FileSystemInfo item)
    {
      if ((item.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden) return false;
      try
      {
        // Listing a directory probes whether it can be read; any exception hides it.
        if(item is DirectoryInfo)
          GetItems(item as DirectoryInfo).Any();
      }
      catch
      {
        return false;
      }

      // TrimStart lets FileExtension be given as "txt" or ".txt".
      if (!string.IsNullOrEmpty(FileExtension) && item is FileInfo && !(item as FileInfo).Name.EndsWith("." + FileExtension.TrimStart('.')))
        return false;

      return true;
    }
    private IEnumerable<FileSystemInfo> GetItems(DirectoryInfo directory)
    {
      // ToArray forces the listing now, so access errors surface inside the caller's try block.
      return directory.GetFileSystemInfos().Where(f => IsItemVisible(f)).ToArray();
    }
    private void FinalizeOk()
    {
      AsDynamic.Ok = true;
      Close();
    }
  }
}
