using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BrinoRix.Services;
using BrinoRix.Utilities;

namespace BrinoRix.Model
{
    /// <summary>
    /// Used for inital settings and loading existing ones
    /// </summary>
    public class SettingsModel : INotifyPropertyChanged
    {
        //Saved Properties
        private bool promptFileVersionChange = true;
        /// <summary>
        /// These initial values are the defaults for a first run, for a failed read, and for any
        /// key missing from the JSON file. Json.NET builds the object through this parameterless
        /// constructor and then sets only the properties it finds.
        /// </summary>
        private bool showStepCapacityNoNegativesReminder = true;
        private bool showCumulativeCapacityReminder = true;
        private bool showZeroEndConditionTooltip = true;
        private bool showLegacyLimitsPrompt = true;
        private bool showDiscardChangesPrompt = true;
        private bool showSetTemperatureInformation = true;
        private bool showEISTypeInformation = true;
        /// <summary>
        /// An empty string means no folder has been remembered yet.
        /// </summary>
        private string lastSavedLocation = string.Empty;
        private string lastOpenedLocation = string.Empty;
        private bool showStartupFileExplorer = true;
        private bool showSoftwareUpdatesOnStartup = true;
        private string version = string.Empty;
        /// <summary>
        /// Both notification states start at Prompt until the user picks another choice.
        /// </summary>
        private NotificationFeatureState updateProtocolOnConfigSave = NotificationFeatureState.Prompt;
        private NotificationFeatureState validatingWarningMissingTwentyAmpOCV = NotificationFeatureState.Prompt;
        /// <summary>
        /// This is computed once, when the object is built, from the current user's Start menu
        /// Programs folder. It points at a .lnk shortcut rather than an executable, giving a value
        /// like "&lt;Programs folder&gt;\&lt;name&gt;.lnk".
        /// </summary>
        private string defaultPlotFilePath = Environment.GetFolderPath(Environment.SpecialFolder.Programs) + @"\" +
            "Valtelin GALRETIA Plot" + ".lnk";
        private string defaultControlFilePath = Environment.GetFolderPath(Environment.SpecialFolder.Programs) + @"\" +
            "Valtelin GALRETIA Control" + ".lnk";
        /// <summary>
        /// "Guest" is the user name reported until a session is recorded through
        /// SetLastLoadedSession.
        /// </summary>
        private string lastLoadedUser = "Guest";
        /// <summary>
        /// TwoAmp is the charger reported until a session is recorded through SetLastLoadedSession.
        /// </summary>
        private Charger lastLoadedCharger = Charger.TwoAmp;


        /// <summary>
        /// Notification to subscribers that the value of a property has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Notification that a certain property has changed.
        /// </summary>
        /// <param name="propertyName"></param>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // With no subscribers this does nothing. CallerMemberName supplies the calling
            // property's name, so setters pass no argument.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Singleton - Will load from file or default
        /// </summary>
        private static SettingsModel loadedSettings = null;
        /// <summary>
        /// Automatically loads the settings.json file or default settings.
        /// Can be called from any class without loading this object.
        /// </summary>
        public static SettingsModel LoadedSettings
        {
            // The file is read only on first access. Every later access returns the same instance,
            // so edits made to the file on disk afterwards are not picked up.
            get
            {
                // Nothing is written here when defaults are used. The settings file is first
                // created by a later SaveSettingsToFile call.
                if (loadedSettings == null)
                {
                    // Any exception from reading or deserializing falls back to defaults instead
                    // of reaching the caller. The exception is discarded without being logged.
                    try
                    {
                        // This is the same path that SaveSettingsToFile writes to.
                        var result = FileUtils.ReadAllText(GlobalData.DefaultGALRETIASettingsFilePath);
                        //If read properly
                        if (result.Item2 == FileActionState.SUCCESS)
                        {
                            //serialize the file into an object
                            loadedSettings = JsonService.DeserializeObject<SettingsModel>(result.Item1);
                        }
                        //Just return the defualt settings
                        else
                        {
                            // A read that reports anything other than SUCCESS, such as a missing
                            // file, yields a fresh default object.
                            loadedSettings = new SettingsModel();
                        }
                    }
                    catch (Exception)
                    {
                        //Just return the defualt settings
                        loadedSettings = new SettingsModel();
                    }
                }
                return loadedSettings;
            }
        }

