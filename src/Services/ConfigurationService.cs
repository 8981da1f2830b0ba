using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BrinoRix.Model;
using BrinoRix.Utilities;

namespace BrinoRix.Services
{
    /// <summary>
    /// What SaveConfig does with a configuration.
    /// </summary>
    public enum ConfigOperation
    {
        /// <summary>Adds the configuration, or replaces the saved one with its ID and user.</summary>
        SAVE,
        /// <summary>Saves the configuration as its user's only default.</summary>
        SET_DEFAULT,
        DELETE
    }

    /// <summary>
    /// Keeps the step-default configurations of the logged-in charger in its
    /// ConfigurationBase.txt (HelperMethods.GetConfigurationBasePath), as the
    /// ConfigurationBaseFileModel JSON that StartUpDialog reads too.
    /// </summary>
    public class ConfigurationService
    {
        public static ConfigurationService INSTANCE { get; } = new ConfigurationService();

        private ConfigurationModel loadedConfiguration = null;

        private ConfigurationService()
        { }

        /// <summary>
        /// The configuration whose steps new protocols get: on first use the logged-in user's
        /// default configuration, else the built-in steps of ControlPanelService, saved as that
        /// user's default so StartUpDialog lists the user.
        /// </summary>
        public ConfigurationModel LoadedConfiguration
        {
            get
            {
                if (loadedConfiguration == null)
                {
                    loadedConfiguration = LoadDefaultConfiguration();
                }
                return loadedConfiguration;
            }
            set { loadedConfiguration = value; }
        }

        /// <summary>
        /// Every saved configuration of this charger, of all users. A missing or unreadable file
        /// gives an empty list.
        /// </summary>
        public List<ConfigurationModel> GetAllConfigurationBases()
        {
            try
            {
                (string content, FileActionState state) = FileUtils.ReadAllText(HelperMethods.GetConfigurationBasePath());
                if (state == FileActionState.SUCCESS && !string.IsNullOrEmpty(content))
                {
                    return JsonService.DeserializeObject<ConfigurationBaseFileModel>(content).GetAsConfigModelList();
                }
            }
            catch (Exception e)
            {
                LogService.WriteToErrorLog(GetType().ToString(), nameof(GetAllConfigurationBases), "Error reading configurations: " + e.Message, e.StackTrace);
            }
            return new List<ConfigurationModel>();
        }

        /// <summary>
        /// Applies the operation to the saved configurations and rewrites the file. Returns false
        /// when the file could not be written.
        /// </summary>
        public bool SaveConfig(ConfigurationModel config, ConfigOperation operation)
        {
            try
            {
                List<ConfigurationModel> configs = GetAllConfigurationBases();
                int index = configs.FindIndex(c => c.ID == config.ID && c.UserName == config.UserName);
                switch (operation)
                {
                    case ConfigOperation.DELETE:
                        if (index >= 0)
                        {
                            configs.RemoveAt(index);
                        }
                        // Deleting the loaded configuration loads the user's default again.
                        if (loadedConfiguration != null && loadedConfiguration.ID == config.ID && loadedConfiguration.UserName == config.UserName)
                        {
                            loadedConfiguration = null;
                        }
                        break;
                    case ConfigOperation.SET_DEFAULT:
                        foreach (ConfigurationModel c in configs.Where(c => c.UserName == config.UserName))
                        {
                            c.IsDefault = false;
                        }
                        config.IsDefault = true;
                        goto case ConfigOperation.SAVE;
                    case ConfigOperation.SAVE:
                        if (index >= 0)
                        {
                            configs[index] = config;
                        }
                        else
                        {
                            configs.Add(config);
                        }
                        break;
                }

                string json = JsonService.SerializeObject(new ConfigurationBaseFileModel(configs), Newtonsoft.Json.Formatting.Indented);
                return HelperMethods.SafeFileSave(HelperMethods.GetConfigurationBasePath(), json);
            }
            catch (Exception e)
            {
                LogService.WriteToErrorLog(GetType().ToString(), nameof(SaveConfig), "Error saving configuration " + config?.SaveName + ": " + e.Message, e.StackTrace);
                return false;
            }
        }

        private ConfigurationModel LoadDefaultConfiguration()
        {
            ConfigurationModel config = GetAllConfigurationBases().FirstOrDefault(c => c.UserName == MainWindow.LoggedInUser && c.IsDefault);
            if (config == null)
            {
                config = new ConfigurationModel
                {
                    ID = ConfigurationModel.UniqueId.Next(),
                    UserName = MainWindow.LoggedInUser,
                    SaveName = "Default Configuration",
                    Description = string.Empty,
                    Date = DateTime.Now,
                    ControlPanels = new ObservableCollection<ControlList>(ControlPanelService.SetDefaultControlPanel())
                };
                SaveConfig(config, ConfigOperation.SET_DEFAULT);
                return config;
            }
            // A configuration saved before a step type existed gets that type's default step.
            if (ControlPanelService.AddAnyMissingDefaultControlPanels(config.ControlPanels))
            {
                SaveConfig(config, ConfigOperation.SAVE);
            }
            return config;
        }
    }
}
