/*
 * Adapts an MvcCommand to WPF's ICommand. CanExecute reads the command's IsEnabled, Execute runs
 * the command and ignores the parameter, and a change notification for IsEnabled is passed on as
 * CanExecuteChanged.
 */
using AlveFen.FFrx.Mvc;
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace AlveFen.Wpf.Common {
    /// <summary>
    /// The WPF command of an MvcCommand: enabled as the command is, raising CanExecuteChanged when it refreshes
    /// </summary>
    public class MvcViewCommand : ICommand {
        public MvcViewCommand(MvcCommand command) {
            Command = command;
            // The handler stays attached for the life of the command, as nothing here detaches it.
            command.PropertyChanged += OnCommandPropertyChanged;
        }

        public MvcCommand Command { get; private set; }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) {
            return Command.IsEnabled;
        }

        public void Execute(object parameter) {
            Command.Execute();
        }

        private void OnCommandPropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == nameof(MvcCommand.IsEnabled)) {
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
