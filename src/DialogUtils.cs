/*
 * Builds and shows standard dialogs, so callers get a result without wiring buttons. File and
 * folder pickers are configured from optional filter, extension and directory arguments. Modal
 * ModernDialog helpers wrap plain text in a wrapping TextBlock inside a ScrollViewer. Boolean
 * results are read from DialogResult, button indexes from Click handlers, and "don't show again"
 * answers from a CheckBox. Each show helper blocks until its dialog closes.
 */
using FirstFloor.ModernUI.Windows.Controls;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace BrinoRix
{
    class DialogUtils
    {
        /// <summary>
        /// Returns the dialog unshown. A null filter or a directory that does not exist leaves the
        /// dialog's own defaults in place.
        /// </summary>
        public static OpenFileDialog getOpenFileDialog(string filter, string directory)
        {
            OpenFileDialog dlg = new OpenFileDialog();

            if (filter != null)
            {
                dlg.Filter = filter;
            }
            if (directory != null && Directory.Exists(directory))
            {
                dlg.InitialDirectory = directory;
            }

            return dlg;
        }

        /// <summary>
        /// Like getOpenFileDialog, with an optional default extension; the caller shows the dialog.
        /// </summary>
        public static SaveFileDialog getSaveFileDialog(string filter, string extension, string directory)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            if (directory != null && Directory.Exists(directory))
            {
                dlg.InitialDirectory = directory;
            }
            if (extension != null)
            {
                dlg.DefaultExt = extension;
            }
            if (filter != null)
            {
                dlg.Filter = filter;
            }
            return dlg;
        }

        /// <summary>
        /// Shows obj with OK and Cancel. The result is true only when DialogResult is true; a null
        /// result, from closing some other way, counts as false.
        /// </summary>
        public static bool ShowModernDialogWithCancel(object obj)
        {
            ModernDialog dlg = new ModernDialog { Content = obj };
            dlg.Buttons = new Button[] { dlg.OkButton, dlg.CancelButton };

            dlg.ShowDialog();
            return dlg.DialogResult != null && (bool)dlg.DialogResult;
        }

        /// <summary>
        /// Returns the chosen folder always ending in a backslash, so "D:\Data" becomes "D:\Data\".
        /// Cancel or a blank selection returns an empty string. A directory that does not exist is
        /// not preselected.
        /// </summary>
        public static string getFolderBrowserDialogSelectedPath(string directory, string description)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            if (Directory.Exists(directory))
            {
                folderBrowserDialog.SelectedPath = directory;
            }
            if (!string.IsNullOrEmpty(description))
            {
                folderBrowserDialog.Description = description;
            }
            var result = folderBrowserDialog.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(folderBrowserDialog.SelectedPath))
            {
                return folderBrowserDialog.SelectedPath.EndsWith("\\") ? folderBrowserDialog.SelectedPath : folderBrowserDialog.SelectedPath + "\\";
            }

            return string.Empty;
        }

        /// <summary>
        /// Each label becomes a button that records its index and closes the dialog through
        /// CloseCommand. For {"Save","Discard","Cancel"}, clicking Discard returns 1. Closing
        /// without a button leaves -1. IndexOf finds the first match, so two identical labels both
        /// report the lower index.
        /// </summary>
        public static int ShowCustomModernDialog(string text, List<string> buttonsList)
        {
            var result = -1;
            ScrollViewer scroller = new ScrollViewer();
            StackPanel stackPanel = new StackPanel();
            stackPanel.Children.Add(new TextBlock { Text = text, Margin = new Thickness(0), TextWrapping = TextWrapping.Wrap });
            scroller.Content = stackPanel;

            var dlg = new ModernDialog { Content = scroller };

            // The array is sized to the list, so an empty list shows a dialog with no buttons, and
            // only the window itself can close it.
            Button[] buttons = new Button[buttonsList.Count];
            int i = 0;
            foreach (var buttonContent in buttonsList)
            {
                buttons[i] = CreateDialogButton(dlg, buttonContent, true);
                buttons[i].Click += new RoutedEventHandler(delegate (object ss, RoutedEventArgs ee)
                {
                    result = buttonsList.IndexOf(buttonContent);
                });
                i = i + 1;
            }

            dlg.Buttons = buttons;

            dlg.ShowDialog();
            return result;
        }

        /// <summary>
        /// Adds an index-recording Click handler to each caller-supplied button. Nothing here
        /// closes the dialog, so the buttons need their own close, such as one made by
        /// CreateDialogButton with isClose true. The result is -1 when the dialog closes any other
        /// way.
        /// </summary>
        public static int ShowCustomModernDialog(ModernDialog dlg, List<Button> buttonsList)
        {
            var result = -1;


            Button[] buttons = new Button[buttonsList.Count];
            int i = 0;
            foreach (var button in buttonsList)
            {
                buttons[i] = button;
                buttons[i].Click += new RoutedEventHandler(delegate (object ss, RoutedEventArgs ee)
                {
                    result = buttonsList.IndexOf(button);
                });
                i = i + 1;
            }

            dlg.Buttons = buttons;

            dlg.ShowDialog();
            return result;
            }

        /// <summary>
        /// The left margin of 4 spaces neighbouring buttons apart. With isClose false the button
        /// has no command and only its Click handlers run.
        /// </summary>
        public static Button CreateDialogButton(ModernDialog dlg, string content, bool isClose)
        {
            var newButton = new Button { Content = content, MinHeight = 21, MinWidth = 65, Margin = new Thickness(4, 0, 0, 0) };
            if (isClose)
            {
                newButton.Command = dlg.CloseCommand;
            }
            return newButton;
        }

        /// <summary>
        /// Same result rule as the object overload; the text is wrapped and scrollable.
        /// </summary>
        public static bool ShowModernDialogWithCancel(string text)
        {
            ScrollViewer scroller = new ScrollViewer();
            StackPanel stackPanel = new StackPanel();
            stackPanel.Children.Add(new TextBlock { Text = text, Margin = new Thickness(0), TextWrapping = TextWrapping.Wrap });
            scroller.Content = stackPanel;

            ModernDialog dlg = new ModernDialog { Content = scroller };

            dlg.Buttons = new Button[] { dlg.OkButton, dlg.CancelButton };

            dlg.ShowDialog();
            return dlg.DialogResult != null && (bool)dlg.DialogResult;
        }

        /// <summary>
        /// Returns true only when DialogResult is true; No, or a close with a null result, gives
        /// false.
        /// </summary>
        public static bool ShowModernDialogWithYesAndNo(string text)
        {
            ScrollViewer scroller = new ScrollViewer();
            StackPanel stackPanel = new StackPanel();
            stackPanel.Children.Add(new TextBlock { Text = text, Margin = new Thickness(0), TextWrapping = TextWrapping.Wrap });
            scroller.Content = stackPanel;

            ModernDialog dlg = new ModernDialog { Content = scroller };

            dlg.Buttons = new Button[] { dlg.YesButton, dlg.NoButton };

            dlg.ShowDialog();
            return dlg.DialogResult != null && (bool)dlg.DialogResult;
        }

        /// <summary>
        /// Object-content form of the Yes/No dialog, with the same result rule.
        /// </summary>
        public static bool ShowModernDialogWithYesAndNo(object obj)
        {
            var dlg = new ModernDialog { Content = obj };
            dlg.Buttons = new Button[] { dlg.YesButton, dlg.NoButton };
            dlg.ShowDialog();
            return dlg.DialogResult != null && (bool)dlg.DialogResult;

        }

        public static void showModernErrorDialog(string errorText)
        {
            var scroller = new ScrollViewer();
            var stackPanel = new StackPanel();
            stackPanel.Children.Add(new TextBlock { Text = errorText, Margin = new Thickness(0), TextWrapping = TextWrapping.Wrap });
            scroller.Content = stackPanel;

            var dlg = new ModernDialog
            {
                Content = scroller
            };

            dlg.Buttons = new Button[] { dlg.OkButton };

            dlg.ShowDialog();
        }

        /// <summary>
        /// Owner is applied only when it is a Window; any other object is ignored, and the dialog
        /// shows unowned.
        /// </summary>
        public static void showModernErrorDialog(string errorText, object owner)
        {
            var scroller = new ScrollViewer();
            var stackPanel = new StackPanel();
            stackPanel.Children.Add(new TextBlock { Text = errorText, Margin = new Thickness(0), TextWrapping = TextWrapping.Wrap });
            scroller.Content = stackPanel;

            var dlg = new ModernDialog
            {
                Content = scroller
            };

            if (owner is System.Windows.Window)
            {
                dlg.Owner = (System.Windows.Window)owner;
            }

            dlg.Buttons = new Button[] { dlg.OkButton };

            dlg.ShowDialog();
        }

        /// <summary>
        /// The extra button sets DialogResult to false and closes, so it yields false. Because
        /// IsDefault is true, pressing Enter also presses that button. Any other set result is
        /// returned as is, and no result yields true.
        /// </summary>
        public static bool getModernErrorDialogWithRemindMeAgain(string errorText, string doNotRemindMeText)
        {
            var scroller = new ScrollViewer();
            var stackPanel = new StackPanel();
            stackPanel.Children.Add(new TextBlock { Text = errorText, Margin = new Thickness(0), TextWrapping = TextWrapping.Wrap });
            scroller.Content = stackPanel;
            var dlg = new ModernDialog { Content = scroller };
            Button btnCancel = new Button { Content = doNotRemindMeText, IsDefault = true, IsCancel = false };

            btnCancel.Click += new RoutedEventHandler(delegate (object ss, RoutedEventArgs ee)
            {
                dlg.DialogResult = false;
                dlg.Close();
            });

            dlg.Buttons = new Button[] { btnCancel, dlg.OkButton };

            dlg.ShowDialog();

            if (dlg.DialogResult.HasValue)
            {
                return dlg.DialogResult.Value;
            }

            return true;
        }

        public static void showModernErrorDialog(object obj)
        {
            ModernDialog dlg = new ModernDialog { Content = obj };

            dlg.Buttons = new Button[] { dlg.OkButton };

            dlg.ShowDialog();
        }

        /// <summary>
        /// The return value is the check box state, not which button was pressed. The check box is
        /// two-state and starts false, so the cast always has a value. The optional button's effect
        /// comes from its own command or handlers.
        /// </summary>
        public static bool ShowDoNotShowAgainErrorDialog(string errorText, Button optionalButton = null)
        {
            ModernDialog dlg = new ModernDialog();

            var checkBox = new CheckBox
            {
                IsChecked = false,
                Content = "Don't show me again",
                VerticalAlignment = VerticalAlignment.Bottom,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(10)
            };

            var scrollViewer = new ScrollViewer();
            StackPanel stackPanel = new StackPanel();

            stackPanel.Children.Add(new TextBlock
            {
                Text = errorText,
                Margin = new Thickness(5),
                TextWrapping = TextWrapping.Wrap,
            });

            // Added after the text, so the check box sits at the bottom of the scrolling content.
            stackPanel.Children.Add(checkBox);
            scrollViewer.Content = stackPanel;

            if (optionalButton != null) 
            {
                dlg.Buttons = new Button[] { dlg.OkButton, optionalButton };
            }
            else
            {
                dlg.Buttons = new Button[] { dlg.OkButton };
            }
            
            dlg.Content = scrollViewer;
            dlg.ShowDialog();
            return (bool)checkBox.IsChecked;
        }

        /// <summary>
        /// Same as the string overload, with a caller-built element above the check box. An element
        /// that already has a visual parent cannot be added here.
        /// </summary>
        public static bool ShowDoNotShowAgainErrorDialog(UIElement obj, Button optionalButton = null)
        {
            ModernDialog dlg = new ModernDialog();

            var checkBox = new CheckBox
            {
                IsChecked = false,
                Content = "Don't show me again",
                VerticalAlignment = VerticalAlignment.Bottom,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(10)
            };

            var scrollViewer = new ScrollViewer();
            StackPanel stackPanel = new StackPanel();

            stackPanel.Children.Add(obj);
            stackPanel.Children.Add(checkBox);
            scrollViewer.Content = stackPanel;

            if (optionalButton != null)
            {
                dlg.Buttons = new Button[] { dlg.OkButton, optionalButton };
            }
            else
            {
                dlg.Buttons = new Button[] { dlg.OkButton };
            }

            dlg.Content = scrollViewer;
            dlg.ShowDialog();
            return (bool)checkBox.IsChecked;
        }

        /// <summary>
        /// Returns the dialog unshown, so the caller can adjust it before calling ShowDialog.
        /// </summary>
        public static ModernDialog getModernDialogWithCancel(object obj)
        {
            ModernDialog dlg = new ModernDialog { Content = obj };
            dlg.Buttons = new Button[] { dlg.OkButton, dlg.CancelButton };
            return dlg;
        }

        /// <summary>
        /// Puts the text above a scrollable list box bound to listBoxSource, for use as dialog
        /// content. A List does not raise change notifications, so items added after binding do not
        /// appear.
        /// </summary>
        public static StackPanel CreateStackPanelWithListBox(string textBlockText, List<string> listBoxSource)
        {
            // Create panel to put things in.
            StackPanel stackPanel = new StackPanel
            {
                Orientation = Orientation.Vertical
            };
            ScrollViewer scrollViewer = new ScrollViewer();

            // Create controls and add to panel
            ListBox listBox = new ListBox
            {
                ItemsSource = listBoxSource,
                Margin = new Thickness(0, 0, 0, 10)
            };

            TextBlock textBlock = new TextBlock
            {
                Text = textBlockText,
                TextWrapping = System.Windows.TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 10)
            };

            scrollViewer.Content = listBox;

            stackPanel.Children.Add(textBlock);
            stackPanel.Children.Add(scrollViewer);

            return stackPanel;
        }
    }
}
