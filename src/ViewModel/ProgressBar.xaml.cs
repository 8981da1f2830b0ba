/*
 * Reads a batch of protocol files into ProtocolModel objects on a background worker while a
 * progress bar tracks the batch. When the work completes, it turns them into protocol trees and
 * adds each one to the main window. For each file, the worker claims its name in the caller's set
 * of open names. It sorts files into three lists: those that failed, those already open and those
 * made for another charger, and keeps the good models keyed by path. The completed handler then
 * asks whether to accept charger mismatches, adds the accepted protocols and closes the host
 * dialog. After that it reports the failures and, when the setting allows, lists the
 * PRO1-extension files that will be converted.
 */
using BrinoRix.Model.ProtocolModels;
using BrinoRix.Services;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using FirstFloor.ModernUI.Windows.Controls;

namespace BrinoRix.ViewModel
{
    /// <summary>
    /// Interaction logic for ProgressBar.xaml
    /// </summary>
    public partial class ProgressBar : UserControl, INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        private int currentProgress;
        public int CurrentProgress
        {
            get { return currentProgress; }
            private set
            {
                // The notification is raised on every assignment, even when the value is
                // unchanged.
                if (this.currentProgress != value)
                {
                    this.currentProgress = value;
                }
                OnPropertyChanged("CurrentProgress");
            }
        }

        private string progressLabel;
        public string ProgressLabel
        {
            get { return progressLabel; }
            private set
            {
                if (this.progressLabel != value)
                {
                    this.progressLabel = value;
                }
                OnPropertyChanged("ProgressLabel");
            }
        }
        /// <summary>
        /// Read in order by OpenFilesTask. Its length is also the denominator for the progress
        /// percentage.
        /// </summary>
        public string[] FilePathsToOpen;

        public BackgroundWorker backgroundWorker1 = new BackgroundWorker();

        private ModernDialog referenceDlg;

        private string currentFile;

        /// <summary>
        /// Holds file names without extension. Matching uses this set's own comparer.
        /// </summary>
        HashSet<string> MainWindowFiles = new HashSet<string>();

        /// <summary>
        /// Keyed by file path, with a .csv path already switched to the PRO2 extension. Only models
        /// that have steps are stored.
        /// </summary>
        ConcurrentDictionary<string, ProtocolModel> FileNameToProtocolModelMap = new ConcurrentDictionary<string, ProtocolModel>();

        private ObservableCollection<string> incorrectFileTypeNames = new ObservableCollection<string>();
        private ObservableCollection<string> alreadyOpenFilesNames = new ObservableCollection<string>();
        private ObservableCollection<string> incorrectChargersFileNames = new ObservableCollection<string>();

        /// <summary>
        /// Filled only as protocols are added to the main window. It decides whether the PRO1
        /// conversion notice is shown.
        /// </summary>
        ConcurrentDictionary<string, HashSet<string>> ExtensionToFileNameSetMap = new ConcurrentDictionary<string, HashSet<string>>();

