/*
 * Runs application startup. The constructor hooks exception logging. OnStartup adds
 * focus-and-select-all behaviour for every TextBox and keeps the first command-line argument.
 * ApplicationStart fixes the culture to en-US and shows the modal startup dialog. Its choices then
 * extend GlobalData.UserConfigurationPath and create folders. After that, either the main window
 * is built and shown or the app shuts down.
 */
using System;
using System.Diagnostics;
using System.Windows;
using BrinoRix.Services;
using System.Windows.Controls;
using System.Globalization;
using System.Threading;
using System.Windows.Media;
using System.Windows.Input;

namespace BrinoRix
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Holds the first command-line argument once OnStartup has run, and stays empty when there
        /// are no arguments.
        /// </summary>
        public static string CommandLine = string.Empty;

        /// <summary>
        /// The handlers are attached here, before any startup code runs, so exceptions thrown
        /// during the startup dialog are logged too.
        /// </summary>
        public App()
        {
            // Exceptions on the UI thread land here; the handler marks them handled so the app
            // keeps running.
            Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
            // Exceptions from other threads land here and are only logged; the process still ends
            // after this event.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            // A box bound to a number keeps what is typed ("4."), so decimals can be entered.
            FrameworkCompatibilityPreferences.KeepTextBoxDisplaySynchronizedWithTextProperty = false;
        }

        /// <summary>
        /// Under the default shutdown mode, closing the startup dialog (the only window at that
        /// point) would end the app before the main window exists; OnExplicitShutdown prevents that
        /// until a mode is chosen below.
        /// </summary>
        private void ApplicationStart(object sender, StartupEventArgs e)
        {
            // Delay creation of MainWindow until splash screen closes
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;

            // Force region is US
            CultureInfo cultInfo = CultureInfo.CreateSpecificCulture("en-US");
            // The Default properties cover threads created later; the two lines below set the
            // thread already running. With en-US, 1.5 formats and parses as "1.5", not "1,5".
            CultureInfo.DefaultThreadCurrentCulture = cultInfo;
            CultureInfo.DefaultThreadCurrentUICulture = cultInfo;
            Thread.CurrentThread.CurrentCulture = cultInfo;
            Thread.CurrentThread.CurrentUICulture = cultInfo;

            // The dialog saves the chosen user and charger into this folder.
            System.IO.Directory.CreateDirectory(GlobalData.ConfigurationPath);

            // Create Startup Dialog
            var startupDialog = new StartUpDialog();
            startupDialog.MinHeight = 100;
            startupDialog.MinWidth = 100;
            startupDialog.Height = 200;
            startupDialog.Width = 300;

            // ShowDialog blocks until the dialog closes, so its UserName, ChargerSelected and
            // CloseApplication are final when read below.
            startupDialog.ShowDialog();

            // Appends the charger text and a backslash; a charger whose text is TenAmp turns the
            // path P into "P" + "TenAmp\". This and the folder creation run even when the dialog
            // was cancelled.
            GlobalData.UserConfigurationPath += startupDialog.ChargerSelected.ToString() + "\\";

            // Write out UserProfile Configuration Directories
            WriteDirectoriesForUser(startupDialog.UserName);

            // User did not hit cancel, start the application
            if (!startupDialog.CloseApplication)
            {
                // The main window receives the whole dialog so it can read the user's choices
                // itself.
                var mainWindow = new MainWindow(startupDialog);
                mainWindow.Title += (" | " + startupDialog.UserName);


                // Create Main Window
                Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
                // With OnMainWindowClose set just above, closing this window now ends the
                // application.
                Application.Current.MainWindow = mainWindow;
                mainWindow.Show();

                // Show returns at once for a non-modal window, so these two calls run while the
                // window is already on screen.
                mainWindow.CheckLegacyLimits();
                mainWindow.InitializeAfterLoad();
                   
            }
            else
            {
                // Needed because OnExplicitShutdown is still in force, and no window close would
                // end the app.
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Creates the root, the limits, the charger and the user folders in that order, each only
        /// when it is missing.
        /// </summary>
        private void WriteDirectoriesForUser(string userName)
        {
            // CreateDirectory also builds any missing parent folders, so each check here only
            // guards a folder that is still absent.
            if (!System.IO.Directory.Exists("C:\\Valtelin"))
            {
                System.IO.Directory.CreateDirectory("C:\\Valtelin");
            }
            // HelperMethods writes the global and system limits files here.
            if (!System.IO.Directory.Exists("C:\\Valtelin\\GALRETIA System\\"))
            {
                System.IO.Directory.CreateDirectory("C:\\Valtelin\\GALRETIA System\\");
            }
            if (!System.IO.Directory.Exists(GlobalData.UserConfigurationPath))
            {
                System.IO.Directory.CreateDirectory(GlobalData.UserConfigurationPath);
            }
            // The user folder sits directly under the charger folder, which already ends in a
            // backslash, so no separator is added.
            if (!System.IO.Directory.Exists(GlobalData.UserConfigurationPath + userName))
            {
                System.IO.Directory.CreateDirectory(GlobalData.UserConfigurationPath + userName);
            }
        }

        private void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show("An unhandled exception just occurred, see error log for more details: ", "Exception", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            // Marking the exception handled keeps the dispatcher from ending the app. The message
            // box shows before the exception is logged.
            e.Handled = true;
            var ex = e.Exception;
            LogService.WriteToErrorLog(this.GetType().ToString(), "Current_DispatcherUnhandledException", ex.Message, ex.StackTrace);
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = (Exception)e.ExceptionObject;
            LogService.WriteToErrorLog(this.GetType().ToString(), "CurrentDomain_UnhandledException", ex.Message, ex.StackTrace);
        }

        /// <summary>
        /// Class handlers apply to every TextBox in the app. The first click or focus selects the
        /// whole text instead of placing the caret. base.OnStartup raises Startup, so Startup
        /// handlers run after these registrations and after CommandLine is set.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            EventManager.RegisterClassHandler(typeof(TextBox), UIElement.PreviewMouseLeftButtonDownEvent,
                new MouseButtonEventHandler(SelectivelyIgnoreMouseButton));
            EventManager.RegisterClassHandler(typeof(TextBox), UIElement.GotKeyboardFocusEvent,
                new RoutedEventHandler(SelectAllText));
            EventManager.RegisterClassHandler(typeof(TextBox), Control.MouseDoubleClickEvent,
                new RoutedEventHandler(SelectAllText));
            // Only the first argument is kept. It is written to the error log with an empty stack
            // trace.
            if (e.Args.Length > 0)
            {
                LogService.WriteToErrorLog(this.GetType().ToString(), "OnStartup", e.Args[0], string.Empty);
                App.CommandLine = e.Args[0];
            }

            base.OnStartup(e);
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element to the enclosing TextBox. If that box
        /// lacks focus, it is focused and the click is swallowed. Without this, the mouse-down
        /// would place the caret and clear the selection made by SelectAllText. Clicks on a box
        /// that already has focus pass through normally.
        /// </summary>
        private void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            DependencyObject parent = e.OriginalSource as UIElement;
            while (parent != null && !(parent is TextBox))
                parent = VisualTreeHelper.GetParent(parent);

            if (parent != null)
            {
                var textBox = (TextBox)parent;
                if (!textBox.IsKeyboardFocusWithin)
                {
                    textBox.Focus();
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Runs on keyboard focus and on double-click. When OriginalSource is not a TextBox itself,
        /// nothing is selected.
        /// </summary>
        private void SelectAllText(object sender, RoutedEventArgs e)
        {
            var textBox = e.OriginalSource as TextBox;
            if (textBox != null) textBox.SelectAll();
        }
    }
}
