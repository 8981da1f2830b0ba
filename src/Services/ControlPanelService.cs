/*
 * Builds the default protocol step definitions for the control panel and brings a saved list of
 * steps up to date. getDefaultControlList maps a step label to a new ControlList with its limits,
 * conditions and electrical defaults, and populateDefaultControls then runs the current and
 * voltage range checks on it. SetDefaultControlPanel returns the seven standard steps in a fixed
 * order. SetDefaultControlPanelWithLoops adds a "Repeat steps" entry at index 0.
 * AddAnyMissingDefaultControlPanels appends any standard step a loaded collection lacks and
 * reports whether anything changed.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using BrinoRix.Model;
using BrinoRix.Model.EISModels;

namespace BrinoRix.Services
{
    internal class ControlPanelService
    {
        public static ControlPanelService INSTANCE { get; } = new ControlPanelService();

        private ControlPanelService()
        { }

        public static List<ControlList> SetDefaultControlPanel()
        {
            // The order here is the order the steps are listed: open circuit, the two constant
            // current steps, the two CC-CV steps, temperature, then EIS. Each label must match a
            // case in getDefaultControlList or the call throws.
            List<ControlList> StepsWithLoopThenCycleStepTypes = new List<ControlList>()
            {
               populateDefaultControls("Open Circuit Storage"),
               populateDefaultControls("Constant Current Charge"),
               populateDefaultControls("Constant Current Discharge"),
               populateDefaultControls("CC-CV Charge"),
               populateDefaultControls("CC-CV Discharge"),
               populateDefaultControls("Set Temperature"),
               populateDefaultControls("EIS"),

            };

            return StepsWithLoopThenCycleStepTypes;
        }

        /// <summary>
        /// Returns true when the caller should save the protocol, that is when a standard step was
        /// appended or a legacy temperature variance was replaced. Lookups are exact,
        /// case-sensitive label matches and leave duplicates alone. Missing steps go at the end in
        /// SetDefaultControlPanel's order, so a collection holding only "EIS" ends up with EIS
        /// followed by the other six.
        /// </summary>
        public static bool AddAnyMissingDefaultControlPanels(ObservableCollection<ControlList> defaultSteps)
        {
            // Searches run against this snapshot, so steps appended to defaultSteps during the
            // checks don't change what later lookups see.
            List<ControlList> stepsWithLoopThenCycleStepTypes = new List<ControlList>(defaultSteps);
            bool bSaveProtocol = false;

            if (stepsWithLoopThenCycleStepTypes.FindIndex(controlList => controlList.ControlLabel == "Open Circuit Storage") == -1)
            {
                defaultSteps.Add(populateDefaultControls("Open Circuit Storage"));
                bSaveProtocol = true;
            }
            if (stepsWithLoopThenCycleStepTypes.FindIndex(controlList => controlList.ControlLabel == "Constant Current Charge") == -1)
            {
                defaultSteps.Add(populateDefaultControls("Constant Current Charge"));
                bSaveProtocol = true;
            }
            if (stepsWithLoopThenCycleStepTypes.FindIndex(controlList => controlList.ControlLabel == "Constant Current Discharge") == -1)
            {
                defaultSteps.Add(populateDefaultControls("Constant Current Discharge"));
                bSaveProtocol = true;
            }
            if (stepsWithLoopThenCycleStepTypes.FindIndex(controlList => controlList.ControlLabel == "CC-CV Charge") == -1)
            {
                defaultSteps.Add(populateDefaultControls("CC-CV Charge"));
                bSaveProtocol = true;
            }
            if (stepsWithLoopThenCycleStepTypes.FindIndex(controlList => controlList.ControlLabel == "CC-CV Discharge") == -1)
            {
                defaultSteps.Add(populateDefaultControls("CC-CV Discharge"));
                bSaveProtocol = true;
            }
            // The index is kept because, when the step already exists, its conditions are scanned
            // for the old temperature variance value instead of adding a step.
            int SetTempIdx = stepsWithLoopThenCycleStepTypes.FindIndex(controlList => controlList.ControlLabel == "Set Temperature");
            if (SetTempIdx == -1)
            {
                defaultSteps.Add(populateDefaultControls("Set Temperature"));
                bSaveProtocol = true;
            }
            else
            {
                // enforce len for enough plot points with Temp Var
                foreach (var condition in stepsWithLoopThenCycleStepTypes[SetTempIdx].Conditions)
                {
                    foreach (var stmt in condition.ConditionStatement)
                    {
                        // Only a statement still holding exactly the legacy default is raised to
                        // the current default; a value the user changed is left as it is, and
                        // running this again finds nothing more to change.
                        if (stmt.LeftSideCondition == "Temperature Variance" && stmt.rightSideCondition == GlobalData.LegacyTemperatureVarianceDefaultValue)
                        {
                            stmt.rightSideCondition = GlobalData.TemperatureVarianceDefaultValue;
                            bSaveProtocol = true;
                        }
                    }
                }
            }
            if (stepsWithLoopThenCycleStepTypes.FindIndex(controlList => controlList.ControlLabel == "EIS") == -1)
            {
                defaultSteps.Add(populateDefaultControls("EIS"));
                bSaveProtocol = true;
            }

            return bSaveProtocol;
        }

        
        public static List<ControlList> SetDefaultControlPanelWithLoops()
        {
            List<ControlList> StepsWithLoopThenCycleStepTypes = SetDefaultControlPanel();

            // add loop to the front of the list
            StepsWithLoopThenCycleStepTypes.AddOrInsert(0, populateDefaultControls("Repeat steps"));

            return StepsWithLoopThenCycleStepTypes;
        }

        /// <summary>
        /// Builds the step from its label, then runs the range checks on the finished object; the
        /// current check is also given its selected current unit. An unknown label throws from
        /// getDefaultControlList before any check runs.
        /// </summary>
        public static ControlList populateDefaultControls(string protoName)
        {
            ControlList controlList = getDefaultControlList(protoName);

            ControlList.CheckCurrentRange(controlList, controlList.CurrentUnitSelected);
            ControlList.CheckVoltageRange(controlList);

            return controlList;
        }

        /// <summary>
        /// Starts from the values most steps share, lets the matching case override them, then
        /// copies the results onto the new ControlList in one place. Steps with
        /// hasCurrentAndVoltage false keep Current and Voltage null; only the four current-driven
        /// steps set both, as text.
        /// </summary>
        public static ControlList getDefaultControlList(string protocolStepType)
        {
            bool isLoop = false;
            bool hasCurrentAndVoltage = true;
            int loop = 1;
            string current = null;
            string voltage = null;
            string controlDescription = string.Empty;
            ObservableCollection<Condition> conditions = null;
            ControlList controlList = new ControlList();
            ConditionsData conditionsData = new ConditionsData(controlList);
            LimitData slimitData = null;

            switch (protocolStepType)
            {
                // The loop step starts with Loop 2 rather than 1, an empty condition set and no
                // limit data, so its SLimitData stays null.
                case ("Repeat steps"):
                    isLoop = true;
                    hasCurrentAndVoltage = false;
                    loop = 2;
                    controlDescription = GlobalData.LoopDesc;
                    conditions = new ObservableCollection<Condition>();
                    break;
                    
                case ("Open Circuit Storage"):
                    hasCurrentAndVoltage = false;
                    conditions = conditionsData.OC;
                    // Steps that drive no current, here and for Set Temperature and EIS, take the
                    // OCV limit set; the four current steps take the Step set.
                    slimitData = MainWindow.GLimits.Copy(LimitType.OCV);
                    break;

                case ("Constant Current Charge"):
                    current = GlobalData.ConstantCurrentChargeAmpDefault.ToString();
                    voltage = GlobalData.VDefaultValue.ToString();
                    conditions = conditionsData.CC;
                    controlDescription = GlobalData.ConstantCurrentChargeDesc;
                    slimitData = MainWindow.GLimits.Copy(LimitType.Step);
                    break;
                    
                case ("Constant Current Discharge"):
                    current = GlobalData.ConstantCurrentDischargeAmpDefault.ToString();
                    voltage = GlobalData.VDefaultDischargeValue.ToString();
                    conditions = conditionsData.CCD;
                    controlDescription = GlobalData.ConstantCurrentDischargeDesc;
                    slimitData = MainWindow.GLimits.Copy(LimitType.Step);
                    break;
                    
                case ("CC-CV Charge"):
                    current = GlobalData.CCCVChargeAmpDefault.ToString();
                    voltage = GlobalData.VDefaultValue.ToString();
                    conditions = conditionsData.CCCV;
                    controlDescription = GlobalData.CCCVChargeDesc;
                    slimitData = MainWindow.GLimits.Copy(LimitType.Step);
                    break;
                    
                case ("CC-CV Discharge"):
                    current = GlobalData.CCCVDischargeAmpDefault.ToString();
                    voltage = GlobalData.VDefaultDischargeValue.ToString();
                    conditions = conditionsData.CCCVD;
                    controlDescription = GlobalData.CCCVDischargeDesc;
                    slimitData = MainWindow.GLimits.Copy(LimitType.Step);
                    break;

                case ("Set Temperature"):
                    hasCurrentAndVoltage = false;
                    conditions = conditionsData.SetTemperature;
                    slimitData = MainWindow.GLimits.Copy(LimitType.OCV);
                    break;

                case ("EIS"):
                    hasCurrentAndVoltage = false;
                    conditions = conditionsData.EIS;
                    slimitData = MainWindow.GLimits.Copy(LimitType.OCV);
                    // Only the EIS step gets an EIS model; every other step leaves EISModel as the
                    // ControlList constructor set it.
                    controlList.EISModel = new GalvanostaticEISModel();
                    break;

                default:
                    // Labels are matched exactly, so a different spelling or casing from a loaded
                    // file ends up here.
                    throw new Exception("Invalid protocol step type");

            }

            controlList.IsLoop = isLoop;
            controlList.Loop = loop;
            controlList.ControlLabel = protocolStepType;
            controlList.HasCurrentAndVoltage = hasCurrentAndVoltage;
            controlList.ControlDescription = controlDescription;
            controlList.Current = current;
            controlList.Voltage = voltage;
            // Every step, the loop included, gets the default temperature target.
            controlList.TemperatureTarget = GlobalData.TemperatureTargetDefault;
            // Wrapping in a new collection gives each step its own list object, so adding or
            // removing conditions on one step doesn't alter the ConditionsData set; the Condition
            // items inside are still the same instances.
            controlList.Conditions = new ObservableCollection<Condition>(conditions);
            controlList.SLimitData = slimitData;

            return controlList;
        }

    }
}
