/*
 * Runs the startup login window where a user name and a charger are chosen before the rest of the
 * program opens. The user list is built by reading a ConfigurationBase.txt JSON file for every
 * Charger value under the user configuration path, merging the names and keeping Guest first.
 * Users can be added through a modal dialog or deleted, which rewrites those files and removes the
 * per-user folders. Pressing Enter with a name saves the choice to the loaded settings and closes
 * the window. Closing before Enter was ever clicked sets CloseApplication.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using FirstFloor.ModernUI.Windows.Controls;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Linq;
using BrinoRix.Model;
using BrinoRix.Services;
using BrinoRix.Utilities;

namespace BrinoRix
{
    public partial class StartUpDialog : FirstFloor.ModernUI.Windows.Controls.ModernWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Simple property for INotifyPropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the XAML bindings; CallerMemberName fills in the name when
        /// called from a property, though the setters here pass nameof explicitly.
        /// </summary>
        void NotifyPropertyChanged([CallerMemberName] string propertyName = "") =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        private bool showErrorMessage = false;
        /// <summary>
        /// Set when Enter is pressed with an empty user name and cleared when a user is picked in
        /// the combo box. Like the other properties here, the setter returns early on an unchanged
        /// value, so PropertyChanged fires only on a real change.
        /// </summary>
        public bool ShowErrorMessage
        {
            get
            {
                return showErrorMessage;
            }
            set
            {
                if (value == showErrorMessage)
                    return;
                showErrorMessage = value;      
                NotifyPropertyChanged(nameof(ShowErrorMessage));
            }
        }
        
        private string userName = "Guest";
        /// <summary>
        /// Starts as Guest and follows the combo box selection; EnterBtn_Click saves it together
        /// with the charger as the last session.
        /// </summary>
        public string UserName
        {
            get
            {
                return userName;
            }
            set
            {
                if (value == userName)
                    return;
                userName = value;      
                NotifyPropertyChanged(nameof(UserName));
            }
        }
        
        private bool closeApplication= false;
        /// <summary>
        /// Becomes true in ModernWindow_Closed when the window closes without the Enter button
        /// having been clicked; nothing in this class sets it back to false.
        /// </summary>
        public bool CloseApplication
        {
            get
            {
                return closeApplication;
            }
            set
            {
                if (value == closeApplication)
                    return;
                closeApplication = value;      
                NotifyPropertyChanged(nameof(CloseApplication));
            }
        }

        private Charger chargerSelected = Charger.TwoAmp;
        /// <summary>
        /// Defaults to TwoAmp; the constructor replaces it with the last saved charger unless
        /// reading the settings throws.
        /// </summary>
        public Charger ChargerSelected
        {
            get
            {
                return chargerSelected;
            }
            set
            {
                if (value == chargerSelected)
                    return;
                chargerSelected = value;      
                NotifyPropertyChanged(nameof(ChargerSelected));
            }
        }

        /// <summary>
        /// Set by EnterBtn_Click before its empty-name check and read when the window closes, so it
        /// records that Enter was clicked even if the window stayed open.
        /// </summary>
        private bool enterCLicked = false;
        public StartUpDialog()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this window, so they see the properties above
            // and their change notifications.
            this.DataContext = this;
            
            try
            {
                // A failure here is only logged, leaving TwoAmp selected; the user list is still
                // loaded below.
                ChargerSelected = SettingsModel.LoadedSettings.LastLoadedCharger;
            }
            catch (Exception err)
            {
                LogService.WriteToErrorLog(this.GetType().ToString(), nameof(StartUpDialog),
                    "Exception loading last charger setting: " + err.Message, err.StackTrace);
            }
            
            LoadUserList();
        }
        
        /// <summary>
        /// Load all users from all configuration files
        /// </summary>
        private void LoadUserList()
        {
            try
            {
                // The HashSet drops names that appear in more than one charger's file or more than
                // once in a file, so each user is listed once.
                var userSet = new HashSet<string>();
                
                // Load users from all charger configuration files
                try
                {
                    string basePath = GlobalData.UserConfigurationPath;
                    
                    // Each Charger value maps to its own folder named after the enum member, such
                    // as TwoAmp\ConfigurationBase.txt under basePath; chargers without that file
                    // are skipped.
                    foreach (Charger charger in Enum.GetValues(typeof(Charger)))
                    {
                        string configPath = basePath + charger.ToString() + "\\";
                        string configFilePath = configPath + "ConfigurationBase.txt";
                        
                        if (File.Exists(configFilePath))
                        {
                            // This inner try keeps one unreadable or malformed file from stopping
                            // the scan of the remaining chargers; the error is logged with the
                            // charger name.
                            try
                            {
                                var fileData = FileUtils.ReadAllText(configFilePath);
                                // Only a SUCCESS read is parsed; any other state skips the file
                                // without logging.
                                if (fileData.Item2 == FileActionState.SUCCESS)
                                {
                                    ConfigurationBaseFileModel configBaseFile = 
                                        JsonService.DeserializeObject<ConfigurationBaseFileModel>(fileData.Item1);
                                    
                                    // Extract unique user names
                                    foreach (ConfigurationBaseFileModel.ConfigurationBase configBase in configBaseFile.configBaseList)
                                    {
                                        // Entries with a null or empty userName are ignored so
                                        // they never appear as a blank choice.
                                        if (!string.IsNullOrEmpty(configBase.userName))
                                        {
                                            userSet.Add(configBase.userName);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                LogService.WriteToErrorLog(this.GetType().ToString(), nameof(LoadUserList),
                                    $"Exception loading users from {charger}: " + ex.Message, ex.StackTrace);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogService.WriteToErrorLog(this.GetType().ToString(), nameof(LoadUserList),
                        "Exception occurred while scanning for users: " + ex.Message, ex.StackTrace);
                }
                
                // Convert to list and sort
                var sortedUsers = userSet.ToList();
                
                // Ensure we have at least Guest user
                if (sortedUsers.Count == 0)
                {
                    // Guest is only added when no file yielded a name; when names were found,
                    // Guest is listed only if some file holds it.
                    sortedUsers.Add("Guest");
                }
                
                // Sort alphabetically
                sortedUsers.Sort();
                
                // Move Guest to top if it exists
                if (sortedUsers.Contains("Guest"))
                {
                    // Sorting first and then moving Guest to index 0 gives, for example, {Zed,
                    // Amy, Guest} sorted to {Amy, Guest, Zed} and then {Guest, Amy, Zed}.
                    sortedUsers.Remove("Guest");
                    sortedUsers.Insert(0, "Guest");
                }
                
                // Set the ComboBox ItemsSource
                LoginUserComboBox.ItemsSource = sortedUsers;
                
                // Set selected user from saved settings
                string lastUser = SettingsModel.LoadedSettings.LastLoadedUser;
                // Selection falls back in order: the last saved user if still listed, then Guest,
                // then the first entry. A null or deleted last user fails Contains and moves on to
                // the next case.
                if (sortedUsers.Contains(lastUser))
                {
                    LoginUserComboBox.SelectedItem = lastUser;
                    UserName = lastUser;
                }
                else if (sortedUsers.Contains("Guest"))
                {
                    LoginUserComboBox.SelectedItem = "Guest";
                    UserName = "Guest";
                }
                else if (sortedUsers.Count > 0)
                {
                    LoginUserComboBox.SelectedIndex = 0;
                    UserName = sortedUsers[0];
                }
            }
            catch (Exception err)
            {
                // Any other failure, including from the settings or the combo box, is logged; the
                // window stays open with whatever was set before the failure.
                LogService.WriteToErrorLog(this.GetType().ToString(), nameof(LoadUserList),
                    "Exception occurred during user list loading: " + err.Message, err.StackTrace);
            }
        }

        private void LoginUserComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null while the combo box source is cleared, so the check keeps
            // UserName unchanged during that step.
            if (LoginUserComboBox.SelectedItem != null)
            {
                UserName = LoginUserComboBox.SelectedItem.ToString();
                // Picking a user hides any earlier empty-name error.
                ShowErrorMessage = false;
            }
        }

        private void AddUserBtn_Click(object sender, RoutedEventArgs e)
        {
            ShowCreateNewUserDialog();
        }
        
        /// <summary>
        /// Show dialog to create a new user
        /// </summary>
        private void ShowCreateNewUserDialog()
        {
            try
            {
                // Create new ViewModel for the dialog
                ViewModel.NewUserControl newUserControl = new ViewModel.NewUserControl();
                
                // Show dialog
                ModernDialog dialog = new ModernDialog()
                {
                    Content = newUserControl,
                    Title = "Create New User"
                };
                
                // ShowDialog blocks until the dialog closes, so NewUserName is read only after the
                // user has finished with it.
                dialog.ShowDialog();
                
                // Check if a new user was created
                string newUserName = newUserControl.NewUserName;
                // A null or empty NewUserName is treated as no user created and leaves the list
                // untouched.
                if (!string.IsNullOrEmpty(newUserName))
                {
                    // Add new user to the list
                    var users = new List<string>();
                    
                    // Get existing users
                    if (LoginUserComboBox.ItemsSource != null)
                    {
                        // The current items are copied as strings into a new list, which replaces
                        // the combo box source below.
                        foreach (var item in LoginUserComboBox.ItemsSource)
                        {
                            users.Add(item.ToString());
                        }
                    }
                    
                    // Add new user if not already present
                    if (users.Count > 0)
                    {
                        // This runs only when the combo box already held items; a name already
                        // listed is not added twice, but it is still selected below.
                        if (!users.Contains(newUserName))
                        {
                            users.Add(newUserName);
                            // Re-sorting and then moving Guest first gives the same order
                            // LoadUserList produces.
                            users.Sort();
                            
                            // Ensure Guest stays at top
                            if (users.Contains("Guest"))
                            {
                                users.Remove("Guest");
                                users.Insert(0, "Guest");
                            }
                        }
                        
                        // Update ComboBox and select new user
                        LoginUserComboBox.ItemsSource = null;
                        // Clearing the source first makes the combo box drop its old items and
                        // selection before the new list is bound.
                        LoginUserComboBox.ItemsSource = users;
                        LoginUserComboBox.SelectedItem = newUserName;
                        UserName = newUserName;
                    }
                }
            }
            catch (Exception err)
            {
                // Failures are only logged; no message is shown to the user.
                LogService.WriteToErrorLog(this.GetType().ToString(), nameof(ShowCreateNewUserDialog),
                    "Exception occurred while showing create new user dialog: " + err.Message, err.StackTrace);
            }
        }

        private void EnterBtn_Click(object sender, RoutedEventArgs e)
        {
            enterCLicked = true;
            
            // Only an exact empty string counts as missing; the error flag is raised and the
            // window stays open.
            if (UserName == "")
            {
                ShowErrorMessage = true;
            }
            else
            {
                // Save user settings
                try
                {
                    // The session is stored before closing; if saving throws, the error is logged
                    // and the window still closes with the chosen user.
                    SettingsModel.LoadedSettings.SetLastLoadedSession(UserName, ChargerSelected);
                }
                catch (Exception err)
                {
                    LogService.WriteToErrorLog(this.GetType().ToString(), nameof(EnterBtn_Click),
                        "Exception saving session settings: " + err.Message, err.StackTrace);
                }
                Close();
            }
        }

        private void ModernWindow_Closed(object sender, EventArgs e)
        {
            // CloseApplication is set only when the window closes without Enter having been
            // clicked, such as through the title bar.
            if (!enterCLicked)
                CloseApplication = true;
        }

        private void DeleteUserBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The null-conditional gives null when nothing is selected, and the method then
                // returns without prompting.
                string selectedUser = LoginUserComboBox.SelectedItem?.ToString();
                
                if (string.IsNullOrEmpty(selectedUser))
                {
                    return;
                }
                
                // Show confirmation dialog
                ModernDialog confirmDialog = new ModernDialog()
                {
                    Content = HelperMethods.GetTextBlockWithWrapping(
                        $"Are you sure you want to delete user '{selectedUser}' and all associated configurations?\n\nThis action cannot be undone.")
                };
                // Replacing Buttons shows only Yes and No.
                confirmDialog.Buttons = new Button[] { confirmDialog.YesButton, confirmDialog.NoButton };
                confirmDialog.ShowDialog();
                
                // DialogResult is a nullable bool, so anything but true, including closing the
                // dialog without answering, cancels the delete.
                if (confirmDialog.DialogResult != true)
                {
                    return;
                }
                
                // Delete user from all configuration files
                bool userFound = false;
                // The same per-charger ConfigurationBase.txt files that LoadUserList scans are
                // edited here, one at a time.
                string basePath = GlobalData.UserConfigurationPath;
                
                foreach (Charger charger in Enum.GetValues(typeof(Charger)))
                {
                    string configPath = basePath + charger.ToString() + "\\";
                    string configFilePath = configPath + "ConfigurationBase.txt";
                    
                    if (File.Exists(configFilePath))
                    {
                        try
                        {
                            var fileData = FileUtils.ReadAllText(configFilePath);
                            if (fileData.Item2 == FileActionState.SUCCESS)
                            {
                                ConfigurationBaseFileModel configBaseFile = 
                                    JsonService.DeserializeObject<ConfigurationBaseFileModel>(fileData.Item1);
                                
                                // Filter out the user being deleted. The saved entries are kept
                                // as they are, so no steps are built before the main window
                                // exists.
                                List<ConfigurationBaseFileModel.ConfigurationBase> remainingConfigs = new List<ConfigurationBaseFileModel.ConfigurationBase>();
                                // Entries are split by exact, case-sensitive name match; every
                                // entry for the user is dropped and the others keep their order.
                                bool userFoundForCharger = false;
                                foreach (ConfigurationBaseFileModel.ConfigurationBase configBase in configBaseFile.configBaseList)
                                {
                                    if (configBase.userName != selectedUser)
                                    {
                                        remainingConfigs.Add(configBase);
                                    }
                                    else
                                    {
                                        userFoundForCharger = true;
                                    }
                                }
                                
                                // If user was found, update and save
                                if (userFoundForCharger)
                                {
                                    userFound = true;
                                    // The file is rewritten only for chargers where the user had
                                    // entries, so the other files are left as they are.
                                    configBaseFile.configBaseList = remainingConfigs;
                                    
                                    string serializedData = JsonService.SerializeObject(configBaseFile, Newtonsoft.Json.Formatting.Indented);
                                    HelperMethods.SafeFileSave(configFilePath, serializedData);
                                    
                                    // Delete user's configuration directory if it exists
                                    string userConfigPath = configPath + selectedUser;
                                    // The user's folder sits beside ConfigurationBase.txt in that
                                    // charger's folder and is deleted recursively, but only for
                                    // chargers whose file listed the user; a failed delete is
                                    // logged and the loop goes on.
                                    if (Directory.Exists(userConfigPath))
                                    {
                                        try
                                        {
                                            Directory.Delete(userConfigPath, true);
                                        }
                                        catch (Exception ex)
                                        {
                                            LogService.WriteToErrorLog(this.GetType().ToString(), nameof(DeleteUserBtn_Click),
                                                $"Exception deleting user directory {userConfigPath}: " + ex.Message, ex.StackTrace);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure for one charger is logged and the remaining chargers are
                            // still processed, so the delete can succeed for some files and not
                            // for others.
                            LogService.WriteToErrorLog(this.GetType().ToString(), nameof(DeleteUserBtn_Click),
                                $"Exception deleting user from {charger}: " + ex.Message, ex.StackTrace);
                        }
                    }
                }
                
                // userFound is true if any charger's file listed the user; otherwise the combo box
                // is left unchanged and an info message is shown.
                if (userFound)
                {
                    // Reload user list
                    List<string> remainingUsers = new List<string>();
                    // The new list is taken from the combo box items minus the deleted name, not
                    // read again from disk.
                    if (LoginUserComboBox.ItemsSource != null)
                    {
                        foreach (var item in LoginUserComboBox.ItemsSource)
                        {
                            string user = item.ToString();
                            if (user != selectedUser)
                            {
                                remainingUsers.Add(user);
                            }
                        }
                    }
                    
                    // If no users remain, add Guest
                    if (remainingUsers.Count == 0)
                    {
                        // Deleting the only listed user leaves Guest as the sole entry, matching
                        // the fallback in LoadUserList.
                        remainingUsers.Insert(0, "Guest");
                    }
                    
                    // Update ComboBox
                    LoginUserComboBox.ItemsSource = null;
                    LoginUserComboBox.ItemsSource = remainingUsers;
                    
                    // Select Guest if it exists, otherwise select first item
                    if (remainingUsers.Contains("Guest"))
                    {
                        // Guest is picked when present, otherwise the first remaining user; for
                        // example, deleting Guest from {Guest, Amy} selects Amy.
                        LoginUserComboBox.SelectedItem = "Guest";
                        UserName = "Guest";
                    }
                    else if (remainingUsers.Count > 0)
                    {
                        LoginUserComboBox.SelectedIndex = 0;
                        UserName = remainingUsers[0];
                    }
                    
                    // Show success message
                    ModernDialog successDialog = new ModernDialog()
                    {
                        Content = HelperMethods.GetTextBlockWithWrapping(
                            $"User '{selectedUser}' and all associated configurations have been deleted.")
                    };
                    successDialog.Buttons = new Button[] { successDialog.OkButton };
                    successDialog.ShowDialog();
                }
                else
                {
                    ModernDialog infoDialog = new ModernDialog()
                    {
                        Content = HelperMethods.GetTextBlockWithWrapping(
                            $"User '{selectedUser}' has no saved configurations to delete.")
                    };
                    infoDialog.Buttons = new Button[] { infoDialog.OkButton };
                    infoDialog.ShowDialog();
                }
            }
            catch (Exception err)
            {
                // Errors outside the per-charger handling, such as from the confirmation dialog or
                // the combo box, are logged and reported with a general message.
                LogService.WriteToErrorLog(this.GetType().ToString(), nameof(DeleteUserBtn_Click),
                    "Exception occurred while deleting user: " + err.Message, err.StackTrace);
                
                ModernDialog errorDialog = new ModernDialog()
                {
                    Content = HelperMethods.GetTextBlockWithWrapping("An error occurred while deleting the user. Please see the error log for details.")
                };
                errorDialog.Buttons = new Button[] { errorDialog.OkButton };
                errorDialog.ShowDialog();
            }
        }
    }
}
