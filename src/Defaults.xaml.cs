/*
 * Edits a step-default configuration in a modal window without touching the loaded one until
 * asked. The window holds a copy, taken from the loaded configuration or from
 * ConfigurationSelector, and SaveConfig or Load_Click hands a copy back to ConfigurationService.
 * Selecting a step builds a ConditionsControl for it in ConditionsHost. Replacing Config empties
 * that host and resets loadedSaveName, which SaveConfig uses to tell an overwrite from a save
 * under a new name.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using FirstFloor.ModernUI.Windows.Controls;
using BrinoRix.Model;
using BrinoRix.Services;

namespace BrinoRix
{
    /// <summary>
    /// Interaction logic for Defaults.xaml: edits a copy of the step-default configuration, its
    /// steps' actions, conditions and limits, and saves it through ConfigurationService.
    /// </summary>
    public partial class Defaults : ModernWindow, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private ConfigurationModel config;
        /// <summary>
        /// The name Config was loaded or last saved with.
        /// </summary>
        private string loadedSaveName;
        public ConfigurationModel Config
        {
            get { return config; }
            set
            {
                // Assigning the same instance does nothing and keeps loadedSaveName. The host is
                // cleared because its ConditionsControl was built on a step of the previous
                // configuration.
                if (value == config) return;
                config = value;
                loadedSaveName = value?.SaveName;
                NotifyPropertyChanged();
                ConditionsHost.Content = null;
            }
        }

        public Defaults()
        {
            InitializeComponent();
            Config = ConfigurationService.INSTANCE.LoadedConfiguration.Copy();
            DataContext = this;
        }

        public bool? ShowDialog(Window owner)
        {
            Owner = owner;
            return ShowDialog();
        }

        private void StepsLB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ControlList step = StepsLB.SelectedItem as ControlList;
            // A new ConditionsControl is built on every selection, for the selected step object
            // itself, and a cleared selection empties the host.
            ConditionsHost.Content = step == null ? null : new ConditionsControl(step, MainWindow.selectedProtocol, true);
        }

        private void Configurations_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ConfigurationSelector selector = new ConfigurationSelector();
                selector.ConfigurationList = new ObservableCollection<ConfigurationModel>(ConfigurationService.INSTANCE.GetAllConfigurationBases());
                selector.ShowDialog(this);
                // If the selector closes without a pick, SelectedConfig stays null and the current
                // Config is untouched; a pick is copied so the listed base is not edited.
                if (selector.SelectedConfig != null)
                {
                    Config = selector.SelectedConfig.Copy();
                }
            }
            catch (Exception ex)
            {
                LogService.WriteToErrorLog(GetType().ToString(), nameof(Configurations_Click), ex.Message, ex.StackTrace);
            }
        }

        private void SetDefault_Click(object sender, RoutedEventArgs e)
        {
            SaveConfig(ConfigOperation.SET_DEFAULT);
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            SaveConfig(ConfigOperation.SAVE);
        }

        /// <summary>
        /// Another user's configuration, or one saved under a new name, is saved as a new one of
        /// the logged-in user; under its own name it is saved over. The saved
        /// configuration becomes the loaded one when it is the default or was loaded already, and
        /// the selected protocol takes it as the UpdateProtocolOnConfigSave setting says.
        /// </summary>
        private void SaveConfig(ConfigOperation operation)
        {
            try
            {
                // For example, a configuration loaded under save name A and renamed to B, or one
                // whose UserName differs from the logged-in user, gets the logged-in user, a fresh
                // ID and IsDefault false, so the stored original is not overwritten.
                if (Config.UserName != MainWindow.LoggedInUser || Config.SaveName != loadedSaveName)
                {
                    Config.UserName = MainWindow.LoggedInUser;
                    Config.ID = ConfigurationModel.UniqueId.Next();
                    Config.IsDefault = false;
                }
                Config.Date = DateTime.Now;
                ConfigurationModel loaded = ConfigurationService.INSTANCE.LoadedConfiguration;
                // This is checked after any new ID is assigned, so a configuration saved as a new
                // one counts as loaded only if its new ID and user match the loaded configuration.
                bool isLoaded = loaded.ID == Config.ID && loaded.UserName == Config.UserName;
                if (!ConfigurationService.INSTANCE.SaveConfig(Config, operation))
                {
                    DialogUtils.showModernErrorDialog("The configuration could not be saved. Please check the logs.", this);
                    return;
                }
                // The new name becomes the baseline for the next overwrite check only after a
                // successful save.
                loadedSaveName = Config.SaveName;
                if (operation == ConfigOperation.SET_DEFAULT || isLoaded)
                {
                    ConfigurationService.INSTANCE.LoadedConfiguration = Config.Copy();
                    // Yes reloads the selected protocol's defaults without asking, Prompt asks
                    // first, and any other value skips the reload; the loaded configuration is
                    // replaced in every case.
                    NotificationFeatureState update = SettingsModel.LoadedSettings.UpdateProtocolOnConfigSave;
                    if (update == NotificationFeatureState.Yes ||
                        (update == NotificationFeatureState.Prompt && DialogUtils.ShowModernDialogWithYesAndNo("Would you like the selected protocol to use the saved configuration?")))
                    {
                        MainWindow.selectedProtocol?.ReloadDefaultLists();
                    }
                }
            }
            catch (Exception ex)
            {
                LogService.WriteToErrorLog(GetType().ToString(), nameof(SaveConfig), ex.Message, ex.StackTrace);
            }
        }

        private void Load_Click(object sender, RoutedEventArgs e)
        {
            // Loading does not save: the edited copy becomes the loaded configuration, and the
            // selected protocol, if any, reloads its defaults from it.
            ConfigurationService.INSTANCE.LoadedConfiguration = Config.Copy();
            MainWindow.selectedProtocol?.ReloadDefaultLists();
            Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
