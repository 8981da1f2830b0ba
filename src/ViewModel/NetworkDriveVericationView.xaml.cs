/*
 * Checks on a background worker whether the drive behind each given file path is ready. It then
 * closes the dialog that hosts this view. Each distinct path root starts out as false and is set
 * to true only when DriveInfo reports that drive ready. The caller reads the results after the
 * worker ends, through IsConnected or fileToConnectionStatus. The constructors start the check at
 * once, so the results fill in while the dialog is open.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BrinoRix.Model.ProtocolModels;
using BrinoRix.Services;


using FirstFloor.ModernUI.Windows.Controls;


namespace BrinoRix.ViewModel
{
    /// <summary>
    /// Interaction logic for NetworkDriveVericationView.xaml
    /// </summary>
    public partial class NetworkDriveVericationView : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private ModernDialog refDialog;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Shown through the binding set up by DataContext = this.
        /// </summary>
        private string progressLabel = "Checking drive connection...";
        public string ProgressLabel
        {
            get { return progressLabel; }
            // Raises PropertyChanged on every assignment, even when the value is unchanged.
            private set
            {
                if (progressLabel != value)
                {
                    progressLabel = value;
                }
                OnPropertyChanged("ProgressLabel");
            }
        }

        private ConcurrentDictionary<string, bool> fileRootToConnection = new ConcurrentDictionary<string, bool>();
        public BackgroundWorker backgroundWorker = new BackgroundWorker();

        public NetworkDriveVericationView(string filePath, ModernDialog dlg)
        {
            this.InitializeComponent();
            // Makes the view its own binding source so the XAML can bind to ProgressLabel.
            this.DataContext = this;

            // Only the root is kept, for example "C:\a\b.txt" gives "C:\". All files on one drive
            // share a single entry.
            fileRootToConnection.TryAdd(Path.GetPathRoot(filePath), default);
            refDialog = dlg;


            // The worker starts before the constructor returns. The completed handler closes dlg
            // once every root has been checked.
            backgroundWorker.WorkerSupportsCancellation = true;            
            backgroundWorker.DoWork += CheckDriveConnection_DoWork;
            backgroundWorker.RunWorkerCompleted += CheckDriveConnection_RunWorkerCompleted;
            backgroundWorker.RunWorkerAsync();

        }


        public NetworkDriveVericationView(List<string> filePathList, ModernDialog dlg)
        {
            this.InitializeComponent();
            this.DataContext = this;

            // Add all file paths to fileRootToConnection
            foreach (string filePath in filePathList)
            {
                // Skips empty paths and roots already added, so each drive is checked once however
                // many files sit on it.
                if (string.IsNullOrEmpty(filePath) || fileRootToConnection.ContainsKey(Path.GetPathRoot(filePath)))
                    continue;

                fileRootToConnection.TryAdd(Path.GetPathRoot(filePath), default);
            }

            refDialog = dlg;


            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += CheckDriveConnection_DoWork;
            backgroundWorker.RunWorkerCompleted += CheckDriveConnection_RunWorkerCompleted;
            backgroundWorker.RunWorkerAsync();

        }

        /// <summary>
        /// Logs any error from DoWork, then closes the host dialog whether or not an error
        /// occurred.
        /// </summary>
        private void CheckDriveConnection_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                var ex = e.Error;
                if (ex != null)
                {
                    LogService.WriteToErrorLog(this.GetType().ToString(), "CheckDriveConnection_RunWorkerCompleted",
                        "Exception occured while validating drive. Message: " + ex.Message, ex.StackTrace);
                }
                else
                {
                    refDialog.Close();
                    return;
                }

            }
            refDialog.Close();
        }

        private void CheckDriveConnection_DoWork(object sender, DoWorkEventArgs e)
        {

            if (fileRootToConnection.Count == 0)
                return;

            // Walks a copy of the keys while the values are written back into the dictionary.
            var fileRootKeys = fileRootToConnection.Keys.ToList();
            foreach (var fileRoot in fileRootKeys)
            {
                // An exception here ends the loop, leaving the remaining roots false. The
                // completed handler logs it.
                DriveInfo di = new DriveInfo(fileRoot);
                if (di.IsReady)
                {
                    // Roots that are not ready keep their default of false.
                    fileRootToConnection[fileRoot] = true;
                }
            }
        }

        private void btoCancel_Click(object sender, EventArgs e)
        {
            // Requests cancellation and closes the host dialog right away. The completed handler
            // calls Close again when the worker ends.
            backgroundWorker.CancelAsync();
            refDialog.Close();
        }

        /// <summary>
        /// Looks up the root of the given path. Roots that were never added, were not ready or were
        /// not yet checked give false.
        /// </summary>
        public bool IsConnected(string filePath)
        {
            if (fileRootToConnection.ContainsKey(Path.GetPathRoot(filePath)))
            {
                return fileRootToConnection[Path.GetPathRoot(filePath)];
            }
            else
            {
                return false;
            }
        }

        public Dictionary<string, bool> fileToConnectionStatus()
        {
            // Returns a copy keyed by path root, not by file path, so later changes to the view do
            // not show in it.
            return new Dictionary<string, bool>(fileRootToConnection);
        }
    }
}
