using BrinoRix.Model;
using BrinoRix.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using static BrinoRix.ControlList;

namespace BrinoRix
{
    /// <summary>
    /// Interaction logic for ConditionStatementControl.xaml
    /// This class is a custom UserControl that builds and validates the conditional statement for the Timeline Items
    /// </summary>
    public partial class ConditionStatementControl : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        //strings to hold condition left side and condition operator for binding
        private string leftSideCondition;
        private string conditionOperator;

        //Bool to keep track of whether the right side condition violates the overall range paramters set in the Test Processing Options dialog
        private bool isGlobalLimitsOutOfRange = false;
        /// <summary>
        /// Is there a conflict between the right side of the condition and the overall Test Processing Options operation limits?
        /// </summary>
        public bool IsGlobalLimitsOutOfRange
        {
            get { return isGlobalLimitsOutOfRange; }
            set
            {
                // The equality guard avoids duplicate notifications, since CheckRanges writes both
                // flags on every numeric check.
                if (isGlobalLimitsOutOfRange == value) return;
                isGlobalLimitsOutOfRange = value;
                NotifyPropertyChanged();
            }
        }

        //bool to keep track of whether the right side condition violates the limit ranges set in the local step limits
        private bool isStepLimitsOutOfRange = false;
        /// <summary>
        /// Is there a conflict between the right side of the condition and the local step limits
        /// </summary>
        public bool IsStepLimitsOutOfRange
        {
            get { return isStepLimitsOutOfRange; }
            set
            {
                if (isStepLimitsOutOfRange == value) return;
                isStepLimitsOutOfRange = value;
                NotifyPropertyChanged();
            }
        }

        private ObservableCollection<String> leftSideComboBoxValues = new ObservableCollection<String>();
        public ObservableCollection<String>LeftSideComboBoxValues
        {
            get { return leftSideComboBoxValues; }
            set
            {
                if (value == leftSideComboBoxValues) return;
                leftSideComboBoxValues = value;
                NotifyPropertyChanged();
            }
        }

