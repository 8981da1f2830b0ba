// Stand-in for FirstFloor.ModernUI's ModernDialog, with only the members this program calls:
// a dialog window that shows its Content above a row of Buttons. OK and Yes close it with DialogResult true,
// Cancel and No with false, Close and CloseCommand with no result. OK and Yes answer Enter,
// Cancel, No and Close answer Esc.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FirstFloor.ModernUI.Windows.Controls
{
    public class ModernDialog : Window
    {
        public static readonly DependencyProperty ButtonsProperty = DependencyProperty.Register(
            nameof(Buttons), typeof(IEnumerable<Button>), typeof(ModernDialog));

        private readonly ContentPresenter contentPresenter = new ContentPresenter { Margin = new Thickness(0, 0, 0, 12) };
        private readonly ItemsControl buttonsRow = new ItemsControl { HorizontalAlignment = HorizontalAlignment.Right };

        public ModernDialog()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            MinWidth = 320;
            MaxWidth = 640;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            if (Application.Current != null && Application.Current.MainWindow != null && Application.Current.MainWindow != this
                && Application.Current.MainWindow.IsVisible)
            {
                Owner = Application.Current.MainWindow;
            }

            CloseCommand = new RoutedUICommand("Close", "Close", typeof(ModernDialog));
            CommandBindings.Add(new CommandBinding(CloseCommand, (s, e) => Close()));

            OkButton = CreateButton("ok", true, true, false);
            CancelButton = CreateButton("cancel", false, false, true);
            YesButton = CreateButton("yes", true, true, false);
            NoButton = CreateButton("no", false, false, true);
            CloseButton = CreateButton("close", null, false, true);

            FrameworkElementFactory buttonsPanel = new FrameworkElementFactory(typeof(StackPanel));
            buttonsPanel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            buttonsRow.ItemsPanel = new ItemsPanelTemplate(buttonsPanel);
            buttonsRow.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding(nameof(Buttons)) { Source = this });

            // Buttons and content are laid out here in code with no style, unlike ModernUI's
            // ModernDialog, which takes its look from the library's theme template.
            DockPanel layout = new DockPanel { Margin = new Thickness(16) };
            DockPanel.SetDock(buttonsRow, Dock.Bottom);
            layout.Children.Add(buttonsRow);
            layout.Children.Add(contentPresenter);
            base.Content = layout;
            Buttons = new Button[] { CloseButton };
        }

        /// <summary>
        /// What the dialog shows above its buttons.
        /// </summary>
        public new object Content
        {
            get { return contentPresenter.Content; }
            set { contentPresenter.Content = value; }
        }

        public IEnumerable<Button> Buttons
        {
            get { return (IEnumerable<Button>)GetValue(ButtonsProperty); }
            set { SetValue(ButtonsProperty, value); }
        }

        public Button OkButton { get; private set; }
        public Button CancelButton { get; private set; }
        public Button YesButton { get; private set; }
        public Button NoButton { get; private set; }
        public Button CloseButton { get; private set; }
        public ICommand CloseCommand { get; private set; }

        private Button CreateButton(string content, bool? result, bool isDefault, bool isCancel)
        {
            Button button = new Button { Content = content, MinHeight = 21, MinWidth = 65, Margin = new Thickness(4, 0, 0, 0), IsDefault = isDefault, IsCancel = isCancel };
            button.Click += (s, e) =>
            {
                if (!result.HasValue)
                {
                    Close();
                    return;
                }
                // Closes the dialog, which is always shown with ShowDialog.
                DialogResult = result;
            };
            return button;
        }
    }
}