        public ProgressBar(string[] filePathsToOpen, HashSet<string> openFiles, ModernDialog dlg)
        {
            InitializeComponent();

            referenceDlg = dlg;
            FilePathsToOpen = filePathsToOpen;
            // The caller's set is stored, not copied, so every name claimed or given back here
            // also changes the caller's set.
            MainWindowFiles = openFiles;

            //Clear global variables from previous runs
            FileNameToProtocolModelMap.Clear();
            ExtensionToFileNameSetMap.Clear();
            incorrectFileTypeNames.Clear();
            alreadyOpenFilesNames.Clear();
            incorrectChargersFileNames.Clear();

            // Progress reporting and cancellation must both be enabled before the worker starts,
            // or ReportProgress and CancelAsync would throw.
            backgroundWorker1.WorkerReportsProgress = true;
            backgroundWorker1.WorkerSupportsCancellation = true;

            backgroundWorker1.DoWork += backgroundWorker1_DoWork;
            backgroundWorker1.ProgressChanged += backgroundWorker1_ProgressChanged;
            backgroundWorker1.RunWorkerCompleted += backgroundWorker1_RunWorkerCompleted;
            backgroundWorker1.RunWorkerAsync();
        }

        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            DateTime now = DateTime.Now;
            e.Result = string.Empty;
            // A false result (cancelled or failed) sets e.Cancel. Otherwise the elapsed time text
            // becomes the result.
            if (!OpenFilesTask())
                e.Cancel = true;
            else
            {
                TimeSpan elapsed = DateTime.Now - now;
                e.Result = "Duration: " + elapsed.TotalMilliseconds + " ms.";
            }
        }

        private static Random rnd = new Random();
        /// <summary>
        /// Per-file rules. An empty path is listed as failed. A .csv must carry a non-empty step
        /// list and is then renamed to the PRO2 extension. The name without extension must be new
        /// to MainWindowFiles, or it is listed as already open. A model with no steps is listed as
        /// failed. A charger mismatch is still kept, but it is also listed for confirmation later.
        /// Any exception lists the file being read as failed and stops the whole batch.
        /// </summary>
        public bool OpenFilesTask()
        {
            //Get all protocol models 
            string fileToLoad = "";
            try
            {
                for (int i = 0; i < FilePathsToOpen.Length; i++)
                {
                    // Progress is reported before the file is read, so file i of n shows about
                    // i*100/n percent.
                    ReportProgress(i);
                    fileToLoad = FilePathsToOpen[i];
                    

                    // Checked once per file, before it is read. A file already being read finishes
                    // first, and the models read so far stay in the map.
                    if (backgroundWorker1.CancellationPending)
                    {
                        return false;
                    }

                    if (string.IsNullOrEmpty(fileToLoad))
                    {
                        // A fixed message takes the place of the name here, since there is no name
                        // to show.
                        incorrectFileTypeNames.Add("Filename cannot be null or empty");
                        continue;
                    }

                    ProtocolModel protocolModel = null;

                    // The check is case-insensitive and matches ".csv" as the extension only.
                    if (Path.GetExtension(fileToLoad).ToLower() == ".csv")
                    {
                        // A .csv file is parsed here, so the shared read below is skipped for it.
                        protocolModel = HelperMethods.readProcessedDataFileForProtocolModel(fileToLoad);
                        //only get the one with actual protocol here, not just charge and discharge
                        if (protocolModel == null || protocolModel.ProtocolStepList == null || protocolModel.ProtocolStepList.Count == 0)
                        {
                            incorrectFileTypeNames.Add(Path.GetFileName(fileToLoad));
                            continue;
                        }

                        // For example "D:\runs\a.csv" becomes "D:\runs\a" with the PRO2 extension.
                        // That new path is the key and the display name from here on.
                        fileToLoad = Path.ChangeExtension(fileToLoad, GlobalData.PRO2_File_Extension);
                    }

                    // The name is claimed before the file is read and given back when the file
                    // fails or is refused. Matching ignores both extension and folder, so two
                    // batch files with the same name count as already open.
                    if (MainWindowFiles.Add(Path.GetFileNameWithoutExtension(fileToLoad)))
                    {
                        // Set only after the claim succeeds. The catch block relies on this to
                        // tell whether this file's name was claimed.
                        currentFile = Path.GetFileName(fileToLoad);

                        if (protocolModel == null)
                            protocolModel = HelperMethods.readProtocolFromFile(fileToLoad);

                        if (protocolModel == null || protocolModel.ProtocolStepList == null || protocolModel.ProtocolStepList.Count == 0)
                        {
                            incorrectFileTypeNames.Add(currentFile);
                            // The name is given back so that a later attempt with the same name is
                            // not refused as already open.
                            MainWindowFiles.Remove(Path.GetFileNameWithoutExtension(fileToLoad));
                        }
                        else
                        {
                            // Checking if the charger type in the file matches the requested charger type
                            if (protocolModel.Charger != MainWindow.ChargerSelected)
                                incorrectChargersFileNames.Add(Path.GetFileName(fileToLoad));

                            // Mismatched models are still stored. CreateAndAddProtocols drops them
                            // later if the mismatch dialog is declined.
                            FileNameToProtocolModelMap.TryAdd(fileToLoad, protocolModel);
                        }

                    }
                    else
                    {
                        // Reported without its extension, because that is the form used for
                        // matching.
                        alreadyOpenFilesNames.Add(Path.GetFileNameWithoutExtension(fileToLoad));
                    }


                }
                return true;
            }
            catch (Exception ex)
            {
                LogService.WriteToErrorLog(this.GetType().ToString(), "OpenFilsTask", ex.Message, ex.StackTrace);
                // The file being read is listed as failed and gives back the name it claimed; the
                // files after it are not read.
                incorrectFileTypeNames.Add(Path.GetFileName(fileToLoad));
                // A matching currentFile means this iteration got past the claim. A missing map
                // entry means the model was not stored, so only then is the name removed.
                if (currentFile == Path.GetFileName(fileToLoad) && !FileNameToProtocolModelMap.ContainsKey(fileToLoad))
                    MainWindowFiles.Remove(Path.GetFileNameWithoutExtension(fileToLoad));
                return false;
            }
        }

        /// <summary>
        /// Groups added file names by extension and creates the set on first use. The default
        /// comparer is case-sensitive, so extensions that differ in letter case form separate
        /// groups.
        /// </summary>
        private void AddToExtensionMap(string extension, string fileName)
        {
            if (ExtensionToFileNameSetMap.ContainsKey(extension))
            {
                ExtensionToFileNameSetMap[extension].Add(fileName);
            }
            else
            {
                var fileNames = new HashSet<string>();
                fileNames.Add(fileName);
                ExtensionToFileNameSetMap.TryAdd(extension, fileNames);
            }
        }

        private void ReportProgress(int i)
        {
            int intPercentage = 0;
            int totalFiles = FilePathsToOpen.Length;            
            // For example, i = 0 of 4 gives 0, raised to 1 below, and i = 3 of 4 gives 75. The
            // loop never reports 100.
            float percent = (float)i / totalFiles;

            intPercentage = (int)(percent * 100);
            if (intPercentage == 0)
            {
                intPercentage = 1;
            }
            this.backgroundWorker1.ReportProgress(intPercentage);

        }

        /// <summary>
        /// currentFile is written by the worker, so the text shows the name set most recently when
        /// this runs, which can be the previous file.
        /// </summary>
        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage != 0)
                this.progressBar.Value = e.ProgressPercentage;
            

            progressText.Text = "Reading file: " + currentFile;
        }

        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Set before the branch, so the bar sits at 95 while the protocols are added.
            progressBar.Value = 95;
            // OpenFilesTask catches its own exceptions, so a failed or cancelled batch takes the
            // else branch and still adds the models read before it stopped.
            if (e.Error != null)
            {
                var ex = e.Error;
                if (ex == null)
                {
                    DialogUtils.showModernErrorDialog("Unexpected exception occurred during loading protocol files, please contact VALTELIN");
                }
                else
                {
                    LogService.WriteToErrorLog(this.GetType().ToString(), "backgroundWorker1_RunWorkerCompleted",
                    "Unexpected exception occurred during loading protocol files. Error Message: " + ex.Message, ex.StackTrace);
                    DialogUtils.showModernErrorDialog("Unexpected exception occurred during loading protocol files, please view error logs for more detail");
                }

                referenceDlg.Close();
            }
            else
            {
                progressText.Text = "Loading All files to Protocol...";
                // All steps below run in order through the application dispatcher. The dialogs
                // they open are modal and block until dismissed.
                Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        //Create and Add Protocols from the read in ProtocolModels
                        if (FileNameToProtocolModelMap.IsEmpty == false)
                        {
                            // Runs before referenceDlg is closed, because the charger mismatch
                            // dialog uses it as its owner.
                            CreateAndAddProtocols();
                        }

                        referenceDlg.Close();

                        // Checked after the add, so files rejected inside CreateAndAddProtocols
                        // are also listed.
                        if (alreadyOpenFilesNames.Count > 0 || incorrectFileTypeNames.Count > 0)
                        {
                            ShowFailedToOpenFilesDialog();
                        }


                        // Added option to not show version change message if file extension is pro
                        if (ExtensionToFileNameSetMap.ContainsKey(GlobalData.PRO1_File_Extension) &&
                        ExtensionToFileNameSetMap[GlobalData.PRO1_File_Extension].Count > 0 &&
                        Model.SettingsModel.LoadedSettings.PromptFileVersionChange)
                        {
                            // Added option to not show again to prompt if pro extension

                            ListBox protocolListBox = new ListBox()
                            {
                                ItemsSource = ExtensionToFileNameSetMap[GlobalData.PRO1_File_Extension]
                            };
                            Grid protoVersionChangeContent = new Grid();
                            // Starts at -1 so that the first ++gridRow places content in row 0.
                            int gridRow = -1;

                            ListBox listBox = new ListBox()
                            {
                                ItemsSource = ExtensionToFileNameSetMap[GlobalData.PRO1_File_Extension]
                            };

                            AddGridRow(protoVersionChangeContent, new TextBlock()
                            {
                                Text = "The following protocols will be converted and saved as a .pro2 file. The original file will be preserved.",
                                FontWeight = FontWeights.Bold,
                                Margin = new Thickness(0, 10, 0, 10),
                                TextWrapping = TextWrapping.Wrap
                            }, ++gridRow);
                            AddGridRow(protoVersionChangeContent, listBox, ++gridRow);

                            bool? dsaResults = DialogUtils.ShowDoNotShowAgainErrorDialog(protoVersionChangeContent, null);
                            // The result is inverted before it is stored, so a true result turns
                            // the prompt off for later loads.
                            Model.SettingsModel.LoadedSettings.SetPromptFileVersionChange(!dsaResults.Value);
                        }
                    }));
            }
        }

        /// <summary>
        /// Adds a heading and a list for each list that is not empty, in rows 0 and 1 and then 2
        /// and 3. It shows them in a modal dialog that has only a Close button.
        /// </summary>
        private void ShowFailedToOpenFilesDialog()
        {
            ListBox incorrectFileTypesListBox = null, alreadyOpenFilesListBox = null;
            Grid openFailContent = new Grid();
            int gridRow = -1;
            if (incorrectFileTypeNames.Count > 0)
            {
                incorrectFileTypesListBox = new ListBox()
                {
                    ItemsSource = incorrectFileTypeNames
                };

                AddGridRow(openFailContent, new TextBlock()
                {
                    Text = "Failed to open files listed below. Please check logs for more details:",
                    FontWeight = FontWeights.Bold,
                    Margin = new Thickness(0, 10, 0, 0),
                    TextWrapping = TextWrapping.Wrap
                }, ++gridRow);
                AddGridRow(openFailContent, incorrectFileTypesListBox, ++gridRow);
            }

            if (alreadyOpenFilesNames.Count > 0)
            {
                alreadyOpenFilesListBox = new ListBox()
                {
                    ItemsSource = alreadyOpenFilesNames
                };

                AddGridRow(openFailContent, new TextBlock()
                {
                    Text = "Cannot open files listed below.  Files with same name are already opened.",
                    FontWeight = FontWeights.Bold,
                    Margin = new Thickness(0, 10, 0, 0),
                    TextWrapping = TextWrapping.Wrap
                }, ++gridRow);
                AddGridRow(openFailContent, alreadyOpenFilesListBox, ++gridRow);
            }

            ModernDialog dlg = new ModernDialog
            {
                Content = openFailContent
            };
            dlg.Buttons = new Button[] {
                dlg.CloseButton,
            };

            dlg.ShowDialog();
        }

        /// <summary>
        /// The checkbox starts ticked. Its state is passed back through the ref on Yes; No passes
        /// false. The result is true only when Yes gave a true DialogResult.
        /// </summary>
        private bool ShowIncorrectChargerFilesDialog(ref bool AreStepLimitsDefaulted)
        {
            ListBox incorrectChargersListBox = null;
            CheckBox ForceDefaultStepLimitsCheckBox = new CheckBox()
            {
                IsChecked = true,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            Grid incorrectChargersContent = new Grid();
            int gridRow = -1;
            // When there are no mismatches, the dialog has no text and the checkbox is not added,
            // though it still counts as ticked.
            if (incorrectChargersFileNames.Count > 0)
            {
                incorrectChargersListBox = new ListBox()
                {
                    ItemsSource = incorrectChargersFileNames,
                    Margin = new Thickness(0, 0, 0, 10)
                };

                AddGridRow(incorrectChargersContent, new TextBlock()
                {
                    Text = "Protocol Type Mismatch:\r\nWould you like to load the following protocol(s) for a '" + GetAsString(MainWindow.ChargerSelected) + "' charger instead?",
                    FontWeight = FontWeights.Bold,
                    Margin = new Thickness(0, 0, 0, 20),
                    TextWrapping = TextWrapping.Wrap
                }, ++gridRow);
                AddGridRow(incorrectChargersContent, incorrectChargersListBox, ++gridRow);

                ForceDefaultStepLimitsCheckBox.Content = "Reset Step Limits to " + GetAsString(MainWindow.ChargerSelected) + " defaults";
                AddGridRow(incorrectChargersContent, ForceDefaultStepLimitsCheckBox, ++gridRow);
            }

            ModernDialog dlgIncorrectChargers = new ModernDialog
            {
                Content = incorrectChargersContent
            };
            dlgIncorrectChargers.Buttons = new Button[] {
                dlgIncorrectChargers.YesButton,
                dlgIncorrectChargers.NoButton,
            };

            // The loading dialog is still open at this point, so it can own this one.
            dlgIncorrectChargers.Owner = referenceDlg;
            dlgIncorrectChargers.ShowDialog();
            AreStepLimitsDefaulted = ForceDefaultStepLimitsCheckBox.IsChecked.Value && dlgIncorrectChargers.DialogResult == true;

            return dlgIncorrectChargers.DialogResult.HasValue && dlgIncorrectChargers.DialogResult.Value;
        }

        /// <summary>
        /// Turns the selected charger into the label used in the mismatch text. Any value not
        /// listed gives "Unknown".
        /// </summary>
        private string GetAsString(Charger chargerSelected)
        {
            switch (chargerSelected)
            {
                case Charger.OneAmp:
                    return "1A";
                case Charger.TenAmp:
                    return "10A";
                case Charger.TwentyAmp:
                    return "20A";
                case Charger.TwoAmp:
                    return "2A";
                default: return "Unknown";
            }
        }

        #region Grid Helper Methods
        /// <summary>
        /// Each overload adds one row definition and places the element in the given row. Callers
        /// pass consecutive rows, so the row count matches the elements.
        /// </summary>
        private void AddGridRow(Grid grid, TextBlock labelTextBlock, int row)
        {
            grid.RowDefinitions.Add(new RowDefinition());
            Grid.SetRow(labelTextBlock, row);
            grid.Children.Add(labelTextBlock);
        }

        private void AddGridRow(Grid grid, CheckBox checkBox, int row)
        {
            grid.RowDefinitions.Add(new RowDefinition());
            Grid.SetRow(checkBox, row);
            grid.Children.Add(checkBox);
        }
        private void AddGridRow(Grid grid, ListBox listBox, int row)
        {
            grid.RowDefinitions.Add(new RowDefinition());
            Grid.SetRow(listBox, row);
            grid.Children.Add(listBox);
        }
        #endregion

        /// <summary>
        /// If the mismatch dialog is declined, mismatched models move to incorrectFileTypeNames
        /// instead of being added. A reset box ticked on Yes resets and locks step limits on every
        /// model in the batch, not only the mismatched ones. A failed reset drops that file and
        /// logs the error.
        /// </summary>
        private void CreateAndAddProtocols()
        {
            bool areIncorrectChargersOverridden = false;
            bool AreStepLimitsDefaulted = false;
            // The dialog appears only when at least one stored model was made for another charger
            // than the one selected.
            if (incorrectChargersFileNames.Count > 0)
            {
                // The charger types were different so show the dialog and override them
                areIncorrectChargersOverridden = ShowIncorrectChargerFilesDialog(ref AreStepLimitsDefaulted);
            }
            // This runs after the worker has finished, so the map no longer changes during this
            // loop.
            foreach (var fileName in FileNameToProtocolModelMap.Keys)
            {
                ProtocolModel protocolModel = FileNameToProtocolModelMap[fileName];
                // Charger types do not match and dialog was not confirmed
                if (protocolModel.Charger != MainWindow.ChargerSelected && !areIncorrectChargersOverridden)
                {
                    incorrectFileTypeNames.Add(Path.GetFileName(fileName));
                    MainWindowFiles.Remove(Path.GetFileNameWithoutExtension(fileName));
                    continue;
                }
                // Readin the protocol models, then add them to the protocol view
                ObservableCollection<ControlList> readinProtocols = HelperMethods.GetReadInProtocols(protocolModel, MainWindow.ChargerSelected);
                // A null tree means the model could not be turned into protocols. The file is then
                // reported as failed and gives back its name.
                if (readinProtocols == null)
                {
                    incorrectFileTypeNames.Add(Path.GetFileName(fileName));
                    MainWindowFiles.Remove(Path.GetFileNameWithoutExtension(fileName));
                    continue;
                }

                // Forcibly default the step limits
                if (AreStepLimitsDefaulted)
                {
                    try
                    {
                        // Update the step limit values in readin protocols
                        HelperMethods.UpdateSLimits(readinProtocols);
                        // Lock the editing of the listed readin protocol step limits
                        SetCanEditValues(readinProtocols, false);
                    }
                    catch (Exception ex)
                    {
                        incorrectFileTypeNames.Add(Path.GetFileName(fileName));
                        MainWindowFiles.Remove(Path.GetFileNameWithoutExtension(fileName));
                        LogService.WriteToErrorLog(this.GetType().ToString(), "CreateAndAddProtocols", ex.Message, ex.StackTrace);
                        continue;
                    }
                }

                
                // Called with the map key, so a .csv source is added under its PRO2 path.
                MainWindow.INSTANCE.AddProtocol(readinProtocols, fileName);

                // Recorded only after a successful add. This is what drives the PRO1 conversion
                // notice in the completed handler.
                AddToExtensionMap(Path.GetExtension(fileName), Path.GetFileName(fileName));
            }
        }
        
        /// <summary>
        /// Walks the tree recursively through loop items. It sets the three step limit edit flags
        /// on every other item, except those labelled "Increment Cycle Counter", which are left as
        /// they are.
        /// </summary>
        private void SetCanEditValues(ObservableCollection<ControlList> treeControlList, bool canEdit)
        {
            if (treeControlList == null)
                return;
            // Lock all the text boxes for the step limits
            foreach (ControlList c in treeControlList)
            {
                if ("Increment Cycle Counter".Equals(c.ControlLabel))
                    continue;
                else if (c.IsLoop)
                {
                    SetCanEditValues(c.ChildControlList, canEdit);
                }
                else
                {
                    c.SLimitData.CanEditCurrent = canEdit;
                    c.SLimitData.CanEditVoltage = canEdit;
                    c.SLimitData.CanEditTemp = canEdit;
                }
            }
        }

        //Closes the dialog
        private void btoCancel_Click(object sender, EventArgs e)
        {
            // Only sets the cancel request. The loop sees it before the next file, and the
            // completed handler still adds the files read so far.
            backgroundWorker1.CancelAsync();
        }
    }
}