        private ObservableCollection<String> operationComboBoxValues = new ObservableCollection<String>();
        public ObservableCollection<String> OperationComboBoxValues
        {
            get { return operationComboBoxValues; }
            set
            {
                if (value == operationComboBoxValues) return;
                operationComboBoxValues = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Writing this field directly skips CheckRanges and every change notification; only the
        /// RightSideCondition setter runs them.
        /// </summary>
        public string rightSideCondition = "";



        public string rightSideUnits = "";

        /// <summary>
        /// These strings must match the case labels in the Show* properties, the default helpers
        /// and CheckRanges exactly. A name with no match is logged and gets no defaults and no
        /// range check.
        /// </summary>
        public List<String> endStepOCVLeftSideValues = new List<String>() { "abs(dV/dt)", "step time", "temperature", "voltage", "ref voltage", "Zero (0)", "Last Charge Step Cap.", "Last Discharge Step Cap.", "Last Cycle Charge Cap.", "Last Cycle Discharge Cap." };
        public List<String> endStepCCLeftSideValues = new List<String>() { "abs(dV/dt)", "step time", "temperature", "Step Capacity", "Cumulative Capacity", "(%) Step Capacity", "(%) Cumulative Capacity", "voltage", "ref voltage", "Zero (0)", "Last Charge Step Cap.", "Last Discharge Step Cap.", "Last Cycle Charge Cap.", "Last Cycle Discharge Cap." };
        public List<String> endStepCVLeftSideValues = new List<String>() { "abs(dI/dt)", "step time", "temperature", "abs(I)", "Step Capacity", "Cumulative Capacity", "(%) Step Capacity", "(%) Cumulative Capacity", "hold time", "voltage", "ref voltage", "Zero (0)", "Last Charge Step Cap.", "Last Discharge Step Cap.", "Last Cycle Charge Cap.", "Last Cycle Discharge Cap." };
        public List<String> endStepCCCVLeftSideValues = new List<String>() { "abs(dV/dt)", "abs(dI/dt)", "step time", "temperature", "abs(I)", "Step Capacity", "Cumulative Capacity", "(%) Step Capacity", "(%) Cumulative Capacity", "hold time", "voltage", "ref voltage", "Zero (0)", "Last Charge Step Cap.", "Last Discharge Step Cap.", "Last Cycle Charge Cap.", "Last Cycle Discharge Cap." };
        public List<String> endStepSetTemperatureLeftSideValues = new List<String>() {"Temperature Variance", "Temperature Hold", "abs(dV/dt)", "step time", "temperature", "voltage", "ref voltage", "Zero (0)", "Last Charge Step Cap.", "Last Discharge Step Cap.", "Last Cycle Charge Cap.", "Last Cycle Discharge Cap." };
        public List<String> saveDataOCVLeftSideValues = new List<String>() { "Δt", "ΔV" };
        public List<String> saveDataCCLeftSideValues = new List<String>() { "Δt", "ΔQ", "ΔV" };
        public List<String> saveDataCVLeftSideValues = new List<String>() { "Δt","ΔQ", "ΔI" };
        public List<String> saveDataCCCVLeftSideValues = new List<String>() { "Δt", "ΔQ", "ΔV", "ΔI" };
        public List<String> updateVariableTypeLeftSideValues = new List<String>() { "Step Capacity", "Cumulative Capacity", "voltage", "step time", "Cell Temperature" };

        //having the parent condition of this condition control is important for getting the length of the control, and specifically the len of the conditional statement
        //as well as knowing the index position of this control within the conditional statement list
        private Condition parentCondition = null;

        #region PropertyChangedNotifications
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Overrides
        //use the rendered string to print the report of the file path in the tests folder that contains the error
        public override string ToString()
        {
            //create a string to hold the value
            string rightSideConditionString = "";
            //check to see if the rightside condition was a number
            if (double.TryParse(RightSideCondition, out _))
            {
                //use double formatting to simplify the number if possible
                rightSideConditionString = double.Parse(RightSideCondition).ToString();
            }
            else
            {
                //else it's a string, use it "as is"
                rightSideConditionString = RightSideCondition;
            }
            //assemble the whole string
            string condition = "when " + LeftSideCondition + " " + ConditionOperator + " " + rightSideConditionString + " " + RightSideUnits;
            //remove/replace the various math variables that the end user wouldn't understand
            condition = condition.Replace("Δ", "Delta ");
            // Numbers are printed again through double, so "4.20" shows as "4.2" and "050" as
            // "50". Δ becomes "Delta ", so "when Δt > 300 seconds" reads "when Delta t > 300
            // seconds".
            return condition;
        }
        #endregion

        public bool IsEqualTo(ConditionStatementControl c)
        {
            //if the two condition statements are equal, create and return the equal string
            if (c != null)
            {
                if (LeftSideCondition != c.LeftSideCondition)
                    return false;
                if (RightSideCondition != c.RightSideCondition)
                    return false;
                if (ConditionOperator != c.ConditionOperator)
                    return false;
                if (RightSideUnits != c.RightSideUnits)
                    return false;
            }
            //if all comparisons are true, the conditions are equal
            return true;

        }

        #region Property Bindings and Notify Property Changed
        /// <summary>
        /// A missing parent or statement list makes the comparison false, so the control is then
        /// not treated as first. This property raises no change notification of its own.
        /// </summary>
        public bool IsFirstItem
        {
            get
            {
                //return true if this control is the first condition control, returns false otherwise
                //this is used to show or collapse the 'or' and 'and' buttons in the condition statement builder
                if (parentCondition?.ConditionStatement?.IndexOf(this) == 0)
                    return true;
                else
                    return false;
            }
        }

        public bool ShowCurrentUnits
        {
            get
            {
                switch (LeftSideCondition)
                {
                    case "ΔI":
                    case "abs(I)":
                        return true;
                    default:
                        return false;
                }
            }
        }

        public bool ShowTextUnits
        {
            get
            {
                switch (LeftSideCondition)
                {
                    case "abs(dV/dt)":
                    case "abs(dI/dt)":
                    case "Cell Temperature":
                    case "temperature":
                    case "Temperature Variance":
                    case "(%) Step Capacity":
                    case "(%) Cumulative Capacity":
                    case "voltage":
                    case "ref voltage":
                    case "ΔV":
                    case "ΔQ":
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// These are the same left sides that SetOperationComboBoxDefaults limits to "&lt;".
        /// FetchOperationComboBoxValues uses this property to offer only that operator.
        /// </summary>
        public bool ShowOnlyLessThan
        {
            get
            {
                switch (LeftSideCondition)
                {
                    case "abs(dV/dt)":
                    case "abs(dI/dt)":
                        return true;
                    default:
                        return false;
                }
            }
        }

        public bool ShowOnlyGreaterThan
        {
            get
            {

                switch (LeftSideCondition)
                {
                    case "Δt":
                    case "ΔV":
                    case "hold time":
                    case "step time":

                        return true;
                    default:
                        return false;
                }
            }
        }

        public bool ShowTimeUnits
        {
            get
            {
                
                switch (LeftSideCondition)
                {
                    case "Temperature Hold":
                    case "Δt":
                    case "hold time":
                    case "step time":
                        return true;
                    default:
                        return false;
                }
            }
        }

        public bool ShowCapacityUnits
        {
            get
            {
                switch (LeftSideCondition)
                {
                    case "Step Capacity":
                    case "Last Charge Step Cap.":
                    case "Last Discharge Step Cap.":
                    case "Last Cycle Charge Cap.":
                    case "Last Cycle Discharge Cap.":
                    case "Cumulative Capacity":
                        return true;
                    default:
                        return false;
                }

            }
        }

        /// <summary>
        /// This needs a non-null ParentCondition. Any value other than OR shows "AND".
        /// </summary>
        public string ConditionAndOrDisplayValue
        {
            get
            {
                //for the and or button combobox selection, return a string representation based on the and/or state of the parentCondition
                if (ParentCondition.ConditionAndOr == AndOr.OR)
                    return "OR";
                else
                    return "AND";
            }
        }

        public string LeftSideCondition
        {
            get { return leftSideCondition; }
            set
            {
                //we need to check to see if the datacontext has updated on the combobox selection
                if (value != leftSideCondition && !String.IsNullOrEmpty(value))
                {
                    // The field is stored before SetDefaults runs because every default helper
                    // switches on LeftSideCondition. The notification comes after the defaults, so
                    // the Show* bindings read the new left side together with its new operator,
                    // value and units.
                    leftSideCondition = value;
                    //set the defaults to allowable values based on the parent condition
                    SetDefaults();
                    //update features based on the value of left side condition (show/hide elements)
                    NotifyPropertyChanged();

                }
            }
        }

        public string ConditionOperator
        {
            get { return conditionOperator; }
            set
            {
                //we need to check for setters based on changes that might not represent a data context change
                if (value != conditionOperator && !String.IsNullOrEmpty(value))
                {
                    //if we didn't set the value in the setter, then this function was called from the combobox change event
                    //in this case, we need to not only set the property, but also trigger any data bindings or checks for the control
                    conditionOperator = value;
                    //update feautures based on changes to value (could be show / hide elements)
                    NotifyPropertyChanged();
                }
            }
        }

        public String RightSideConditionComboBoxValue
        {
            get
            {
                //return the right side conidition the same way the property textbox would typically return it
                return RightSideCondition;
            }
            set
            {
                //if we're setting the same values, do nothing
                if (value == RightSideCondition)
                    return;
                //if this is a combobox property command, it'll always be "=", if it's not, just set it
                if(ConditionOperator != "=")
                    return;
                //in the case of the combobox, we want to set the value if the value is different than the existing value
                RightSideCondition = value;                
                //notify there was a change to this property
                NotifyPropertyChanged();
            }
        }
        public string RightSideCondition
        {
            get { return rightSideCondition; }
            set
            {
                // A same-value write still raises PropertyChanged so the text box binding
                // refreshes. It skips CheckRanges, so the range flags keep whatever the last
                // differing write produced.
                if (value == rightSideCondition) //if this is property was triggered by the text box in the data template, just notify property changed
                    NotifyPropertyChanged();
                else //if the trigger came from anywhere else, set the value appropriately
                {
                    rightSideCondition = value;
                    //check to see if the value set would make the protocol fail limitations
                    CheckRanges(value, this);
                    //notify property changed
                    NotifyPropertyChanged();
                    // RightSideConditionComboBoxValue returns this same string, so its binding
                    // must be told as well.
                    NotifyPropertyChanged("RightSideConditionComboBoxValue");

                }
            }
        }

        public string RightSideUnits
        {
            get { return rightSideUnits; }
            set
            {
                //no work to do if the value is the same as before, but if there's a change
                if (value == rightSideUnits)
                    return;
                rightSideUnits = value;
                //check to see if the value set would make the protocol fail limitations based on the units set
                CheckRanges(RightSideCondition, this);
                //notify there was a change to this property
                NotifyPropertyChanged();
            }
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// All logic to set defaults here. This method is called whenever a value changed event fires on the condition statement.
        /// </summary>
        private void SetDefaults()
        {
            // Without a parent condition nothing is defaulted, since the helpers read its label
            // and parent step.
            if (parentCondition == null)
                return;
            // The order matters. The operator is reset first so that SetRightSideConditionDefaults
            // can override it (Cumulative Capacity picks ">" or "<" by step type). The units come
            // last, so the final CheckRanges call, made by the RightSideUnits setter, sees both
            // the new value and its new units.
            SetOperationComboBoxDefaults();
            SetRightSideConditionDefaults();
            SetRightSideUnitDefaults();
            SetRightSideUnitDefaults();

        }
            
        /// <summary>
        /// Method to set default for comparison operation combo box based on parent condition and left side condition value
        /// </summary>
        public void SetOperationComboBoxDefaults()
        {
            
            //if the parent protocol is an Update Variable Protocol, Only '=' should be allowed
            if (ParentCondition.ConditionLabel == "Update Variable")
            {
                // The list is cleared to a single entry, so the combo box offers one choice. The
                // operator is then set explicitly, because clearing the list leaves no valid
                // selection.
                OperationComboBoxValues.Clear();
                OperationComboBoxValues.Add("=");
                ConditionOperator = "=";
                return;
            }
            //Temperature variance is a special condition in which we will check the range of the test temperature up to the the setpoint temperature + our defined variance
            if (LeftSideCondition == "Temperature Variance")
            {
                OperationComboBoxValues.Clear();
                OperationComboBoxValues.Add("+/-");
                ConditionOperator = "+/-";
                return;
            }
            //abs(dV/dt) and abs(dI/dt) is a special case because it should only ever be "less than"
            if (LeftSideCondition == "abs(dV/dt)" || LeftSideCondition == "abs(dI/dt)")
            {
                OperationComboBoxValues.Clear();
                OperationComboBoxValues.Add("<");
                ConditionOperator = "<";
                return;
            }
            //step hold times should only ever be "greater than" otherwise you would end the protocol before it took effect
            if (LeftSideCondition == "step time" || LeftSideCondition == "Δt" || LeftSideCondition == "hold time" || LeftSideCondition == "ΔV" || LeftSideCondition == "Temperature Hold")
            {
                OperationComboBoxValues.Clear();
                OperationComboBoxValues.Add(">");
                ConditionOperator = ">";
                return;
            }

            //for end protocols, Any End Protocol control should not have the option to put in an equal sign
            if (!OperationComboBoxValues.Contains(">"))
                OperationComboBoxValues.Add(">");
            // For every other left side the existing items are kept, ">" and "<" are ensured and
            // "=" is dropped.
            if (!OperationComboBoxValues.Contains("<"))
                OperationComboBoxValues.Add("<");
            if (OperationComboBoxValues.Contains("="))
                OperationComboBoxValues.Remove("=");
            // Every left side change resets the operator to ">" here, even if "<" was chosen
            // before.
            ConditionOperator = ">";


        }

        /// <summary>
        /// set default units for the right side condition comboboxes
        /// </summary>
        public void SetRightSideUnitDefaults()
        {
            switch (LeftSideCondition)
            {
                case "Δt":
                    RightSideUnits = "seconds";
                    break;
                case "ΔV":
                    RightSideUnits = "V";
                    break;
                case "ΔI":
                    RightSideUnits = "mA";
                    break;
                case "abs(I)":
                    // "C/xx" is not one of A, mA or uA, so abs(I) skips the current range check
                    // until an amp unit is picked.
                    RightSideUnits = "C/xx";
                    break;
                case "hold time":
                case "Temperature Hold":
                    RightSideUnits = "minutes";
                    break;
                case "step time":
                    RightSideUnits = "hours";
                    break;
                case "temperature":
                case "Cell Temperature":
                case "Temperature Variance":
                    RightSideUnits = "°C";
                    break;
                case "voltage":
                case "ref voltage":
                    RightSideUnits = "V";
                    break;
                case "Step Capacity":
                case "Cumulative Capacity":
                case "Last Charge Step Cap.":
                case "Last Discharge Step Cap.":
                case "Last Cycle Charge Cap.":
                case "Last Cycle Discharge Cap.":
                    RightSideUnits = "Ah";
                    break;
                case "(%) Step Capacity":
                case "(%) Cumulative Capacity":
                    RightSideUnits = "%";
                    break;
                case "ΔQ":
                    RightSideUnits = "Ah/h";
                    break;
                case "abs(dI/dt)":
                    RightSideUnits = "A/h";
                    break;
                case "abs(dV/dt)":
                    RightSideUnits = "V/h";
                    break;
                case "Zero (0)":
                    RightSideUnits = String.Empty;
                    break;

                // An unknown left side is logged, and the previous units stay.
                default:
                    LogService.WriteToErrorLog(this.GetType().ToString(), "SetRightSideUnitDefaults", "Unhandled LeftSideCondition detected ", "'" + LeftSideCondition + "' Not handled by switch statement");
                    break;

            }

            //for certain left sides, we need to show the units visibly
            NotifyPropertyChanged("ShowTimeUnits");
            // The Show* properties have no setters, so they are raised here after each unit change
            // to refresh which unit selector is visible.
            NotifyPropertyChanged("ShowCurrentUnits");
            NotifyPropertyChanged("ShowCapacityUnits");
            NotifyPropertyChanged("ShowTextUnits");


        }


        /// <summary>
        /// Set the default right side condition based on the left side condition and the conditoin that initiated the set defaults call
        /// </summary>
        public void SetRightSideConditionDefaults()
        {
            //if the parent protocol is an Update Variable Protocol, the right side will be a list of existing custom variables
            if (ParentCondition.ConditionLabel == "Update Variable")
            {
                // Update Variable takes the first custom variable as its right side. An empty
                // CustomVariablesDisplay makes the [0] index throw ArgumentOutOfRangeException.
                ConditionOperator = "=";
                RightSideCondition = CustomVariablesDisplay[0];
                return;
            }

            //for each left side condition, set a preinitialized value for the right side condition to help the enduser define new tests
            switch (LeftSideCondition)
            {
                case "Δt":
                    RightSideCondition = GlobalData.DeltaTDefaultValue;
                    break;
                case "ΔV":
                    RightSideCondition = GlobalData.DeltaVDefaultValue;
                    break;
                case "ΔI":
                    RightSideCondition = GlobalData.DeltaIDefaultValue;
                    break;
                case "abs(I)":
                    RightSideCondition = GlobalData.AbsIDefaultValue;
                    break;
                case "hold time":
                    RightSideCondition = GlobalData.HoldTimeDefaultValue;
                    break;
                case "step time":
                    RightSideCondition = GlobalData.StepTimeDefaultValue;
                    break;
                case "Cell Temperature":
                // The default of 50 is used only when it lies strictly inside the global
                // temperature limits; otherwise the lower limit is used. For example, limits of
                // -20 to 45 give "-20".
                case "temperature":
                    //use the default only if it lies within the global limits
                    if (MainWindow.GLimits != null && 50 < MainWindow.GLimits.TempOperationUpperValue && 50 > MainWindow.GLimits.TempOperationLowerValue)
                        RightSideCondition = GlobalData.TemperatureDefaultValue;
                    else
                        RightSideCondition = MainWindow.GLimits.TempOperationLowerValue.ToString();
                    break;
                case "Temperature Variance":
                    RightSideCondition = GlobalData.TemperatureVarianceDefaultValue;
                    break;
                case "Temperature Hold":
                    RightSideCondition = GlobalData.TemperatureHoldDefaultValue;
                    break;
                case "voltage":
                case "ref voltage":
                    // The same rule applies for voltage with 4.2. Limits of 2.5 to 4.3 give "4.2",
                    // while limits of 2.0 to 4.0 give "2".
                    if (MainWindow.GLimits != null && GlobalData.VDefaultValue < MainWindow.GLimits.VoltageOperationUpperValue && GlobalData.VDefaultValue > MainWindow.GLimits.VoltageOperationLowerValue)
                        RightSideCondition = GlobalData.VDefaultValue.ToString();
                    else
                        RightSideCondition = MainWindow.GLimits.VoltageOperationLowerValue.ToString();
                    break;
                case "Last Charge Step Cap.":
                case "Last Discharge Step Cap.":
                case "Last Cycle Charge Cap.":
                case "Last Cycle Discharge Cap.":
                case "Step Capacity":
                    RightSideCondition = GlobalData.CapacityDefaultValue;
                    break;
                case "Cumulative Capacity":
                    // When the condition is not yet attached to a step, the selected step of the
                    // selected protocol decides which default applies.
                    ControlList parentControl = parentCondition.Parent ?? MainWindow.selectedProtocol?.Selected;
                    switch (parentControl?.ControlLabel)
                    {
                        case "Constant Current Charge":
                        case "CC-CV Charge":
                            RightSideCondition = GlobalData.CumulativeCapacityDefaultValue.ToString();
                            ConditionOperator = ">";
                            break;
                        // Discharge steps get a negative default, -40 with "<". The operator set
                        // here overrides the ">" chosen earlier by SetOperationComboBoxDefaults;
                        // "<" is in that list for end steps.
                        case "Constant Current Discharge":
                        case "CC-CV Discharge":
                            RightSideCondition = (-GlobalData.CumulativeCapacityDefaultValue).ToString();
                            ConditionOperator = "<";
                            break;
                        default:
                            RightSideCondition = GlobalData.CumulativeCapacityDefaultValue.ToString();
                            ConditionOperator = ">";
                            break;
                    }
                    break;
                case "(%) Step Capacity":
                case "(%) Cumulative Capacity":
                    RightSideCondition = GlobalData.PercentCapacityDefaultValue;
                    break;
                case "ΔQ":
                    RightSideCondition = GlobalData.DeltaCapacityDefaultValue;
                    break;
                case "abs(dI/dt)":
                    RightSideCondition = GlobalData.dIdtDefaultValue;
                    break;
                case "abs(dV/dt)":
                    RightSideCondition = GlobalData.dvdtDefaultValue;
                    break;
                case "Zero (0)":
                    // Zero (0) gets placeholder text rather than a number. Because the text is not
                    // numeric and the units are empty, CheckRanges clears both warnings for it.
                    RightSideCondition = "Insert custom equation";
                    break;
                default:
                    LogService.WriteToErrorLog(this.GetType().ToString(), "SetRightSideConditionDefaults", "Unhandled LeftSideCondition detected ", "'" + LeftSideCondition + "' Not handled by switch statement");
                    break;
            }
        }

        /// <summary>
        /// Copy the condition statement control
        /// </summary>
        /// <returns></returns>
        public ConditionStatementControl copy(Condition parentCondition)
        {
            //create a copy the condition statement control
            ConditionStatementControl c = new ConditionStatementControl(parentCondition)
            {
                //copy every property from one control to another
                LeftSideCondition = this.LeftSideCondition,
                ConditionOperator = this.ConditionOperator,
                RightSideCondition = this.RightSideCondition,
                RightSideUnits = this.RightSideUnits
            };
            // The initializer runs after the constructor has set the parent. Assigning
            // LeftSideCondition first therefore applies its defaults, and the three later
            // assignments overwrite those defaults with this control's values. A copied right side
            // equal to the default only notifies and keeps the range flags the default produced.
            return c;
        }

        /// <summary>
        /// Determine if cell limit testing should allow negative numbers or not
        /// </summary>
        /// <returns></returns>
        public bool FilterNegativeValues()
        {
            // A true result means the listed left sides are limited to non-negative values.
            if (this.LeftSideCondition == "Step Capacity" || this.LeftSideCondition == "(%) Step Capacity" || this.LeftSideCondition == "time" || this.LeftSideCondition == "hold time" || this.LeftSideCondition == "voltage" || this.LeftSideCondition == "ref voltage" || this.LeftSideCondition == "abs(I)" || this.LeftSideCondition == "step time" || this.LeftSideCondition == "abs(dI/dt)" || this.LeftSideCondition == "Δt")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The parent condition is the overall condition this control belongs to. It is used for the "and /or" buttons and for copying and re-ordering conditions
        /// When the parent condition is set, it check the type of the parent condition and adds or removes conditions from the left side combo box values
        /// based on those conditions
        /// </summary>
        public Condition ParentCondition
        {
            get { return parentCondition; }
            set
            {

                if (value == parentCondition) return;
                // Setting the parent rebuilds the left side and operator lists. Items still valid
                // for the new step type remain, so only choices it does not offer are dropped.
                parentCondition = value;
                NotifyPropertyChanged();
                //when the condition setter is called, we need to update the conditon types based on the condition paraemeter
                ChangeConditionDropDownValues(value);
            }
        }

        public List<string> CurrentUnitsDisplay { get { return GlobalData.CurrentUnitsList; } }
        public List<string> CapacityUnitsDisplay { get { return GlobalData.CapacityUnitsList; } }
        public List<string> TimeUnitsDisplay { get { return GlobalData.TimeUnitsList; } }
        public ObservableCollection<string> CustomVariablesDisplay { get { return MainWindow.INSTANCE.CustomVariables; } }


        /// <summary>
        /// This method allows us to remove obsolete values and add new values from a source List to a target ObservableCollection 
        /// in the combo boxes
        /// </summary>
        /// <param name="target"></param>
        /// <param name="source"></param>
        public void UpdateObservableCollection(ObservableCollection<string> target, List<string> source)
        {
            //remove any items from the target that aren't in the source list
            for (int i = target.Count - 1; i >= 0; --i)
            {
                // Walking backwards keeps the indices of items not yet visited valid while
                // removing.
                if (!source.Contains(target[i]))
                {
                    target.RemoveAt(i);
                }
            }

            //add an items in the source list that aren't in the target
            foreach (var item in source)
            {
                // The collection is edited in place, so the bound combo box keeps the same
                // instance and keeps its selection when that item survives. Kept items hold their
                // place and new ones are appended. Example: target [a, b, c] with source [c, d]
                // becomes [c, d]. A duplicate in the source is added once.
                if (!target.Contains(item))
                {
                    target.Add(item);
                }
            }
        }

        /// <summary>
        /// Change the combobox containing the left hand side of the condition depending on the type of the condition supplied
        /// </summary>
        /// <param name="condition"></param>
        public void ChangeConditionDropDownValues(Condition condition)
        {
            // This falls back to the selected step when the condition has no parent step yet.
            // Without either, the method returns and both lists keep their contents.
            ControlList parentControl = parentCondition.Parent ?? MainWindow.selectedProtocol?.Selected;
            String controlLabel = parentControl?.ControlLabel;
            String conditionModifier = condition.ConditionModifier;

            //if we can't get the data we need, just exit
            if (parentControl == null || controlLabel == null) return;

            List<string> leftSideConditionSource = null;
            //fetch the operation values for this condition
            List<string> operationComboBoxSource = FetchOperationComboBoxValues(parentCondition.ConditionLabel);

            //based on the parent condition, update the left side sources and the operation source

            switch (parentCondition.ConditionLabel)
            {
                case "End step":
                case "End loop":
                case "End protocol":
                case "Pause protocol":
                    leftSideConditionSource = PrepareEndStepTypeSources(controlLabel, conditionModifier); ;
                    break;
                case "Save data":
                    leftSideConditionSource = PrepareSaveDataSources(controlLabel, conditionModifier);
                    break;
                case "Update Variable":
                    leftSideConditionSource = updateVariableTypeLeftSideValues;
                    break;
                default:
                    // An unknown label is logged and the left side list stays as it is, while the
                    // operation list is still refreshed.
                    LogService.WriteToErrorLog(this.GetType().ToString(), "ChangeConditionDropDownValues", "Unknown condition label detected, cannot update drop down values", "Condition Label: " + condition.ConditionLabel);
                    break;
            }

            //once all the combobox sources are determined, update the source lists if they aren't null
            if (leftSideConditionSource != null)
            {
                UpdateObservableCollection(LeftSideComboBoxValues, leftSideConditionSource);
            }
            if (operationComboBoxSource != null)
            {
                UpdateObservableCollection(OperationComboBoxValues, operationComboBoxSource);
            }
        }

        /// <summary>
        /// Determine the operation combobox values based on the condition label and the left side condition
        /// </summary>
        /// <param name="conditionLabel">label of the parent condition</param>
        /// <returns></returns>
        public List<string> FetchOperationComboBoxValues(string conditionLabel)
        {
            // Update Variable is checked first so it always gets "=", whatever the left side.
            // Before any left side is chosen, leftSideCondition is null and the result is "<" and
            // ">".
            if (conditionLabel == "Update Variable")
                return new List<string> { "=" };
            if (this.leftSideCondition == "Temperature Variance")
                return new List<string> { "+/-" };
            if (this.ShowOnlyLessThan)
                return new List<string> { "<" };
            if (this.ShowOnlyGreaterThan)
                return new List<string> { ">" };
            return new List<string> { "<", ">" };

        }

        /// <summary>
        /// Determine the left side combobox values based on the type of control and condition modifier
        /// </summary>
        /// <param name="controlLabel"there's a label attached to the parent step for what type the step is. This is supplied to switch statement to quickly choose sources"></param>
        /// <param name="conditionModifier"condition modifier is defined on all end conditions to allow the user to selectively choose what type of limit values to use"></param>
        /// <returns></returns>
        public List<string> PrepareEndStepTypeSources(string controlLabel, string conditionModifier)
        {
            // The returned lists are the shared field instances. UpdateObservableCollection only
            // reads them.
            switch (controlLabel)
            {
                case "Open Circuit Storage":
                case "EIS":
                    return endStepOCVLeftSideValues;
                case "Constant Current Charge":
                case "Constant Current Discharge":
                    return endStepCCLeftSideValues;
                case "CC-CV Charge":
                case "CC-CV Discharge":
                    switch (conditionModifier)
                    {
                        case "Any time":
                            return endStepCCCVLeftSideValues;
                        case "During CC":
                            return endStepCCLeftSideValues;
                        case "During CV":
                            return endStepCVLeftSideValues;
                    }
                    // A CC-CV step with any other modifier, or an unlisted step type, gets an
                    // empty list. That empties the left side combo box.
                    break;
                case "Set Temperature":
                    return endStepSetTemperatureLeftSideValues;


            }
            return new List<string>();

        }

        /// <summary>
        /// determine the left side combobox valeus based on the type of control and the condition modifier
        /// </summary>
        /// <param name="controlLabel"></param>
        /// <param name="conditionModifier"></param>
        /// <returns></returns>
        public List<string> PrepareSaveDataSources(string controlLabel, string conditionModifier)
        {
            switch (controlLabel)
            {
                case "Open Circuit Storage":
                // Set Temperature saves data with the open-circuit list, while its end conditions
                // use a list of their own.
                case "Set Temperature":
                case "EIS":
                    return saveDataOCVLeftSideValues;
                case "Constant Current Charge":
                case "Constant Current Discharge":
                    return saveDataCCLeftSideValues;
                case "CC-CV Charge":
                case "CC-CV Discharge":
                    switch (conditionModifier)
                    {
                        case "Any time":
                            return saveDataCCCVLeftSideValues;
                        case "During CC":
                            return saveDataCCLeftSideValues;
                        case "During CV":
                            return saveDataCVLeftSideValues;
                    }
                    break;

            }
            return new List<string>();

        }


        #endregion



        /// <summary>
        /// DataContext is the control itself, so the XAML binds straight to these properties.
        /// ParentCondition is assigned last, which fills the left side list. No defaults run until
        /// a left side is chosen, because leftSideCondition is still null.
        /// </summary>
        public ConditionStatementControl(Condition parentCondition)
        {
            InitializeComponent();
            //set the dataContext to the control itself so we can bind to properties
            this.DataContext = this;
            //Sets the variable containing the parent condition object and WPF property
            ParentCondition = parentCondition;
        }

        /// <summary>
        /// Static method to check the state of various input fields in the Protocol control and return an error out of range if they are. This is called when key properties are changed to illustrate invalid settings. There are two tiers of protocol checking
        /// 1)the Global limits are set in the Test Processing Options dialog. This is to ensure the user can never set a value that excceds the users test limits
        /// 2)Step Limits are local to this step only and allow users to track parasitic reactions without effecting the global settings
        /// </summary>
        /// <param name="newValue"></param>
        /// <param name="conditionStatementControl"></param>
        public static void CheckRanges(object newValue, ConditionStatementControl conditionStatementControl)
        {
            //if we somehow nullified the conditoinStatementControl, just return
            if (conditionStatementControl == null) return;
            //if the newValue isn't a double, leave it alone. This means it's a string definition only (ex, equal to step time or hold time)
            if (!double.TryParse((string)newValue, out double doubleValue) || String.IsNullOrEmpty(conditionStatementControl.RightSideUnits))
            {
                // Null or non-numeric text (for example "Insert custom equation"), or an empty
                // unit as used by Zero (0), clears both warnings. newValue is cast with (string),
                // so callers must pass a string or null.
                conditionStatementControl.IsGlobalLimitsOutOfRange = false;
                conditionStatementControl.IsStepLimitsOutOfRange = false;
                return;
            }
            //define some helper variables to hold the upper and lower values for each left hand side case
            double operationGlobalUpperLimit = 0;
            double operationGlobalLowerLimit = 0;
            double operationStepUpperLimit = 0;
            double operationStepLowerLimit = 0;

            // Step limits come from the step that owns the parent condition. When there is no such
            // step this is null and only the global limits are checked.
            BrinoRix.Model.LimitData lastControlLimitData = conditionStatementControl.ParentCondition?.Parent?.SLimitData;
            switch (conditionStatementControl.leftSideCondition)
            {
                //supported left side conditions are highlighted below
                //------------------------------------------------------
                case "Cell Temperature":
                case "temperature":
                    //a single check for temperature is all we need
                    operationGlobalUpperLimit = MainWindow.GLimits.TempOperationUpperValue;
                    operationGlobalLowerLimit = MainWindow.GLimits.TempOperationLowerValue;
                    if (lastControlLimitData != null)
                    {
                        operationStepUpperLimit = lastControlLimitData.TempOperationUpperValue;
                        operationStepLowerLimit = lastControlLimitData.TempOperationLowerValue;
                    }
                    break;
                case "ΔV":
                    // The value is converted by its unit with HelperMethods.ActualVoltage before
                    // comparison, so the limits are compared with the converted number, not the
                    // typed one.
                    doubleValue = HelperMethods.ActualVoltage(doubleValue, conditionStatementControl.RightSideUnits);
                    operationGlobalUpperLimit = MainWindow.GLimits.VoltageOperationUpperValue;
                    // A ΔV has no lower operating bound of its own, so it is checked from 0 up to
                    // the upper voltage limit.
                    operationGlobalLowerLimit = 0;
                    if (lastControlLimitData != null)
                    {
                        operationStepUpperLimit = lastControlLimitData.VoltageOperationUpperValue;
                        operationStepLowerLimit = 0;
                    }
                    break;
                case "voltage":
                case "ref voltage":
                    doubleValue = HelperMethods.ActualVoltage(doubleValue, conditionStatementControl.RightSideUnits);
                    operationGlobalUpperLimit = MainWindow.GLimits.VoltageOperationUpperValue;
                    operationGlobalLowerLimit = MainWindow.GLimits.VoltageOperationLowerValue;
                    if (lastControlLimitData != null)
                    {
                        operationStepUpperLimit = lastControlLimitData.VoltageOperationUpperValue;
                        operationStepLowerLimit = lastControlLimitData.VoltageOperationLowerValue;
                    }
                    break;
                case "ΔI":
                    //thise we only check the current unit setting to determine if it's Amps
                    if (conditionStatementControl.RightSideUnits != "A" && conditionStatementControl.RightSideUnits != "mA" && conditionStatementControl.RightSideUnits != "uA")
                    {
                        //not an amp, return
                        conditionStatementControl.IsGlobalLimitsOutOfRange = false;
                        conditionStatementControl.IsStepLimitsOutOfRange = false;
                        return;
                    }
                    // This is reached only for A, mA or uA. The converted current is checked from
                    // 0 up to the upper current limit.
                    doubleValue = HelperMethods.ActualCurrent(doubleValue, HelperMethods.ConvertStringToIUnits(conditionStatementControl.RightSideUnits));
                    operationGlobalUpperLimit = MainWindow.GLimits.CurrentOperationUpperValue;
                    operationGlobalLowerLimit = 0;
                    if (lastControlLimitData != null)
                    {
                        operationStepUpperLimit = lastControlLimitData.CurrentOperationUpperValue;
                        operationStepLowerLimit = 0;
                    }
                    break;
                case "abs(I)":
                    // Units other than A, mA or uA, such as the C/xx default, clear both warnings
                    // and skip the current check.
                    if (conditionStatementControl.RightSideUnits != "A" && conditionStatementControl.RightSideUnits != "mA" && conditionStatementControl.RightSideUnits != "uA")
                    {
                        conditionStatementControl.IsGlobalLimitsOutOfRange = false;
                        conditionStatementControl.IsStepLimitsOutOfRange = false;
                        return;
                    }
                    doubleValue = HelperMethods.ActualCurrent(doubleValue, HelperMethods.ConvertStringToIUnits(conditionStatementControl.RightSideUnits));
                    operationGlobalUpperLimit = MainWindow.GLimits.CurrentOperationUpperValue;
                    operationGlobalLowerLimit = MainWindow.GLimits.CurrentOperationLowerValue;
                    if (lastControlLimitData != null)
                    {
                        operationStepUpperLimit = lastControlLimitData.CurrentOperationUpperValue;
                        operationStepLowerLimit = lastControlLimitData.CurrentOperationLowerValue;
                    }
                    break;
                // These left sides have no operating limit to compare against. They clear both
                // warnings and return.
                case "Δt":
                case "time":
                case "step time":
                case "hold time":
                case "Temperature Hold":
                case "Step Capacity":
                case "ΔQ":
                case "Cumulative Capacity":
                case "(%) Step Capacity":
                case "(%) Cumulative Capacity":
                case "abs(dV/dt)":
                case "abs(dI/dt)":
                case "Temperature Variance":
                case "Zero (0)":
                case "Last Charge Step Cap.":
                case "Last Discharge Step Cap.":
                case "Last Cycle Charge Cap.":
                case "Last Cycle Discharge Cap.":
                    //no op on these, they don't violate safe operation standards
                    conditionStatementControl.IsGlobalLimitsOutOfRange = false;
                    conditionStatementControl.IsStepLimitsOutOfRange = false;
                    return;
                default:
                    // An unknown left side is logged, and both flags are left as they were.
                    LogService.WriteToErrorLog(typeof(ConditionStatementControl).ToString(), "CheckRanges", "Unhandled End Step detected for validation, skipping validation", "Left Side Condition: " + conditionStatementControl.leftSideCondition);
                    return;
            }

            //if the parameter set is outside of the global operation limits, show the warning
            if (doubleValue > operationGlobalUpperLimit || doubleValue < operationGlobalLowerLimit)
            {
                // The global check wins. When the value is outside the global range, the step
                // warning is forced off so only one warning shows. Example: with global voltage
                // limits of 2.5 to 4.3 V, a 4.4 V value sets only the global flag, even if the
                // step limits are also exceeded.
                conditionStatementControl.IsGlobalLimitsOutOfRange = true;
                conditionStatementControl.IsStepLimitsOutOfRange = false;
            }
            //elseif the parameter set outside of the local operation limits, show the other warning
            else if ((lastControlLimitData != null) && (doubleValue > operationStepUpperLimit || doubleValue < operationStepLowerLimit))
            {
                // This is checked only when step limit data exists, so the zero step limits set
                // above never flag anything on their own. Example: global 2.5 to 4.3 V and step
                // 3.0 to 4.1 V, a 4.2 V value raises only the step warning.
                conditionStatementControl.IsGlobalLimitsOutOfRange = false;
                conditionStatementControl.IsStepLimitsOutOfRange = true;
            }
            //otherwise all is well, don't show either warning
            else
            {
                conditionStatementControl.IsGlobalLimitsOutOfRange = false;
                conditionStatementControl.IsStepLimitsOutOfRange = false;
            }
        }
    }
}
