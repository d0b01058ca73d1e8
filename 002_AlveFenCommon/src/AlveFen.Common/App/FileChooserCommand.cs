/*
 * Binds the file chooser's navigation and dialog keys to one view model by creating one command
 * per key string, all added to a command set through Register. DoCanExecute answers per key from
 * the view model's current state, and DoExecute carries out the key's action against that same
 * view model. Navigation keeps browser-style history in the view model's back and next stacks:
 * moving Home, Up or Down pushes the directory being left onto back, while Back and Next pop one
 * stack and push the directory being left onto the other.
 */
using AlveFen.FFrx.Mvc;
using AlveFen.FFrx.Threading;
using System.IO;

namespace AlveFen.Common.App
{
    public sealed class FileChooserCommand : MvcCommand
    {
        public const string CmdFileChooserHome = "CmdFileChooserHome";
        public const string CmdFileChooserUp = "CmdFileChooserUp";
        public const string CmdFileChooserDown = "CmdFileChooserDown";
        public const string CmdFileChooserBack = "CmdFileChooserBack";
        public const string CmdFileChooserNext = "CmdFileChooserNext";
        public const string CmdFileChooserOk = "CmdFileChooserOk";
        public const string CmdFileChooserCancel = "CmdFileChooserCancel";
        public const string CmdFileChooserDeleteFile = "CmdFileChooserDeleteFile";

        /// <summary>
        /// Construction is only possible inside the assembly, so outside code obtains these
        /// commands through Register.
        /// </summary>
        internal FileChooserCommand(FileChooserViewModel viewModel, string key) : base(key)
        {
            this.ViewModel = viewModel;
        }

        /// <summary>
        /// Execution is routed to the UI dispatcher instance.
        /// </summary>
        public override Dispatcher WorkDispatcher => UIDispatcher.GetInstance();

        public FileChooserViewModel ViewModel { get; private set; }

        /// <summary>
        /// Each call adds eight new command instances sharing the given view model, one per key
        /// constant.
        /// </summary>
        public static void Register(FileChooserViewModel viewModel, MvcCommandSet commandSet)
        {
            commandSet.Add(new FileChooserCommand(viewModel, CmdFileChooserHome));
            commandSet.Add(new FileChooserCommand(viewModel, CmdFileChooserUp));
            commandSet.Add(new FileChooserCommand(viewModel, CmdFileChooserDown));
            commandSet.Add(new FileChooserCommand(viewModel, CmdFileChooserBack));
            commandSet.Add(new FileChooserCommand(viewModel, CmdFileChooserNext));
            commandSet.Add(new FileChooserCommand(viewModel, CmdFileChooserOk));
            commandSet.Add(new FileChooserCommand(viewModel, CmdFileChooserCancel));
            commandSet.Add(new FileChooserCommand(viewModel, CmdFileChooserDeleteFile));
        }

        protected override bool NeedsRefresh() => true;

        protected override bool DoCanExecute()
        {
            switch (this.Key)
            {
                case CmdFileChooserHome:
                    // Compares full paths, so Home is disabled when already at home, and also when
                    // both directories are null.
                    return this.ViewModel.CurrentDirectory?.FullName != this.ViewModel.HomeDirectory?.FullName;
                case CmdFileChooserUp:
                    return this.ViewModel.ParentDirectory != null;
                case CmdFileChooserDown:
                    // Down applies only to a selected directory, never to a selected file.
                    return this.ViewModel.Selected != null && this.ViewModel.Selected is DirectoryInfo;
                case CmdFileChooserBack:
                    return this.ViewModel.backItems.Count > 0;
                case CmdFileChooserNext:
                    return this.ViewModel.nextItems.Count > 0;
                case CmdFileChooserOk:
                    return this.ViewModel.CanExecuteOk(false);
                case CmdFileChooserDeleteFile:
                    return this.ViewModel.CanDeleteFile();
                case CmdFileChooserCancel:
                    return true;
                default:
                    // An unknown key is never executable.
                    return false;
            }
        }

        protected override void DoExecute()
        {
            // Captured before OpenDirectory changes it, so history records the directory being
            // left rather than the one opened.
            var current = this.ViewModel.CurrentDirectory;

            switch (this.Key)
            {
                case CmdFileChooserHome:
                    this.ViewModel.OpenDirectory(this.ViewModel.HomeDirectory);
                    this.ViewModel.backItems.Push(current);
                    break;
                case CmdFileChooserUp:
                    this.ViewModel.OpenDirectory(this.ViewModel.ParentDirectory);
                    this.ViewModel.backItems.Push(current);
                    break;
                case CmdFileChooserDown:
                    this.ViewModel.OpenDirectory((DirectoryInfo)this.ViewModel.Selected);
                    this.ViewModel.backItems.Push(current);
                    break;
                case CmdFileChooserBack:
                    // Relies on DoCanExecute having checked that the back stack is not empty.
                    this.ViewModel.OpenDirectory(this.ViewModel.backItems.Pop());
                    // With back holding A and current B, Back opens A and next becomes B; Next
                    // then reopens B and pushes A back.
                    this.ViewModel.nextItems.Push(current);
                    break;
                case CmdFileChooserNext:
                    this.ViewModel.OpenDirectory(this.ViewModel.nextItems.Pop());
                    this.ViewModel.backItems.Push(current);
                    break;
                case CmdFileChooserOk:
                    this.ViewModel.ExecuteOk();
                    break;
                case CmdFileChooserDeleteFile:
                    this.ViewModel.ExecuteDeleteFile();
                    break;
                case CmdFileChooserCancel:
                    this.ViewModel.ExecuteCancel();
                    break;
            }
        }
    }
}
