/*
 * Hosts the open protocols, one Protocol in each tab of ProtocolTabs, and the commands that
 * create, open, save, close, undo and redo them. Much of the state is static so other windows can
 * reach it: INSTANCE, the logged-in user, the charger, the limit sets, the step clipboard and
 * selectedProtocol, which follows the selected tab. Files pass a drive check in ConnectedPaths,
 * are read by ProgressBar and come back through AddProtocol and AddTab. Saving runs validation and
 * the same drive check. A one-second timer snapshots the selected protocol for undo, and
 * updateUndoStackCount keeps the Undo and Redo menu items in step with that protocol's stacks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using FirstFloor.ModernUI.Windows.Controls;
using Microsoft.Win32;
using BrinoRix.Model;
using BrinoRix.Services;
using BrinoRix.ValidationClasses;
using BrinoRix.ViewModel;

namespace BrinoRix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml: one tab a protocol, and the commands that create,
    /// open, save, undo and redo them.
    /// </summary>
    public partial class MainWindow : ModernWindow
    {
        /// <summary>
        /// It is set in the constructor, and together with the other static members it lets windows
        /// such as Defaults reach the main window, the logged-in user and the selected protocol
        /// without holding a reference.
        /// </summary>
        public static MainWindow INSTANCE;
        public static Charger ChargerSelected;
        public static string LoggedInUser;
        /// <summary>
        /// SysLimits and GLimits are read once in the constructor; after GLimits changes,
        /// RefreshGlobalLimits brings the open steps in line.
        /// </summary>
        public static LimitData SysLimits;
        public static LimitData GLimits;
        /// <summary>
        /// Set here rather than in the constructor: steps draw ids from it at login, before the
        /// window exists.
        /// </summary>
        public static Random UniqueId = new Random();
        /// <summary>
        /// This is the protocol the menu commands and the undo timer act on. AddTab and
        /// ProtocolTabs_SelectionChanged set it, and it is cleared when the last tab closes.
        /// </summary>
        public static Protocol selectedProtocol;
        /// <summary>
        /// The step clipboard, shared by every protocol tab.
        /// </summary>
        public static List<ControlList> ProtocolControlPanelCopied = new List<ControlList>();
        /// <summary>
        /// While this is false, the timer takes no undo snapshots.
        /// </summary>
        public static bool UndoOn = true;
        public static Defaults OpenDefaultsWindow;
        public static DateTime DateTimeLessThanTipLastShowed = DateTime.MinValue;

        /// <summary>
        /// "Create New", the five variables GALRETIA Control sets itself, then the user's own.
        /// </summary>
        public ObservableCollection<string> CustomVariables { get; } = new ObservableCollection<string>
        {
            "Create New", GlobalData.StartCapVariable, GlobalData.LastStepChargeCapVariable, GlobalData.LastStepDischargeCapVariable, GlobalData.LastCycleChargeCapVariable, GlobalData.LastCycleDischargeCapVariable
        };
        public bool AlreadyShownEISTooltip = false;

        /// <summary>
        /// The names, without extension, of the files open in a tab; ProgressBar adds to it.
        /// </summary>
        private readonly HashSet<string> openFiles = new HashSet<string>();
        /// <summary>
        /// DispatcherTimer ticks on the UI thread, so snapshots are taken between UI events and
        /// never while a handler is running.
        /// </summary>
        private readonly DispatcherTimer undoTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };

        /// <summary>
        /// The limits are read before any Protocol is built, since new steps copy GLimits.
        /// </summary>
        public MainWindow(StartUpDialog startupDialog)
        {
            INSTANCE = this;
            ChargerSelected = startupDialog.ChargerSelected;
            LoggedInUser = startupDialog.UserName;
            SysLimits = HelperMethods.ReadSystemLimits();
            GLimits = HelperMethods.ReadGlobalLimits();
            InitializeComponent();

            undoTimer.Tick += (s, e) =>
            {
                // Only the selected protocol is offered a snapshot, once a second;
                // CreateUndoObjectFromTimer decides whether anything is recorded.
                if (UndoOn && selectedProtocol != null)
                {
                    selectedProtocol.CreateUndoObjectFromTimer();
                }
            };
            undoTimer.Start();
        }

        /// <summary>
        /// Adds a variable found in an "Update Variable" action; a name already listed, in any
        /// case, is not added again.
        /// </summary>
        public void AddCustomVariable(string variable)
        {
            // The comparison ignores case, so with "Temp" listed, "TEMP" is skipped; null and
            // empty names are never added, and neither is any casing of "Create New".
            if (string.IsNullOrEmpty(variable) || CustomVariables.Any(v => v.Equals(variable, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }
            CustomVariables.Add(variable);
        }

        /// <summary>
        /// Opens the steps read from a file in a new tab.
        /// </summary>
        public void AddProtocol(ObservableCollection<ControlList> protocolSteps, string fileName)
        {
            try
            {
                // FileName is the bare name used for the tab header and for openFiles (run1.pro2
                // in any folder gives run1); FilePath keeps the full path for Save.
                Protocol protocol = new Protocol
                {
                    FileName = Path.GetFileNameWithoutExtension(fileName),
                    FilePath = fileName
                };
                // The tab is added and selected before the steps are bound, so selectedProtocol
                // already points at this protocol while redoBindings and UpdateCanEditValues run.
                AddTab(protocol);
                protocol.redoBindings(protocolSteps);
                HelperMethods.UpdateCanEditValues(protocol.TreeControlList, protocol);
            }
            catch (Exception e)
            {
                LogService.WriteToErrorLog(GetType().ToString(), nameof(AddProtocol), "Error adding protocol " + fileName + ": " + e.Message, e.StackTrace);
            }
        }

        private void AddTab(Protocol protocol)
        {
            // Each protocol reports stack changes through NotifyParentEvent, and the handler reads
            // the selected protocol whichever tab raised the event.
            protocol.NotifyParentEvent += updateUndoStackCount;
            TabItem tab = new TabItem { Content = protocol, Header = HeaderText(protocol, true) };
            ProtocolTabs.Items.Add(tab);
            ProtocolTabs.SelectedItem = tab;
            selectedProtocol = protocol;
        }

        private static string HeaderText(Protocol protocol, bool isSaved)
        {
            // For example, an unnamed protocol with unsaved changes shows "New Protocol *", and a
            // saved one named run1 shows "run1".
            string name = string.IsNullOrEmpty(protocol.FileName) ? "New Protocol" : protocol.FileName;
            return isSaved ? name : name + " *";
        }

        public void UpdateHeaderIsSaved(bool isSaved, Protocol protocol)
        {
            // The tab is found by its content, so a protocol that is in no tab is ignored.
            TabItem tab = ProtocolTabs.Items.OfType<TabItem>().FirstOrDefault(t => t.Content == protocol);
            if (tab != null)
            {
                tab.Header = HeaderText(protocol, isSaved);
            }
        }

        public void updateUndoStackCount()
        {
            // A null protocol, a null stack or an empty stack disables the item.
            UndoMenuItem.IsEnabled = selectedProtocol?.UndoStack != null && selectedProtocol.UndoStack.Count > 0;
            RedoMenuItem.IsEnabled = selectedProtocol?.RedoStack != null && selectedProtocol.RedoStack.Count > 0;
        }

        /// <summary>
        /// After GLimits changed: every open protocol's steps get the new bounds and are checked
        /// again, and the selected step shows its limits anew.
        /// </summary>
        public void RefreshGlobalLimits()
        {
            // With no protocol selected nothing is refreshed, which also keeps SetDisplayLimits
            // below from running without a selection.
            if (selectedProtocol == null)
            {
                return;
            }
            foreach (Protocol protocol in ProtocolTabs.Items.OfType<TabItem>().Select(t => t.Content).OfType<Protocol>())
            {
                RefreshGlobalLimits(protocol.TreeControlList);
            }
            selectedProtocol.SetDisplayLimits();
        }

        private void RefreshGlobalLimits(ObservableCollection<ControlList> steps)
        {
            foreach (ControlList step in steps)
            {
                // Children are refreshed before their parent, at any depth of nesting, and steps
                // without SLimitData are skipped.
                if (step.ChildControlList != null)
                {
                    RefreshGlobalLimits(step.ChildControlList);
                }
                if (step.SLimitData != null)
                {
                    Configuration.AssignGlobalValuesToMaxMin(step.SLimitData);
                    HelperMethods.RevalidateControlList(step);
                }
            }
        }

        /// <summary>
        /// Offers to replace global limits that older versions used with the charger's defaults.
        /// </summary>
        public void CheckLegacyLimits()
        {
            try
            {
                if (!SettingsModel.LoadedSettings.ShowLegacyLimitsPrompt || !HelperMethods.LimitsContainLegacyValues(GLimits))
                {
                    return;
                }
                DontShowAgainDialog dialog = new DontShowAgainDialog("The global limits hold values that older versions of GALRETIA Protocol used. Would you like to restore the default limits of this charger?");
                dialog.ButtonTypeValue = DontShowAgainDialog.ButtonType.YesOrNo;
                dialog.checkBoxContent = "Don't show me again";
                dialog.Owner = this;
                dialog.ShowDialog();
                // Yes and the check box act independently: declining with the box checked still
                // stops future prompts.
                if (dialog.isOkay())
                {
                    HelperMethods.RestoreDefaultLimits(SysLimits.Copy(LimitType.System), GLimits.Copy(LimitType.Global));
                }
                if (dialog.IsCheckBoxSelected)
                {
                    SettingsModel.LoadedSettings.SetShowLegacyLimitsPrompt(false);
                }
            }
            catch (Exception e)
            {
                LogService.WriteToErrorLog(GetType().ToString(), nameof(CheckLegacyLimits), e.Message, e.StackTrace);
            }
        }

        /// <summary>
        /// Opens the file named on the command line, else a new protocol; then the open-file dialog
        /// when the settings ask for it.
        /// </summary>
        public void InitializeAfterLoad()
        {
            // The path must be given and must exist; a missing file falls back to a new default
            // protocol instead of an error.
            if (!string.IsNullOrEmpty(App.CommandLine) && File.Exists(App.CommandLine))
            {
                OpenFiles(new[] { App.CommandLine });
            }
            else
            {
                NewProtocol();
            }
            // The dialog is shown after the first tab exists, so cancelling it still leaves a
            // protocol open.
            if (SettingsModel.LoadedSettings.ShowStartupFileExplorer)
            {
                ShowOpenFileDialog();
            }
        }

        private void NewProtocol()
        {
            Protocol protocol = new Protocol();
            AddTab(protocol);
            // A new protocol starts from its own defaultListOfControlsNoLoop steps; FileName and
            // FilePath stay empty, so its header reads New Protocol and the first Save asks for a
            // path.
            protocol.redoBindings(protocol.defaultListOfControlsNoLoop);
        }

        private void New_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            NewProtocol();
        }

        private void Open_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ShowOpenFileDialog();
        }

        private void ShowOpenFileDialog()
        {
            try
            {
                OpenFileDialog dialog = DialogUtils.getOpenFileDialog(GlobalData.OpenFilesFilter + "|" + GlobalData.CSVFilesFilter, SettingsModel.LoadedSettings.LastOpenedLocation);
                dialog.Multiselect = true;
                if (dialog.ShowDialog(this) == true)
                {
                    // The folder of the first chosen file is remembered for the next dialog; a
                    // multiselection always comes from one folder.
                    SettingsModel.LoadedSettings.LastOpenedLocation = Path.GetDirectoryName(dialog.FileNames[0]);
                    OpenFiles(dialog.FileNames);
                }
            }
            catch (Exception e)
            {
                LogService.WriteToErrorLog(GetType().ToString(), nameof(ShowOpenFileDialog), e.Message, e.StackTrace);
            }
        }

        /// <summary>
        /// Only files whose drives answer are read; ProgressBar reads them and hands each protocol
        /// back through AddProtocol.
        /// </summary>
        private void OpenFiles(string[] filePaths)
        {
            // When no chosen file is reachable, nothing is opened and no progress dialog appears.
            List<string> connected = ConnectedPaths(filePaths.ToList());
            if (connected.Count == 0)
            {
                return;
            }
            ModernDialog dialog = new ModernDialog { Title = "Opening files" };
            // An empty Buttons array leaves the dialog without buttons; the progress view is
            // handed the dialog and the shared openFiles set.
            dialog.Buttons = new Button[0];
            dialog.Content = new ViewModel.ProgressBar(connected.ToArray(), openFiles, dialog);
            dialog.ShowDialog();
            // ShowDialog blocks until reading ends, so the menu state is refreshed once for all
            // the tabs just added.
            updateUndoStackCount();
        }

        /// <summary>
        /// The paths whose drives NetworkDriveVericationView finds ready; the others are listed to
        /// the user.
        /// </summary>
        private List<string> ConnectedPaths(List<string> filePaths)
        {
            ModernDialog dialog = new ModernDialog { Title = "Checking drive" };
            dialog.Buttons = new Button[0];
            NetworkDriveVericationView verification = new NetworkDriveVericationView(filePaths, dialog);
            dialog.Content = verification;
            dialog.ShowDialog();
            // For example, three paths with one on an unavailable drive return the other two, and
            // the error lists the one left out.
            List<string> connected = filePaths.Where(verification.IsConnected).ToList();
            if (connected.Count < filePaths.Count)
            {
                DialogUtils.showModernErrorDialog(DialogUtils.CreateStackPanelWithListBox("These files are on drives that are not available:", filePaths.Except(connected).ToList()));
            }
            return connected;
        }

        private void ProtocolSelected_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = selectedProtocol != null;
        }

        private void Save_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A protocol that never had a path, such as a new one, asks for one; otherwise it is
            // saved beside its file.
            SaveProtocol(selectedProtocol, string.IsNullOrEmpty(selectedProtocol.FilePath));
        }

        /// <summary>
        /// Saves only a protocol that passes validation; otherwise shows why it does not.
        /// </summary>
        private bool SaveProtocol(Protocol protocol, bool askForPath)
        {
            try
            {
                ConditionsValidation validation = new ConditionsValidation();
                if (validation.isInvalid(protocol.TreeControlList))
                {
                    DialogUtils.showModernErrorDialog(validation.getValidationErrors(), this);
                    return false;
                }

                // Older files are saved as a .pro2 file beside them; the original is kept.
                string filePath = askForPath ? string.Empty : Path.ChangeExtension(protocol.FilePath, GlobalData.PRO2_File_Extension);
                if (askForPath)
                {
                    SaveFileDialog dialog = DialogUtils.getSaveFileDialog("Protocol files(*.pro2)|*.pro2", GlobalData.PRO2_File_Extension, SettingsModel.LoadedSettings.LastSavedLocation);
                    dialog.FileName = protocol.FileName;
                    if (dialog.ShowDialog(this) != true)
                    {
                        return false;
                    }
                    filePath = dialog.FileName;
                }
                // The chosen or derived path gets the same drive check as opening, and an
                // unavailable drive stops the save after listing the file.
                if (ConnectedPaths(new List<string> { filePath }).Count == 0)
                {
                    return false;
                }

                if (!HelperMethods.saveProtocolToFile(filePath, protocol.TreeControlList))
                {
                    DialogUtils.showModernErrorDialog("The protocol could not be saved to " + filePath + ".", this);
                    return false;
                }
                SettingsModel.LoadedSettings.LastSavedLocation = Path.GetDirectoryName(filePath);
                // The old name is removed and the new one added, so openFiles matches the tab's
                // name after a save under a new name.
                openFiles.Remove(protocol.FileName);
                protocol.FilePath = filePath;
                protocol.FileName = Path.GetFileNameWithoutExtension(filePath);
                openFiles.Add(protocol.FileName);
                // The timer's snapshot is taken first, so the saved state is the baseline even
                // when Save comes before the next tick.
                protocol.CreateUndoObjectFromTimer();
                protocol.Save();
                return true;
            }
            catch (Exception e)
            {
                LogService.WriteToErrorLog(GetType().ToString(), nameof(SaveProtocol), e.Message, e.StackTrace);
                DialogUtils.showModernErrorDialog("An error occurred while saving the protocol. Please check the logs.", this);
                return false;
            }
        }

        private void CloseTab_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Protocol protocol = selectedProtocol;
            // Unsaved changes are confirmed only when ShowDiscardChangesPrompt is on; with it off,
            // the tab closes and the changes are dropped. HeaderText with true gives the name
            // without the trailing star.
            if (!protocol.Saved && SettingsModel.LoadedSettings.ShowDiscardChangesPrompt &&
                !DialogUtils.ShowModernDialogWithYesAndNo("The changes to " + HeaderText(protocol, true) + " are not saved. Would you like to discard them?"))
            {
                return;
            }
            openFiles.Remove(protocol.FileName);
            // This assumes the selected tab holds selectedProtocol. With tabs left, the next
            // selectedProtocol comes from ProtocolTabs_SelectionChanged, and only an empty tab
            // control clears it here.
            ProtocolTabs.Items.Remove(ProtocolTabs.SelectedItem);
            if (ProtocolTabs.Items.Count == 0)
            {
                selectedProtocol = null;
                updateUndoStackCount();
            }
        }

        private void ProtocolTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from list boxes and combo boxes inside a protocol's
            // content, so only changes of the tab control itself switch the protocol.
            if (e.OriginalSource != ProtocolTabs)
            {
                return;
            }
            if ((ProtocolTabs.SelectedItem as TabItem)?.Content is Protocol protocol)
            {
                selectedProtocol = protocol;
            }
            // This runs even when the new selection holds no Protocol, so the menu items still
            // match selectedProtocol.
            updateUndoStackCount();
        }

        private void Undo_Click(object sender, RoutedEventArgs e)
        {
            // Both undo and redo do nothing without a protocol, and then refresh the menu items
            // from the new stack sizes.
            selectedProtocol?.UndoLastChange();
            updateUndoStackCount();
        }

        private void Redo_Click(object sender, RoutedEventArgs e)
        {
            selectedProtocol?.RedoLastChange();
            updateUndoStackCount();
        }

        private void GlobalLimits_Click(object sender, RoutedEventArgs e)
        {
            new Configuration().ShowDialog(this);
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            new SettingsView().ShowDialog(this);
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            ModernDialog dialog = new ModernDialog { Title = "About", Content = new About() };
            dialog.Buttons = new Button[] { dialog.CloseButton };
            dialog.ShowDialog();
        }

        /// <summary>
        /// After the company details, the download link goes to the shell, which opens it in the
        /// browser.
        /// </summary>
        private void DownloadLatest_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ClientInfoView clientInfo = new ClientInfoView();
                clientInfo.ShowDialog();
                // Cancelling the client-information dialog skips opening the link, and errors from
                // starting the process are logged, not shown.
                if (!clientInfo.IsCancelled)
                {
                    Process.Start(new ProcessStartInfo(GlobalData.BrinoRixDowloadLink) { UseShellExecute = true });
                }
            }
            catch (Exception ex)
            {
                LogService.WriteToErrorLog(GetType().ToString(), nameof(DownloadLatest_Click), ex.Message, ex.StackTrace);
            }
        }
    }
}