        /// <summary>
        /// Gets or sets the option to promp when an older file version is opened
        /// </summary>
        public bool PromptFileVersionChange
        {
            // The setters in this class only store the value and notify, and only when it actually
            // changes. They never write to disk; the Set... methods below pair each assignment
            // with SaveSettingsToFile.
            get => promptFileVersionChange;
            set
            {
                if (value != promptFileVersionChange)
                {
                    promptFileVersionChange = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Gets or sets the option to show the step capacity no negatives reminder
        /// </summary>
        public bool ShowStepCapacityNoNegativesReminder
        {
            get => showStepCapacityNoNegativesReminder;
            set
            {
                if (value != showStepCapacityNoNegativesReminder)
                {
                    showStepCapacityNoNegativesReminder = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Gets or sets the option to show the cumulative capacity reminder
        /// </summary>
        public bool ShowCumulativeCapacityReminder
        {
            get => showCumulativeCapacityReminder;
            set
            {
                if (value != showCumulativeCapacityReminder)
                {
                    showCumulativeCapacityReminder = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Gets or sets the option to show the zero end condition tooltip
        /// </summary>
        public bool ShowZeroEndConditionTooltip
        {
            get => showZeroEndConditionTooltip;
            set
            {
                if (value != showZeroEndConditionTooltip)
                {
                    showZeroEndConditionTooltip = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Gets or sets the option to promp when an older version of the limits is opened
        /// </summary>
        public bool ShowLegacyLimitsPrompt
        {
            get => showLegacyLimitsPrompt;
            set
            {
                if (value != showLegacyLimitsPrompt)
                {
                    showLegacyLimitsPrompt = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Gets or sets the show discard confirmation prompt
        /// </summary>
        public bool ShowDiscardChangesPrompt
        {
            get => showDiscardChangesPrompt;
            set
            {
                if (value != showDiscardChangesPrompt)
                {
                    showDiscardChangesPrompt = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Gets or sets the option to show the set temperature information
        /// </summary>
        public bool ShowSetTemperatureInformation
        {
            get => showSetTemperatureInformation;
            set
            {
                if (value != showSetTemperatureInformation)
                {
                    showSetTemperatureInformation = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Gets or sets the option to show the EIS type information
        /// </summary>
        public bool ShowEISTypeInformation
        {
            get => showEISTypeInformation;
            set
            {
                if (value != showEISTypeInformation)
                {
                    showEISTypeInformation = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Gets or sets the last save location of the BrinoRix
        /// </summary>
        public string LastSavedLocation
        {
            get => lastSavedLocation;
            set
            {
                if (value != lastSavedLocation)
                {
                    lastSavedLocation = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Gets or sets the last File Explorer location of the user
        /// </summary>
        public string LastOpenedLocation
        {
            get => lastOpenedLocation;
            set
            {
                if (value != lastOpenedLocation)
                {
                    lastOpenedLocation = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Gets or sets the option to show or hide the startup file explorer
        /// </summary>
        public bool ShowStartupFileExplorer
        {
            get => showStartupFileExplorer;
            set
            {
                if (value != showStartupFileExplorer)
                {
                    showStartupFileExplorer = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Gets or sets the option to show or hide the softwr updates dialog on startup
        /// </summary>
        public bool ShowSoftwareUpdatesOnStartup
        {
            get => showSoftwareUpdatesOnStartup;
            set
            {
                if (value != showSoftwareUpdatesOnStartup)
                {
                    showSoftwareUpdatesOnStartup = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Gets or sets the current version that the application was last run
        /// </summary>
        public string Version
        {
            get => version;
            set
            {
                if (value != version)
                {
                    version = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Called after a software update
        /// </summary>
        /// <param name="version"></param>
        public void SetVersion(string version)
        {
            // Unlike the other Set... helpers, this has no early return, so the file is rewritten
            // even when the version is unchanged.
            this.Version = version;
            SaveSettingsToFile();
        }
        /// <summary>
        /// Sets the 'ShowSoftwareUpdatesOnStartup variable
        /// </summary>
        /// <param name="showDlg"></param>
        public void SetShowSoftwareUpdatesOnStartup(bool showDlg)
        {
            // Returning when the value is unchanged avoids rewriting the settings file for
            // nothing.
            if (ShowSoftwareUpdatesOnStartup == showDlg)
                return;
            
            ShowSoftwareUpdatesOnStartup = showDlg;
            SaveSettingsToFile();
        }
        /// <summary>
        /// Gets or sets the update protocol or default on save of configuration file
        /// </summary>
        public NotificationFeatureState UpdateProtocolOnConfigSave
        {
            get => updateProtocolOnConfigSave;
            set
            {
                if (value != updateProtocolOnConfigSave)
                {
                    updateProtocolOnConfigSave = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Gets or sets the check for 'validating without a 20 Amp- OCV'
        /// </summary>
        public NotificationFeatureState ValidatingWarningMissingTwentyAmpOCV
        {
            get => validatingWarningMissingTwentyAmpOCV;
            set
            {
                if (value != validatingWarningMissingTwentyAmpOCV)
                {
                    validatingWarningMissingTwentyAmpOCV = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        ///  Gets or sets plot software path after being saved
        /// </summary>
        public string DefaultPlotFilePath
        {
            get => defaultPlotFilePath;
            set
            {
                if (value != defaultPlotFilePath)
                {
                    defaultPlotFilePath = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Gets or sets control software path after being saved
        /// </summary>
        public string DefaultControlFilePath
        {
            get => defaultControlFilePath;
            set
            {
                if (value != defaultControlFilePath)
                {
                    defaultControlFilePath = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Gets or sets the last loaded user after a configuration call
        /// </summary>
        public string LastLoadedUser
        {
            get => lastLoadedUser;
            set
            {
                if (value != lastLoadedUser)
                {
                    lastLoadedUser = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Gets or sets the last loaded charger after a configuration call
        /// </summary>
        public Charger LastLoadedCharger
        {
            get => lastLoadedCharger;
            set
            {
                if (value != lastLoadedCharger)
                {
                    lastLoadedCharger = value;
                    NotifyPropertyChanged();
                }
            }
        }

        //End of saved properties
        #region MethodLevelConfiguration

        /// <summary>
        /// Only saves the plot path if its not empty
        /// </summary>
        /// <param name="path"></param>
        public void setDefaultPlotFilePath(string path)
        {
            // A null or empty path leaves the stored path as it is and writes nothing.
            if (string.IsNullOrEmpty(path))
                return;

            // An identical path skips both the notification and the file write.
            if (path == DefaultPlotFilePath) //No change in value
                return;

            DefaultPlotFilePath = path;
            SaveSettingsToFile();
        }
        /// <summary>
        /// Only saves the control path if its not empty
        /// </summary>
        /// <param name="path"></param>
        public void setDefaultControlFilePath(string path)
        {
            // A null or empty path leaves the stored path as it is and writes nothing.
            if (string.IsNullOrEmpty(path))
                return;

            if (path == DefaultControlFilePath) //No change in value
                return;

            DefaultControlFilePath = path;
            SaveSettingsToFile();
        }
        /// <summary>
        /// Helper to set the update protocallv value
        /// </summary>
        /// <param name="state"></param>
        public void setUpdateProtocolOnConfigSave(NotificationFeatureState state)
        {
            // An unchanged state returns without notifying or saving. The same pattern holds for
            // each Set... helper below.
            if (state == UpdateProtocolOnConfigSave)
                return;

            UpdateProtocolOnConfigSave = state;
            SaveSettingsToFile();
        }
        /// <summary>
        /// Helper to set the updating if user is validating charge without 20Amp OCV
        /// </summary>
        /// <param name="state"></param>
        public void setValidatingWarningMissingTwentyAmpOCV(NotificationFeatureState state)
        {
            if (state == ValidatingWarningMissingTwentyAmpOCV)
                return;

            ValidatingWarningMissingTwentyAmpOCV = state;
            SaveSettingsToFile();
        }
        /// <summary>
        /// Sets prompt configurations
        /// </summary>
        /// <param name="value"></param>
        public void SetPromptFileVersionChange(bool value)
        {
            if (PromptFileVersionChange == value)
                return;

            PromptFileVersionChange = value;
            SaveSettingsToFile();
        }
        /// <summary>
        /// Sets prompt configurations
        /// </summary>
        /// <param name="value"></param>
        public void SetShowDiscardChangesPrompt(bool value)
        {
            if (ShowDiscardChangesPrompt == value)
                return;

            ShowDiscardChangesPrompt = value;
            SaveSettingsToFile();
        }
        /// <summary>
        /// Sets prompt configurations
        /// </summary>
        /// <param name="value"></param>
        public void SetShowStepCapacityNoNegativesReminder(bool value)
        {
            if (ShowStepCapacityNoNegativesReminder == value)
                return;

            ShowStepCapacityNoNegativesReminder = value;
            SaveSettingsToFile();
        }
        /// <summary>
        /// Sets prompt configurations
        /// </summary>
        /// <param name="value"></param>
        public void SetShowZeroEndCondition(bool value)
        {
            if (ShowZeroEndConditionTooltip == value)
                return;

            ShowZeroEndConditionTooltip = value;
            SaveSettingsToFile();
        }
        /// <summary>
        /// Sets prompt configurations
        /// </summary>
        /// <param name="value"></param>
        public void SetShowCumulativeCapacityReminder(bool value)
        {
            if (ShowCumulativeCapacityReminder == value)
                return;

            ShowCumulativeCapacityReminder = value;
            SaveSettingsToFile();
        }
        /// <summary>
        /// Sets prompt configurations
        /// </summary>
        /// <param name="value"></param>
        public void SetShowLegacyLimitsPrompt(bool value)
        {
            if (ShowLegacyLimitsPrompt == value)
                return;

            ShowLegacyLimitsPrompt = value;
            SaveSettingsToFile();
        }
        /// <summary>
        /// Sets prompt configurations
        /// </summary>
        /// <param name="value"></param>
        public void SetShowSetTemperatureInformation(bool value)
        {
            if (ShowSetTemperatureInformation == value)
                return;

            ShowSetTemperatureInformation = value;
            SaveSettingsToFile();
        }
        /// <summary>
        /// Sets prompt configurations
        /// </summary>
        /// <param name="value"></param>
        public void SetShowEISTypeInformation(bool value)
        {
            if (ShowEISTypeInformation == value)
                return;

            ShowEISTypeInformation = value;
            SaveSettingsToFile();
        }
        /// <summary>
        /// Helper method to set username and charger information
        /// </summary>
        /// <param name="username"></param>
        /// <param name="charger"></param>
        public void SetLastLoadedSession(string username, Charger charger)
        {
            // Both fields are updated first so that one save covers any combination of changes.
            // When neither the user nor the charger differs, no file write happens.
            bool requiresSaving = false;

            if (LastLoadedUser != username)
            {
                LastLoadedUser = username;
                requiresSaving = true;
            }

            if (LastLoadedCharger != charger)
            {
                LastLoadedCharger = charger;
                requiresSaving = true;
            }

            if (requiresSaving)
                SaveSettingsToFile();
        }
        #endregion 


        /// <summary>
        /// Saves the current settings to the respective settings file.
        /// Called when an update is made to the configuration
        /// </summary>
        public void SaveSettingsToFile()
        {
            try
            {
                // This serializes the shared LoadedSettings instance, not this one. Called on an
                // instance from Copy(), it writes the singleton's values and ignores the copy's.
                // If nothing has been loaded yet, this access loads the file first.
                var serialized = JsonService.SerializeObject(LoadedSettings, Formatting.Indented);

                // A false return from SafeFileSave is only logged and no dialog appears. A thrown
                // exception shows a dialog and is not logged.
                if (!HelperMethods.SafeFileSave(GlobalData.DefaultGALRETIASettingsFilePath, serialized))
                {
                    LogService.WriteToErrorLog(GetType().ToString(), "SaveSettingsToFile", "Exception occured during settings save.", string.Empty);
                }
            }
            catch (Exception)
            {
                // The message names the settings path so the user can find which file to close.
                DialogUtils.showModernErrorDialog("Error when saving configuration file, ensure " + GlobalData.DefaultGALRETIASettingsFilePath + " is closed and not in use and try again");
            }
        }
        /// <summary>
        /// Updates the current configuration with the new configuration object passed in.
        /// </summary>
        /// <param name="newConfiguration"></param>
        public void UpdateSettings(SettingsModel newConfiguration)
        {
            // Values are always written into the LoadedSettings singleton, whichever instance this
            // is called on. Every saved property must be listed here and in Copy(), or edits to it
            // are dropped. Each setter notifies only for values that differ.
            LoadedSettings.PromptFileVersionChange = newConfiguration.PromptFileVersionChange;
            LoadedSettings.ShowStepCapacityNoNegativesReminder = newConfiguration.ShowStepCapacityNoNegativesReminder;
            LoadedSettings.UpdateProtocolOnConfigSave = newConfiguration.UpdateProtocolOnConfigSave;
            LoadedSettings.ShowCumulativeCapacityReminder = newConfiguration.ShowCumulativeCapacityReminder;
            LoadedSettings.ShowDiscardChangesPrompt = newConfiguration.ShowDiscardChangesPrompt;
            LoadedSettings.ShowLegacyLimitsPrompt = newConfiguration.ShowLegacyLimitsPrompt;
            LoadedSettings.ShowSetTemperatureInformation = newConfiguration.ShowSetTemperatureInformation;
            LoadedSettings.ShowEISTypeInformation = newConfiguration.ShowEISTypeInformation;
            LoadedSettings.ShowStartupFileExplorer = newConfiguration.ShowStartupFileExplorer;
            LoadedSettings.LastSavedLocation = newConfiguration.LastSavedLocation;
            LoadedSettings.LastOpenedLocation = newConfiguration.LastOpenedLocation;
            LoadedSettings.ShowSoftwareUpdatesOnStartup = newConfiguration.ShowSoftwareUpdatesOnStartup;
            LoadedSettings.Version = newConfiguration.Version;
            LoadedSettings.DefaultControlFilePath = newConfiguration.DefaultControlFilePath;
            LoadedSettings.DefaultPlotFilePath = newConfiguration.DefaultPlotFilePath;
            LoadedSettings.ShowZeroEndConditionTooltip = newConfiguration.ShowZeroEndConditionTooltip;
            LoadedSettings.ValidatingWarningMissingTwentyAmpOCV = newConfiguration.ValidatingWarningMissingTwentyAmpOCV;
            LoadedSettings.LastLoadedUser = newConfiguration.LastLoadedUser;
            LoadedSettings.LastLoadedCharger = newConfiguration.LastLoadedCharger;
            // Only one file write happens after all nineteen assignments, not one per property.
            SaveSettingsToFile();
        }
        /// <summary>
        /// Copies the given settingsModel
        /// </summary>
        /// <returns></returns>
        public SettingsModel Copy()
        {
            // The copy starts with no PropertyChanged subscribers and is not the singleton.
            // Editing it changes nothing on disk until it is passed to UpdateSettings. The two
            // location values are assigned through their backing fields.
            var newSettingsModel = new SettingsModel()
            {
                PromptFileVersionChange = this.PromptFileVersionChange,
                UpdateProtocolOnConfigSave = this.UpdateProtocolOnConfigSave,
                ShowStepCapacityNoNegativesReminder = this.ShowStepCapacityNoNegativesReminder,
                ShowCumulativeCapacityReminder = this.ShowCumulativeCapacityReminder,
                ShowDiscardChangesPrompt = this.ShowDiscardChangesPrompt,
                ShowLegacyLimitsPrompt = this.ShowLegacyLimitsPrompt,
                ShowEISTypeInformation = this.ShowEISTypeInformation,
                ShowSetTemperatureInformation = this.ShowSetTemperatureInformation,
                ShowStartupFileExplorer = this.ShowStartupFileExplorer,
                lastSavedLocation = this.LastSavedLocation,
                lastOpenedLocation = this.lastOpenedLocation,
                ShowSoftwareUpdatesOnStartup = this.ShowSoftwareUpdatesOnStartup,
                Version = this.Version,
                DefaultControlFilePath = this.DefaultControlFilePath,
                DefaultPlotFilePath = this.DefaultPlotFilePath,
                ShowZeroEndConditionTooltip = this.ShowZeroEndConditionTooltip,
                ValidatingWarningMissingTwentyAmpOCV = this.ValidatingWarningMissingTwentyAmpOCV,
                LastLoadedUser = this.LastLoadedUser,
                LastLoadedCharger = this.LastLoadedCharger,
            };

            return newSettingsModel;
        }
    }
}
