using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Controls.Ribbon;
using System.Windows.Data;
using System.Windows.Input;
using AlveFen.App.Zonemeter.Controller;
using AlveFen.App.Zonemeter.ViewModel;
using AlveFen.FFrx.Mvc;
using AlveFen.Wpf.Common;

namespace AlveFen.App.Zonemeter
{
    /// <summary>
    /// The main window over ZmtMainViewModel: the command bar and the pages.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = ZmtMainViewModel.GetInstance();
            var controller = ZmtAppController.GetInstance();
            foreach (var category in controller.Commands.GroupBy(c => c.Category))
            {
                var group = new RibbonGroup { Header = controller.UIMediator.GetResourceString("Label_Commands_" + category.Key, category.Key) };
                // the registered CmdPageClose has no page to close: each page's tab carries its own
                foreach (var command in category.Where(c => c.Key != ZmtCommonCommand.CmdPageClose))
                {
                    group.Items.Add(CreateButton(command));
                }
                commandTab.Items.Add(group);
            }
        }

        private ButtonBase CreateButton(MvcCommand command)
        {
            // a command that tells whether it is checked (plot mode, page shown) is a toggle button
            var button = command.GetType().GetProperty(nameof(MvcCommand.IsChecked)).DeclaringType == typeof(MvcCommand)
                ? (ButtonBase)new RibbonButton()
                : new RibbonToggleButton();
            if (button is RibbonToggleButton)
            {
                button.SetBinding(RibbonToggleButton.IsCheckedProperty, new Binding(nameof(MvcCommand.IsChecked)) { Source = command, Mode = BindingMode.OneWay });
            }
            MvcCommandAttachement.SetSource(button, command);
            // a command with a shortcut is reached by its keys too: the attachment gives a key binding its gesture
            if (ZmtAppController.GetInstance().UIMediator.GetResourceString("Shortcut_" + command.Key, "") != "")
            {
                var key = new KeyBinding();
                MvcCommandAttachement.SetSource(key, command);
                InputBindings.Add(key);
            }
            return button;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = !ZmtAppController.GetInstance().CanShutdown();
            base.OnClosing(e);
        }
    }
}
