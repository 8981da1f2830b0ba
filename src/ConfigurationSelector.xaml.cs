/*
 * Shows a grid of saved configurations for choosing or deleting one. Choosing is done by
 * double-clicking a cell or running the user configuration command, and either one just closes the
 * window and leaves SelectedConfig set. Deletion looks up the selected item in ConfigurationList
 * by save name and ID and asks for confirmation when it is a default. It then deletes it through
 * ConfigurationService and removes it locally. Afterwards it re-selects the service's loaded
 * configuration, inserting it at the top if it is no longer listed.
 */
using FirstFloor.ModernUI.Windows.Controls;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrinoRix.Model;
using BrinoRix.Services;

namespace BrinoRix
{
    /// <summary>
    /// Interaction logic for ConfigurationSelector.xaml
    /// </summary>
    public partial class ConfigurationSelector : ModernWindow, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Backing field for Rows, whose setter notifies bindings on replacement.
        /// </summary>
        private ObservableCollection<ConfigurationModel> rows;
        public ObservableCollection<ConfigurationModel> Rows
        {
            get
            {
                return rows;
            }
            set
            {
                if (value != rows)
                {
                    rows = value;
                    NotifyPropertyChanged("Rows");
                }
            }
        }

        /// <summary>
        /// Current grid selection, which also gates both commands through their CanExecute
        /// handlers.
        /// </summary>
        private ConfigurationModel selectedConfig = null;

        public ConfigurationModel SelectedConfig
        {
            get { return selectedConfig; }
            set
            {
                if (value != selectedConfig)
                {
                    selectedConfig = value;
                    NotifyPropertyChanged("SelectedConfig");
                }
            }
        }
        /// <summary>
        /// The list that deletion searches and edits; it must be set before the delete command
        /// runs.
        /// </summary>
        private ObservableCollection<ConfigurationModel> configurationList = null;

        public ObservableCollection<ConfigurationModel> ConfigurationList
        {
            get { return configurationList; }
            // This setter stores the value without raising PropertyChanged, so bindings see
            // changes made inside the collection but not a replaced collection.
            set
            {
                if (value != configurationList)
                {
                    configurationList = value;
                }
            }
        }
        public ConfigurationSelector()
        {
            InitializeComponent();
            // DataContext is set after InitializeComponent so the XAML bindings resolve against
            // this window.
            this.DataContext = this;
        }

        public bool? ShowDialog(Window owner)
        {
            Owner = owner;
            return ShowDialog();
        }
        private void ConfigurationDataGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

        }

        private void cellLeftClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // ClickCount of 2 or more treats a double-click as a choice and closes with the
                // current selection in place.
                if (e.ClickCount >= 2)
                {
                    this.Close();
                }
            }
        }

        private void cellRightClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void UserConfiguration_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                // CanExecute defaults to false, so the command stays disabled while nothing is
                // selected.
                if (SelectedConfig != null)
                    e.CanExecute = true;
            }
            catch (Exception exc)
            {
                LogService.WriteToErrorLog(this.GetType().ToString(), "UserConfiguration_CanExecute", exc.Message, exc.StackTrace);
            }
        }

        private void UserConfiguration_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception exc)
            {
                LogService.WriteToErrorLog(this.GetType().ToString(), "UserConfiguration_Executed", exc.Message, exc.StackTrace);
            }
        }

        private void DeleteConfiguration_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                // Deletion is enabled only for configurations whose UserName equals the logged-in
                // user.
                if (SelectedConfig != null && SelectedConfig.UserName == MainWindow.LoggedInUser)
                    e.CanExecute = true;
            }
            catch (Exception exc)
            {
                LogService.WriteToErrorLog(this.GetType().ToString(), "DeleteConfiguration_CanExecute", exc.Message, exc.StackTrace);
            }
        }

        private void DeleteConfiguration_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                int index = -1;
                foreach (var item in ConfigurationList)
                {
                    // An entry matches only when both SaveName and ID agree with the selection.
                    if (item.SaveName == SelectedConfig.SaveName && item.ID == SelectedConfig.ID)
                    {
                        //show a confirmation check here if is default
                        if (item.IsDefault)
                        {
                            ModernDialog mdlg = new ModernDialog()
                            {
                                Content = HelperMethods.GetTextBlockWithWrapping("The selected config is the default configuration for this user.\nAre you sure you would like to proceed?")
                            };
                            mdlg.Buttons = new Button[] { mdlg.OkButton, mdlg.CancelButton };
                            mdlg.ShowDialog();
                            // A null result, such as closing the dialog without a button, counts
                            // the same as Cancel.
                            if (mdlg.DialogResult == null || !mdlg.DialogResult.Value)
                            { //deletion was cancelled; just return and exit function
                                return;
                            }
                        }
                        //first delete from the service 
                        index = ConfigurationList.IndexOf(item);
                        // The loop stops at the first match, so a later entry with the same name
                        // and ID is not touched.
                        break;
                    }
                }

                // Index stays -1 when no entry matched, and the user is told that nothing was
                // deleted.
                if (index == -1)
                {
                    ModernDialog mdlg = new ModernDialog()
                    {
                        Content = HelperMethods.GetTextBlockWithWrapping("Unable to find the configuration. Please contact Valtelin for further assistance.")
                    };
                    mdlg.ShowDialog();
                    return;
                }

                var selectedConfig = ConfigurationList.ElementAt(index).Copy();
                // The service delete runs before the local removal, so if it throws the entry is
                // still listed and the error is only logged.
                ConfigurationService.INSTANCE.SaveConfig(ConfigurationList.ElementAt(index), ConfigOperation.DELETE);

                //then remove locally
                ConfigurationList.RemoveAt(index);

                //set selected as loaded
                ConfigurationModel loadedConfig = ConfigurationService.INSTANCE.LoadedConfiguration;
                bool isAlreadyPresent = false;
                // The loaded configuration is matched by UserName and ID, not by SaveName, and its
                // IsDefault flag is copied onto the listed entry.
                foreach (var item in ConfigurationList)
                {
                    if (item.UserName == loadedConfig.UserName && item.ID == loadedConfig.ID)
                    {
                        item.IsDefault = loadedConfig.IsDefault;
                        ConfigurationDataGrid.SelectedItem = item;
                        SelectedConfig = item;
                        isAlreadyPresent = true;
                        break;
                    }
                }
                // If the loaded configuration is no longer in the list, for example because it was
                // just deleted, it is put back at index 0 and selected.
                if (!isAlreadyPresent)
                {
                    SelectedConfig = loadedConfig;
                    ConfigurationList.Insert(0, loadedConfig);
                    SelectedConfig = loadedConfig;
                    ConfigurationDataGrid.SelectedItem = loadedConfig;
                }

            }
            catch (Exception exc)
            {
                LogService.WriteToErrorLog(this.GetType().ToString(), "DeleteConfiguration_Executed", exc.Message, exc.StackTrace);
            }
        }
    }
}
