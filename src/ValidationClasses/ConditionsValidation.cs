/*
 * Validates a tree of protocol steps and collects readable error lines in one StringBuilder, which
 * callers read through getValidationErrors and reset through Clear. isInvalid walks the steps in
 * order. For each step it runs a per-type rule, such as the end-step conditions for CC-CV, Set
 * Temperature and Open Circuit Storage, or the model check for EIS. It also checks current,
 * voltage and condition right sides as MathNet expressions, checks range flags held on each step,
 * and records variables declared by "Update Variable" conditions so later expressions may use
 * them. When the 20A charger is selected, it tracks charge and discharge order across steps,
 * including those inside "Repeat steps", and may ask the user whether missing rest steps count as
 * errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BrinoRix.Services;
using System.Collections.ObjectModel;
using Color = System.Drawing.Color;
using Expression = MathNet.Symbolics.Expression;
using MathNet.Symbolics;
using System.Windows;
using Newtonsoft.Json;
using BrinoRix.Model;
using System.Windows.Controls;
using BrinoRix.ViewModel;
namespace BrinoRix.ValidationClasses
{
    public class ConditionsValidation
    {
        /// <summary>
        /// Shared by every validator below. isInvalid never clears it, so lines from earlier calls
        /// remain until Clear is called.
        /// </summary>
        StringBuilder errors = new StringBuilder();
        /// <summary>
        /// Names accepted in expressions. It starts with the GlobalData capacity variables and
        /// grows as isInvalid accepts "Update Variable" names, which stay in the list for later
        /// steps and later calls on this instance.
        /// </summary>
        List<string> customVariables = new List<string>() { GlobalData.StartCapVariable, GlobalData.LastStepChargeCapVariable, GlobalData.LastStepDischargeCapVariable, GlobalData.LastCycleChargeCapVariable, GlobalData.LastCycleDischargeCapVariable };


        //20 Amp validation requires rest steps after charge and between discharge
        bool wasDischargeLast = false;
        /// <summary>
        /// Set after a charge step and cleared by a discharge step. Together with restBetweenSteps
        /// it decides whether a discharge is missing its rest.
        /// </summary>
        bool wasChargeLast = false;
        /// <summary>
        /// Set by Open Circuit Storage, Set Temperature or EIS, and cleared by every charge or
        /// discharge, so only a rest step placed between the two counts.
        /// </summary>
        bool restBetweenSteps = false;
        /// <summary>
        /// Lets the final prompt appear only when at least one missing rest was found.
        /// </summary>
        bool foundTwentyAmpChargeDischargeError = false;
        /// <summary>
        /// Holds the 20A messages in Prompt mode, kept apart from errors until the user answers the
        /// dialog.
        /// </summary>
        StringBuilder TwentyAmpErrors = new StringBuilder();

        /// <summary>
        /// Returns true when the error text is non-empty after checking the given steps. Nested
        /// "Repeat steps" children are checked by a recursive call with inLoopValidation true,
        /// which keeps the 20A order state running across the nesting and skips the final dialog.
        /// </summary>
        public bool isInvalid(ObservableCollection<ControlList> treeControlList, bool inLoopValidation = false)
        {
            try
            {
                // Only a top-level call resets the 20A tracking; errors itself is left as is.
                if (!inLoopValidation)
                {
                    wasDischargeLast = false;
                    wasChargeLast = false;
                    restBetweenSteps = false;
                    foundTwentyAmpChargeDischargeError = false;
                    TwentyAmpErrors.Clear();
                }
                foreach (ControlList controlList in treeControlList)
                {
                    bool isCurrentInvalid = false;
                    bool isVoltageInvalid = false;
                    // Steps with LineNumber 0 are named in messages by their label instead.
                    string lineNumberOrLabel = controlList.LineNumber == 0 ? controlList.ControlLabel : controlList.LineNumber.ToString();

                    
                    //Check 20 amp charger missing rest between discharge and charge
                    if (MainWindow.ChargerSelected == Charger.TwentyAmp && (SettingsModel.LoadedSettings.ValidatingWarningMissingTwentyAmpOCV == NotificationFeatureState.Yes || SettingsModel.LoadedSettings.ValidatingWarningMissingTwentyAmpOCV == NotificationFeatureState.Prompt))
                    {
                        // Example with steps in the order Constant Current Discharge, Constant
                        // Current Charge: the charge sees wasDischargeLast true and
                        // restBetweenSteps false, so it is reported. With Open Circuit Storage
                        // placed between them, restBetweenSteps is set and nothing is reported.
                        // Two charges in a row report nothing.
                        switch(controlList.ControlLabel)
                        {
                            case ("Open Circuit Storage"):
                            case ("Set Temperature"):
                            case ("EIS"):
                                restBetweenSteps = true;
                                break;
                            case "CC-CV Charge":
                            case "Constant Current Charge":
                            
                                // In Yes mode the message goes straight to errors; in Prompt mode
                                // it is held in TwentyAmpErrors for the dialog at the end.
                                if (wasDischargeLast && !restBetweenSteps)
                                {
                                    foundTwentyAmpChargeDischargeError = true;
                                    if (SettingsModel.LoadedSettings.ValidatingWarningMissingTwentyAmpOCV == NotificationFeatureState.Yes)
                                    {
                                        errors.AppendLine("Step: '" + lineNumberOrLabel + "' requires a 10 second rest after discharge before charging on 20A systems to ensure test accuracy and hardware longevity.");
                                    } else if (SettingsModel.LoadedSettings.ValidatingWarningMissingTwentyAmpOCV == NotificationFeatureState.Prompt)
                                    {
                                        TwentyAmpErrors.AppendLine("Step: '" + lineNumberOrLabel + "' requires a 10 second rest after discharge before charging on 20A systems to ensure test accuracy and hardware longevity.");
                                    }
                                }
                                // Every charge starts a new sequence, so a later discharge needs
                                // its own rest.
                                restBetweenSteps = false;
                                wasDischargeLast = false;
                                wasChargeLast = true;
                                break;
                            case "CC-CV Discharge":
                            case "Constant Current Discharge":
                                // Mirrors the charge case for the opposite direction, with a
                                // shorter required rest in the message.
                                if (wasChargeLast && !restBetweenSteps)
                                {
                                    foundTwentyAmpChargeDischargeError = true;
                                    if (SettingsModel.LoadedSettings.ValidatingWarningMissingTwentyAmpOCV == NotificationFeatureState.Yes)
                                    {
                                        errors.AppendLine("Step: '" + lineNumberOrLabel + "' requires a 2 second rest after charge before discharging on 20A systems to ensure test accuracy and hardware longevity.");
                                    }
                                    else if (SettingsModel.LoadedSettings.ValidatingWarningMissingTwentyAmpOCV == NotificationFeatureState.Prompt)
                                    {
                                        TwentyAmpErrors.AppendLine("Step: '" + lineNumberOrLabel + "' requires a 2 second rest after charge before discharging on 20A systems to ensure test accuracy and hardware longevity.");
                                    }
                                }
                                restBetweenSteps = false;
                                wasDischargeLast = true;
                                wasChargeLast = false;
                                break;

                        }
                    }

                    // Labels not listed here, and the "Repeat steps" step itself, get only the
                    // common checks that follow the switch.
                    switch (controlList.ControlLabel)
                    {
                        
                        case "Open Circuit Storage":
                            {
                                
                                //Rules: Must have End Step Condition
                                validateOpenCircuitStorage(controlList);
                                
                            }
                            break;
                        case "Set Temperature":
                            {
                                //Rules: Must have End Step Condition, Must have variance AND hold
                                validateSetTemperature(controlList);
                            }
                            break;
                        case "CC-CV Charge":
                            {
                                validateCCCV(controlList, true);
                                // Current and voltage must parse as a number or as an expression
                                // over known variables; a null or empty string fails.
                                isCurrentInvalid = !DoubleExpressionStringIsValid(controlList.Current);
                                isVoltageInvalid = !DoubleExpressionStringIsValid(controlList.Voltage);
                            }
                            break;
                        case "CC-CV Discharge":
                            {
                                validateCCCV(controlList, false);
                                isCurrentInvalid = !DoubleExpressionStringIsValid(controlList.Current);
                                isVoltageInvalid = !DoubleExpressionStringIsValid(controlList.Voltage);
                            }
                            break;
                        case "Constant Current Charge":
                            {
                                // Constant current steps have no end-step rule here; only their
                                // current and voltage strings are checked.
                                isCurrentInvalid = !DoubleExpressionStringIsValid(controlList.Current);
                                isVoltageInvalid = !DoubleExpressionStringIsValid(controlList.Voltage);
                            }
                            break;
                        case "Constant Current Discharge":
                            {
                                isCurrentInvalid = !DoubleExpressionStringIsValid(controlList.Current);
                                isVoltageInvalid = !DoubleExpressionStringIsValid(controlList.Voltage);
                            }
                            break;
                        case "Repeat steps":
                            {
                                // The child result is not used here, because any child error is
                                // already appended to errors and makes the final check true.
                                isInvalid(controlList.ChildControlList, true);
                            }
                            break;
                        case "EIS":
                            {
                                ValidateEISModel(controlList);
                            }
                            break;
                    }

                    if (isCurrentInvalid)
                    {
                        errors.AppendLine("Step: '" + lineNumberOrLabel + "' Current string invalid for string: " + controlList.Current);
                    }
                    if (isVoltageInvalid)
                    {
                        errors.AppendLine("Step: '" + lineNumberOrLabel + "' voltage string invalid for string: " + controlList.Voltage);
                    }
                    // These flags are computed on the step elsewhere and only reported here, as
                    // one line per step however many of them are out of range.
                    if (!controlList.IsInVoltageGlobalRange || !controlList.IsInCurrentGlobalRange || controlList.TemperatureValidationState == ValidationState.OutsideGlobalLimits)
                    {
                        errors.AppendLine("Global limits out of range for Step: '" + lineNumberOrLabel + "'");
                    }
                    if (!controlList.IsInVoltageStepRange || !controlList.IsInCurrentStepRange || controlList.TemperatureValidationState == ValidationState.OutsideStepLimits)
                    {
                        errors.AppendLine("Step limits out of range for Step: '" + lineNumberOrLabel + "'");
                    }

                    // Variables are gathered before right sides are checked, so a step's own
                    // "Update Variable" names are usable in its other conditions.
                    foreach (Condition conditionBlock in controlList.Conditions)
                    {
                        foreach (ConditionStatementControl conditionStatementBox in conditionBlock.ConditionStatement)
                        {
                            // For "Update Variable", RightSideCondition holds the variable name
                            // rather than an expression.
                            if (conditionBlock.ConditionLabel == "Update Variable")
                            {
                                // A name equal to a known one, ignoring case, updates that
                                // variable. It raises no error, and the remaining statements of
                                // this block are skipped.
                                if (customVariables.Any(existingVariable => existingVariable.Equals(conditionStatementBox.RightSideCondition, StringComparison.OrdinalIgnoreCase)))
                                {
                                    break;
                                }

                                // Example: with "abc" known, "ab" fails this check and "abcd"
                                // fails the next one.
                                if (customVariables.Any(existingVariable => { return existingVariable.ToLower().Contains(conditionStatementBox.RightSideCondition.ToLower()); }))
                                {
                                    errors.AppendLine("Variable '" + conditionStatementBox.RightSideCondition + "' is a substring of an existing variable for step: " + lineNumberOrLabel);
                                    break;
                                }
                                if (customVariables.Any(existingVariable => { return conditionStatementBox.RightSideCondition.ToLower().Contains(existingVariable.ToLower()); }))
                                {
                                    errors.AppendLine("An existing Variable is a substring of variable  '" + conditionStatementBox.RightSideCondition + "' for step: " + lineNumberOrLabel);
                                    break;
                                }
                                else
                                {
                                    // Only names that pass the substring checks and this character
                                    // check are added.
                                    if (!HelperMethods.CustomVariable_IsValid(conditionStatementBox.rightSideCondition))
                                    {
                                        errors.AppendLine("Variables may only contain numbers, letters and '-_.'. They require at least one letter: '" + conditionStatementBox.rightSideCondition + "' not valid for step: " + lineNumberOrLabel);
                                        break;
                                    }
                                    // Added names become valid in every later
                                    // DoubleExpressionStringIsValid call.
                                    customVariables.Add(conditionStatementBox.RightSideCondition);
                                }



                            }
                        }
                    }
                    foreach (Condition conditionBlock in controlList.Conditions)
                    {
                        foreach (ConditionStatementControl conditionStatementBox in conditionBlock.ConditionStatement)
                        {
                            // Other condition types hold an expression on the right side, checked
                            // like current and voltage, plus range flags set on the statement.
                            if (conditionBlock.ConditionLabel != "Update Variable")
                            {
                                if (!DoubleExpressionStringIsValid(conditionStatementBox.rightSideCondition))
                                {
                                    errors.AppendLine("Step: '" + lineNumberOrLabel + "' Right Side Condition invalid for string: " + conditionStatementBox.RightSideCondition);
                                }
                                if (conditionStatementBox.IsGlobalLimitsOutOfRange)
                                {
                                    errors.AppendLine("Global limits out of range for Step: '" + lineNumberOrLabel + "' Right Side Condition: " + conditionStatementBox.RightSideCondition + "' Right Side units: " + conditionStatementBox.RightSideUnits);
                                }
                                if (conditionStatementBox.IsStepLimitsOutOfRange)
                                {
                                    errors.AppendLine("Step limits out of range for Step: '" + lineNumberOrLabel + "' Right Side Condition: " + conditionStatementBox.RightSideCondition + "' Right Side units: " + conditionStatementBox.RightSideUnits);
                                

                                }
                            }
                        }
                    }
                }

                // The dialog appears only when all of these hold: the call is top-level, the 20A
                // charger is selected, Prompt mode is on, MainWindow.OpenDefaultsWindow is null, a
                // missing rest was found, and no other error exists.
                if (!inLoopValidation && MainWindow.ChargerSelected == Charger.TwentyAmp && MainWindow.OpenDefaultsWindow == null && foundTwentyAmpChargeDischargeError && SettingsModel.LoadedSettings.ValidatingWarningMissingTwentyAmpOCV == NotificationFeatureState.Prompt && string.IsNullOrEmpty(errors.ToString()))
                {
                    DontShowAgainDialog dntShowAgain = new DontShowAgainDialog("A rest step between charge and discharge on the 20A system is recommended for hardware longevity and test accuracy. Recommended durations are: 2 seconds from Charge to Discharge, and 10 seconds from Discharge to Charge.\r\nGALRETIA Control will automatically add delays if a rest step is not included, however, data will not be recorded during these automatic delays.\r\n\r\nWould you like to add a rest step before saving to ensure preferred data collection and test control?\r\n   Clicking 'Yes' will configure Protocol to prevent saving unless rest steps between charge and discharge are included.\r\n   Clicking 'No' will configure GALRETIA Control to automatically add delays, data will not be recorded during these automatic delays.");
                    dntShowAgain.ButtonTypeValue = DontShowAgainDialog.ButtonType.YesOrNo;
                    dntShowAgain.checkBoxContent = "Remember my choice";
                    dntShowAgain.Height = 200;
                    dntShowAgain.Owner = MainWindow.INSTANCE;

                    dntShowAgain.ShowDialog();

                    // isOkay gives the Yes or No answer. Ticking the box stores it as Yes or No,
                    // so later runs either add the 20A errors directly or skip the 20A check.
                    bool selectedYes = dntShowAgain.isOkay();
                    if (dntShowAgain.IsCheckBoxSelected)
                    {
                        SettingsModel.LoadedSettings.setValidatingWarningMissingTwentyAmpOCV(selectedYes ? NotificationFeatureState.Yes : NotificationFeatureState.No);
                    }
                    if (selectedYes)
                    {
                        // errors is empty at this point, so Yes makes the held 20A messages the
                        // result and the call returns true; No leaves errors empty and returns
                        // false.
                        errors = new StringBuilder(TwentyAmpErrors.ToString());
                    }
                }

                // True whenever any line was appended, by this call or by earlier calls not
                // followed by Clear.
                return string.IsNullOrEmpty(errors.ToString()) ? false : true;
            }
            catch (Exception e)
            {
                // Any exception marks the steps invalid and leaves a generic line in errors for
                // the caller to show.
                LogService.WriteToErrorLog(GetType().ToString(), "isInvalid", e.Message, e.StackTrace);
                errors.AppendLine("Exception occured while validating conditions.");
                return true;
            }
        }

        private void ValidateEISModel(ControlList controlList)
        {
            try
            {
                // Only the presence of a model is checked, not its content.
                if (controlList.EISModel == null)
                {
                    errors.AppendLine("Must have valid EIS model selected for EIS step.");
                }
            }
            catch (Exception e)
            {
                LogService.WriteToErrorLog(GetType().ToString(), "ValidateEISModel", e.Message, e.StackTrace);
                errors.AppendLine("Exception occured while validating open circuit conditions.");
            }
        }

        /// <summary>
        /// Requires an "End step" condition with modifier "Any time" or "During CV". At least one
        /// of its statements must test something other than Step Capacity, Cumulative Capacity or
        /// voltage.
        /// </summary>
        private void validateCCCV(ControlList controlList, bool isCCCVCharge)
        {
            try
            {

                // foundEndStep records whether a qualifying "End step" block exists; foundOne
                // records whether one of its statements tests something other than the excluded
                // names.
                bool foundOne = false;
                bool foundEndStep = false;




                foreach (Condition conditionBlock in controlList.Conditions)
                {
                    // Once a qualifying statement is found, scanning stops at the next block whose
                    // modifier is null. Other blocks are still visited but cannot unset either
                    // flag.
                    if (foundOne && conditionBlock.ConditionModifier == null)
                    {
                        break;
                    }
                    // Example: an "End step" block with no modifier, or any other label, is
                    // skipped.
                    if (!(conditionBlock.ConditionLabel.Equals("End step") && ("Any time".Equals(conditionBlock.ConditionModifier) || "During CV".Equals(conditionBlock.ConditionModifier))))
                    {
                        continue;
                    }

                    foundEndStep = true;
                    foreach (ConditionStatementControl conditionStatementBox in conditionBlock.ConditionStatement)
                    {

                        // These names are matched exactly. Such statements alone do not satisfy the
                        // rule.
                        if (conditionStatementBox.LeftSideCondition.Equals("Step Capacity") || conditionStatementBox.LeftSideCondition.Equals("Cumulative Capacity") || conditionStatementBox.LeftSideCondition.Equals("voltage"))
                        {
                            continue;
                        }


                        foundOne = true;
                        break;
                    }


                }


                // Example: an "Any time" end step whose only statements are "Step Capacity" and
                // "voltage" sets foundEndStep but not foundOne, so it gets the second message.
                // Adding a "Step Time" statement clears both messages.
                if (!foundEndStep)
                {
                    errors.AppendLine("'CV end step, or anytime' needs be present in " + (isCCCVCharge ? "CC-CV Charge" : "CC-CV Discharge") + ".");
                }
                else if (!foundOne)
                {
                    errors.AppendLine("'CV end step, or anytime' needs to be either abs(dI / dt), abs(I), step time, hold time in " + (isCCCVCharge ? "CC-CV Charge" : "CC-CV Discharge") + ".");

                }
            }
            catch (Exception e)
            {
                LogService.WriteToErrorLog(GetType().ToString(), "validateCCCV", e.Message, e.StackTrace);
                errors.AppendLine("Exception occured while validating CCCV conditions.");
            }
        }

        private bool DoubleExpressionStringIsValid(string doubleExpressionString)
        {
            if (doubleExpressionString == null || doubleExpressionString.Equals(""))
            {
                return false;
            }
            Double result;
            // Plain numbers pass at once, parsed with the current culture.
            if (double.TryParse(doubleExpressionString, out result))
            {
                return true;
            }

            // Each known variable is bound to a distinct number 1, 2, 3 and so on in list order,
            // only so the expression can be evaluated.
            int customVariableNumber = 1;
            Dictionary<string, FloatingPoint> customVariableDictionary = new Dictionary<string, FloatingPoint>();
            foreach (string customVariable in customVariables)
            {
                customVariableDictionary.Add(customVariable.ToLower(), (FloatingPoint)(customVariableNumber++));
            }
            try
            {

                // Both the dictionary keys and the input are lowercased, so variable matching
                // ignores case.
                Expression f = Infix.ParseOrUndefined(doubleExpressionString.ToLower());
                if (f.IsUndefined)
                {
                    return false;
                }

                // Validity means evaluation completes. Any exception from parsing or evaluation is
                // logged and gives false.
                double eval = Evaluate.Evaluate(customVariableDictionary, f).RealValue;
                return true;
            }
            catch (Exception e)
            {

                LogService.WriteToErrorLog(GetType().ToString(), "DoubleExpressionStringIsValid", "Error occurred while parsing double expression string: " + doubleExpressionString, e.StackTrace);
                return false;
            }

        }

        private void validateSetTemperature(ControlList controlList)
        {

            try
            {
                // invalid is never reset once set, so one bad "End step" block fails the whole
                // step.
                bool invalid = false;
                bool foundOne = false;
                foreach (Condition conditionBlock in controlList.Conditions)
                {
                    // Once an end step exists and a fault is found, further blocks cannot change
                    // the result.
                    if (foundOne && invalid)
                    {
                        break;
                    }
                    if (!conditionBlock.ConditionLabel.Equals("End step"))
                    {
                        continue;
                    }

                    // Per block, Temperature Hold and Temperature Variance must both appear or
                    // both be absent; a block with neither passes.
                    bool foundTH = false;
                    bool foundTV = false;
                    foundOne = true;


                    foreach (ConditionStatementControl conditionStatementBox in conditionBlock.ConditionStatement)
                    {
                        if (conditionStatementBox.LeftSideCondition.Equals("Temperature Hold"))
                        {
                            foundTH = true;
                        }
                        if (conditionStatementBox.LeftSideCondition.Equals("Temperature Variance"))
                        {
                            foundTV = true;
                        }
                    }
                    if (!foundTH && foundTV)
                    {

                        invalid = true;
                    }
                    else if (foundTH && !foundTV)
                    {

                        invalid = true;
                    }
                    else if (foundTV && foundTH && conditionBlock.ConditionAndOr == AndOr.OR)
                    {

                        invalid = true;
                    }
                }
                if (!foundOne)
                {
                    errors.AppendLine("Must have end step condition for Set Temperature.");
                }
                if (invalid)
                {
                    errors.AppendLine("Set Temperature must have Temperature Hold and Temperature Variance conditions with an AND condition.");
                }
            }
            catch (Exception e)
            {
                LogService.WriteToErrorLog(GetType().ToString(), "validateOpenCircuitStorage", e.Message, e.StackTrace);
                errors.AppendLine("Exception occured while validating open circuit conditions.");
            }
        }

        private void validateOpenCircuitStorage(ControlList controlList)
        {
            try
            {
                bool foundOne = false;
                foreach (Condition conditionBlock in controlList.Conditions)
                {
                    // Any "End step" block counts, whatever its modifier or statements.
                    if (conditionBlock.ConditionLabel.Equals("End step"))
                    {
                        foundOne = true;

                        break;
                    }


                }
                if (!foundOne)
                {
                    errors.AppendLine("Must have end step condition for Open circuit storage.");
                }
            }
            catch (Exception e)
            {
                LogService.WriteToErrorLog(GetType().ToString(), "validateOpenCircuitStorage", e.Message, e.StackTrace);
                errors.AppendLine("Exception occured while validating open circuit conditions.");
            }
        }


        public void Clear()
        {
            // Only errors is reset; added variables and the 20A tracking are left as they are.
            errors.Clear();
        }
        /// <summary>
        /// Returns the accumulated lines, one per problem, or an empty string when nothing was
        /// found.
        /// </summary>
        public string getValidationErrors()
        {
            return errors.ToString();
        }

    }

}
