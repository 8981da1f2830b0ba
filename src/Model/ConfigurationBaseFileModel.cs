/*
 * Converts a list of ConfigurationModel objects into flat ConfigurationBase records stamped with a
 * version, and back again. The constructor turns each model's ControlPanels into ProtocolStepModel
 * steps through HelperMethods. GetAsConfigModelList rebuilds the panels with
 * HelperMethods.BuildProtocol. A round trip drops null models and models that have no control
 * panels.
 */
using System;
using System.Collections.Generic;
using BrinoRix.Model.ProtocolModels;

namespace BrinoRix.Model
{
	public class ConfigurationBaseFileModel
	{
		/// <summary>
		/// Stays null after the parameterless constructor; GetAsConfigModelList handles that like
		/// an empty list.
		/// </summary>
		public List<ConfigurationBase> configBaseList;

		/// <summary>
		/// Every new instance gets the current header version, whichever constructor runs.
		/// </summary>
		public string version = GlobalData.SaveFileHeaderVersion;

		public ConfigurationBaseFileModel() { }

		public ConfigurationBaseFileModel(List<ConfigurationModel> configModelList)
		{
			configBaseList = new List<ConfigurationBase>();

			foreach (ConfigurationModel configModel in configModelList)
			{
				// Null entries are skipped, so the list can end up shorter than the input.
				if (configModel == null)
					continue;

				List<ProtocolStepModel> defaultProtocolSteps = new List<ProtocolStepModel>();

				foreach (ControlList controlPanel in configModel.ControlPanels)
					defaultProtocolSteps.Add(HelperMethods.ConvertProtocolStepToProtocolStepModel(controlPanel));

				// A model with no panels is dropped. For example, three models where one has no
				// panels yield two records, so that configuration cannot come back from
				// GetAsConfigModelList.
				if (defaultProtocolSteps.Count == 0)
					continue;

				configBaseList.Add(new ConfigurationBase(configModel.ID, configModel.UserName, configModel.SaveName, defaultProtocolSteps, configModel.Description, configModel.IsDefault, configModel.Date));
			}
		}

		public List<ConfigurationModel> GetAsConfigModelList()
		{
			List<ConfigurationModel> configModelList = new List<ConfigurationModel>();

			// Always returns a list, never null, even when there is nothing to convert.
			if (configBaseList == null || configBaseList.Count == 0)
				return configModelList;

			foreach (ConfigurationBase configBase in configBaseList)
			{
				ConfigurationModel config = new ConfigurationModel();

				config.ID = configBase.ID;

				config.UserName = configBase.userName;

				config.SaveName = configBase.configurationName;

				config.Description = configBase.description;

				config.IsDefault = configBase.isDefault;

				// Reverses the per-panel conversion done in the constructor.
				config.ControlPanels = HelperMethods.BuildProtocol(configBase.defaultProtocolStepModels);

				config.Date = configBase.date;

				configModelList.Add(config);
			}

			return configModelList;
		}

		public class ConfigurationBase
		{
			public int ID;
			public string configurationName;
			public string description;
			public string userName;
			public List<ProtocolStepModel> defaultProtocolStepModels;
			public DateTime date;
			public bool isDefault = false;

			public ConfigurationBase(int id, string userName, string configurationName, List<ProtocolStepModel> defaultProtocolStepModels, string description, bool isDefault, DateTime date)
			{
				ID = id;
				this.userName = userName;
				this.configurationName = configurationName;
				this.defaultProtocolStepModels = defaultProtocolStepModels;
				this.description = description;
				this.isDefault = isDefault;
				this.date = date;
			}
		}
	}
}
