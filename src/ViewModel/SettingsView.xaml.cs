/*
 * A settings dialog that binds to a copy of the loaded settings and writes it back only when Save
 * is clicked. Two combo boxes list every NotificationFeatureState value.
 */
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;
using System;
using BrinoRix.Model;
using BrinoRix.Services;

namespace BrinoRix.ViewModel
{
    public partial class SettingsView : FirstFloor.ModernUI.Windows.Controls.ModernWindow, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A copy, so edits made in the window leave SettingsModel.LoadedSettings untouched until
        /// Save; Cancel simply discards it.
        /// </summary>
        private SettingsModel loadedSettings = SettingsModel.LoadedSettings.Copy();

        public SettingsView()
        {
            InitializeComponent();
            List<NotificationFeatureState> notificationFeatureStates = new List<NotificationFeatureState>();
            // Each combo box gets its own list, both holding every enum value in declaration
            // order.
            List<NotificationFeatureState> notificationFeatureStatesValWarning = new List<NotificationFeatureState>();
            foreach (NotificationFeatureState state in Enum.GetValues(typeof(NotificationFeatureState)))
            {
                notificationFeatureStates.Add(state);
                notificationFeatureStatesValWarning.Add(state);
            }
            UpdateProtocolOnConfigSaveCB.ItemsSource = notificationFeatureStates;
            ValidatingWarningMissingTwentyAmpOCVCB.ItemsSource = notificationFeatureStatesValWarning;
            DataContext = loadedSettings;
        }

        /// <summary>
        /// Sets the owner before showing, so the modal dialog is tied to that window.
        /// </summary>
        public bool? ShowDialog(Window owner)
        {
            this.Owner = owner;
            return ShowDialog();
        }

        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            // Copies the edited values into the shared settings before closing.
            SettingsModel.LoadedSettings.UpdateSettings(loadedSettings);
            this.Close();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
