/*
 * Holds one step of a protocol tree as a bindable object: its label, current and voltage text,
 * limits, conditions, EIS model and, for repeat steps, child steps. The property setters raise
 * PropertyChanged. The Current, Voltage, TemperatureTarget and CurrentUnitSelected setters also
 * rerun static range checks, which write the IsIn...Range flags or TemperatureValidationState back
 * onto the same step. Those checks compare a numeric value first with MainWindow.GLimits and then
 * with the step's own SLimitData. Text that is not a number is instead evaluated as a
 * MathNet.Symbolics expression. copy and copyValues clone steps recursively, IsEqualTo compares
 * them recursively, and ToString renders a step as a numbered bracketed line.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using MathNet.Symbolics;
using Expression = MathNet.Symbolics.Expression;
using BrinoRix.Model;
using BrinoRix.Services;
using System.ComponentModel;
using BrinoRix.Model.EISModels;

namespace BrinoRix
{
	public class ControlList : INotifyPropertyChanged
	{
		/// <summary>
		/// Limits for this step alone; the range checks consult it only after the global limits
		/// pass, and skip the step check when it is null.
		/// </summary>
		private LimitData sLimitData;
		private int lineNumber;
		/// <summary>
		/// Unit of Current; CheckCurrentOperationRange converts and checks only "A", "mA" and "uA",
		/// and treats any other unit as in range.
		/// </summary>
		private string currentUnitSelected = "A";
		private ObservableCollection<string> currentUnits = new ObservableCollection<string>();
		/// <summary>
		/// Identity compared first by IsEqualTo; the constructor sets it from MainWindow.UniqueId,
		/// and copy either keeps it or renews it.
		/// </summary>
		private int protocolId;
		private bool hasCurrentAndVoltage;
		private bool isLoop;
		/// <summary>
		/// Repeat count; the Loop setter rejects -1, 0 and values of GlobalData.LoopMax or more, so
		/// this field starts at 0 and changes only to accepted counts.
		/// </summary>
		private int loop;
		private bool showModifier = false;
		private string controlDescription;
		private string controlLabel;
		private string voltage;
		private string current;
		private string temperatureTarget;
		/// <summary>
		/// The range flags start true, so a new step shows as valid until a check runs on it.
		/// </summary>
		private bool isInCurrentStepRange = true;
		ValidationState temperatureValidationState = ValidationState.Valid;
		private bool isInCurrentGlobalRange = true;
		private bool isInVoltageStepRange = true;
		private bool isInVoltageGlobalRange = true;
		private ObservableCollection<Condition> conditions;
		/// <summary>
		/// Null for steps without children; IsEqualTo treats a null list as different from an empty
		/// one.
		/// </summary>
		private ObservableCollection<ControlList> childControlList;
		private IGamryEISModel eISModel;

        public ControlList()
        {
            IsInVoltageStepRange = true;
            IsInVoltageGlobalRange = true;
            // Each new step takes a fresh id; copy overwrites it when asked to keep the source's
            // id.
            ProtocolId = MainWindow.UniqueId.Next();
            CurrentUnits = HelperMethods.GetCurrentUnits();
        }

        /// <summary>
        /// Returns the line for the first label substring that matches, in the order tested below,
        /// or null when none matches. Numeric current and voltage are round-tripped through double.
        /// For example, Current "1.50" in "mA" with Voltage "4.20" under the label "Constant
        /// Current Charge" gives "[1: Constant_current_charge: 1.5 mA to 4.2 V]". Text that is not
        /// a number, such as an expression, is used as typed.
        /// </summary>
        public override string ToString()
        {
            string Is = "";
            double currentAsDouble;
            if (Double.TryParse(this.Current, out currentAsDouble))
            {
                Is = currentAsDouble.ToString();
            }
            else
            {
                Is = this.Current;
            }
            string Es = "";
            double voltageDouble;
            if (Double.TryParse(this.Voltage, out voltageDouble))
            {
                Es = voltageDouble.ToString();
            }
            else
            {
                Es = this.Voltage;
            }
            if (this.ControlLabel.Contains("Open Circuit Storage"))
            {
                return "[0: Open_circuit_storage:]";
            }
            else if (this.ControlLabel.Contains("Constant Current Charge"))
            {
                return string.Format("[1: Constant_current_charge: {0} {1} to {2} V]", Is, this.CurrentUnitSelected, Es);
            }
            else if (this.ControlLabel.Contains("Constant Current Discharge"))
            {
                return string.Format("[2: Constant_current_discharge: {0} {1} to {2} V]", Is, this.CurrentUnitSelected, Es);
            }
            else if (this.ControlLabel.Contains("CC-CV Charge"))
            {
                return string.Format("[3: CC-CV_charge: {0} {1} to {2} V]", Is, this.CurrentUnitSelected, Es);
            }
            else if (this.ControlLabel.Contains("CC-CV Discharge"))
            {
                return string.Format("[4: CC-CV_discharge: {0} {1} to {2} V]", Is, this.CurrentUnitSelected, Es);
            }
            else if (this.ControlLabel.Contains("Repeat"))
            {
                // A repeat step reports its loop count and the number of direct children, with 0
                // when the child list is null.
                if (this.ChildControlList != null)
                    return string.Format("[5: Repeat: {0} time(s) Node count: {1}]", this.Loop.ToString(), this.ChildControlList.Count.ToString());
                else
                    return string.Format("[5: Repeat: {0} time(s) Node count: {1}]", this.Loop.ToString(), 0.ToString());
            }
            else if (this.ControlLabel.Contains("Increment Cycle Counter"))
            {
                return "[6: Increment_cycle_counter:]";
            }
            return null;
        }

        /// <summary>
        /// Compares two steps field by field and recursively through their children. ProtocolId,
        /// Current and Voltage must match exactly as strings. Limit data and the EIS model are
        /// compared only when this step has them. Label, loop count, units, description and
        /// temperature are not compared, so steps differing only there count as equal.
        /// </summary>
        public bool IsEqualTo(ControlList pcp)
        {
            if (pcp == null)
            {
                return false;
            }
            if (this.ProtocolId != pcp.ProtocolId)
                return false;
            if (this.Current != pcp.Current)
                return false;
            if (this.Voltage != pcp.Voltage)
                return false;
            if (this.SLimitData != null)
                if (!this.SLimitData.IsEqualTo(pcp.SLimitData))
                return false;

            if(this.EISModel != null)
            {
                if(!EISModel.IsEqualTo(pcp.EISModel))
                {
                    return false;
                }
            }

            // Conditions never returns null, so both arrays exist; conditions must match pairwise
            // in the same order, so a reordered list counts as different.
            Condition[] otherControlPointConditions = pcp.Conditions.ToArray();
            Condition[] thisControlPointConditions = Conditions.ToArray();
            if (otherControlPointConditions.Length != thisControlPointConditions.Length)
                return false;
            for (int i = 0; i < otherControlPointConditions.Length; i++)
            {
                if (!otherControlPointConditions[i].IsEqualTo(thisControlPointConditions[i]))
                    return false;
            }

            // Two null child lists count as equal; one null and one present list differ, even when
            // the present list is empty.
            if (pcp.ChildControlList != null && this.ChildControlList != null)
            {
                ControlList[] pcpControlListArray = pcp.ChildControlList.ToArray();
                ControlList[] thisControlListArray = ChildControlList.ToArray();
                if (pcpControlListArray.Length != thisControlListArray.Length)
                    return false;
                for (int i = 0; i < pcpControlListArray.Length; i++)
                {
                    if (!pcpControlListArray[i].IsEqualTo(thisControlListArray[i]))
                        return false;
                }
            }
            else if ((pcp.ChildControlList == null && this.ChildControlList != null) || (pcp.ChildControlList != null && this.ChildControlList == null))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Overwrites this step with another step's values and keeps this step's own ProtocolId.
        /// Children are cloned with copy(false), so they get fresh ids. Conditions are cloned with
        /// this step as their owner.
        /// </summary>
        public void copyValues(ControlList newControlListValues)
        {
            ObservableCollection<ControlList> copyChildControlList = null;
            if (newControlListValues.ChildControlList != null)
            {
                copyChildControlList = new ObservableCollection<ControlList>();
                foreach (ControlList cp in newControlListValues.ChildControlList)
                {
                    copyChildControlList.Add(cp.copy(false));
                }
            }

            // When the source has no limits, a default set is built from this step's current
            // label, because ControlLabel is taken over only at the end. A label that
            // HelperMethods.IsOCVLimitType accepts gives dVdT limits, and any other label gives
            // Voltage limits.
            if (newControlListValues.SLimitData == null)
            {
                LimitType lt = HelperMethods.IsOCVLimitType(ControlLabel) ? LimitType.dVdT : LimitType.Voltage;
                SLimitData = new LimitData(lt);
            }
            else
            {
                // The copy keeps the source's limit type, the type of the values taken over.
                SLimitData = newControlListValues.SLimitData.Copy(newControlListValues.SLimitData.limitType);
            }
            // Limits are assigned before CurrentUnitSelected, Voltage and Current because those
            // setters rerun the range checks against SLimitData. The range flags copied a few
            // lines later then replace whatever those checks set.
            IsLoop = newControlListValues.IsLoop;
            CurrentUnitSelected = newControlListValues.CurrentUnitSelected;
            Voltage = newControlListValues.Voltage;
            Current = newControlListValues.Current;
            Loop = newControlListValues.Loop;
            LineNumber = newControlListValues.LineNumber;
            // Reading the source's SelectedEISModel gives the source a default galvanostatic model
            // if it had none; the setter then builds a model of the same type on this step.
            SelectedEISModel = newControlListValues.SelectedEISModel;
            IsInCurrentStepRange = newControlListValues.IsInCurrentStepRange;
            IsInCurrentGlobalRange = newControlListValues.IsInCurrentGlobalRange;
            IsInVoltageStepRange = newControlListValues.IsInVoltageStepRange;
            IsInVoltageGlobalRange = newControlListValues.IsInVoltageGlobalRange;
            ChildControlList = copyChildControlList;
            HasCurrentAndVoltage = newControlListValues.HasCurrentAndVoltage;
            ShowModifier = newControlListValues.ShowModifier;
            ControlDescription = newControlListValues.ControlDescription;
            TemperatureTarget = newControlListValues.TemperatureTarget;
            TemperatureValidationState = newControlListValues.TemperatureValidationState;
            // The source's EIS model is copied, so later edits to either step's model stay in that
            // step. This replaces any model the SelectedEISModel assignment above created.
            EISModel = newControlListValues.EISModel?.Copy();
            
            // Each condition is cloned with this step passed to Condition.copy, so the copies
            // belong to this step rather than to the source.
            ObservableCollection<Condition> copyConditions = new ObservableCollection<Condition>();
            if (newControlListValues.Conditions != null)
            {
                foreach (Condition cond in newControlListValues.Conditions)
                {
                    copyConditions.Add(cond.copy(this));
                }
            }
            Conditions = copyConditions;
            // The label comes last because its setter turns ShowModifier on for "CC-CV Charge" and
            // "CC-CV Discharge", so those labels end with ShowModifier true whatever value was
            // copied above.
            ControlLabel = newControlListValues.ControlLabel;

        }

        /// <summary>
        /// Builds a deep, independent clone of this step and its subtree. With keepProtocolID true
        /// the clone and every descendant keep their ids, so IsEqualTo can match them to the
        /// originals. With false, each clone takes a new id from MainWindow.UniqueId.
        /// </summary>
        public ControlList copy(bool keepProtocolID)
        {
            ObservableCollection<ControlList> copyChildControlList = null;
            if (ChildControlList != null)
            {
                copyChildControlList = new ObservableCollection<ControlList>();
                foreach (ControlList cp in ChildControlList)
                {
                    copyChildControlList.Add(cp.copy(keepProtocolID));
                }
            }

            // A missing limit set is created on this step itself before cloning, so the source
            // also holds limits afterwards; its type follows the same OCV label rule as in
            // copyValues.
            if (SLimitData == null)
            {
                LimitType lt = HelperMethods.IsOCVLimitType(ControlLabel) ? LimitType.dVdT : LimitType.Voltage;
                SLimitData = new LimitData(lt);
            }

            // The initializer's setters run in the listed order. SLimitData and
            // CurrentUnitSelected come before Voltage and Current, so those range checks see the
            // clone's limits and unit, and the copied range flags then overwrite their results.
            // ShowModifier follows ControlLabel, so the clone keeps the source's flag even for
            // CC-CV labels.
            ControlList copyControlListValues = new ControlList
            {
                SLimitData = SLimitData.Copy(SLimitData.limitType),
                IsLoop = IsLoop,
                CurrentUnitSelected = CurrentUnitSelected,
                Voltage = Voltage,
                Current = Current,
                Loop = Loop,
                LineNumber = LineNumber,
                ProtocolId = keepProtocolID ? ProtocolId : MainWindow.UniqueId.Next(),
                ControlLabel = ControlLabel,     
                IsInCurrentStepRange = IsInCurrentStepRange,
                IsInCurrentGlobalRange = IsInCurrentGlobalRange,
                IsInVoltageStepRange = IsInVoltageStepRange,
                IsInVoltageGlobalRange = IsInVoltageGlobalRange,
                ChildControlList = copyChildControlList,
                HasCurrentAndVoltage = HasCurrentAndVoltage,
                ShowModifier = ShowModifier,
                ControlDescription = ControlDescription,
                TemperatureTarget = TemperatureTarget,
                TemperatureValidationState = this.TemperatureValidationState,
                EISModel = EISModel?.Copy()
            };

            // Conditions are cloned only after the new step exists, because each copy is handed
            // the clone as its owner.
            ObservableCollection<Condition> copyConditions = new ObservableCollection<Condition>();
            if (Conditions != null)
            {
                foreach (Condition cond in Conditions)
                {
                    copyConditions.Add(cond.copy(copyControlListValues));
                }
            }
            copyControlListValues.Conditions = copyConditions;
            return copyControlListValues;
        }
        
		#region Notify UI
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// CallerMemberName fills in the calling property's name, so setters call this without
		/// arguments.
		/// </summary>
		private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public LimitData SLimitData
		{
			get
			{
				return sLimitData;
			}
			set
			{
				// Assigning the value already held returns before notifying. The setters below
				// follow the same pattern, comparing objects by reference and strings and numbers
				// by value.
				if (value == sLimitData) return;
				sLimitData = value;
				NotifyPropertyChanged();
			}
		}
		public int LineNumber
		{
			get
			{
				return lineNumber;
			}
			set
			{
				if (value == lineNumber) return;
				lineNumber = value;
				NotifyPropertyChanged();
			}
		}

        public int ProtocolId
        {
            get
            {
                return protocolId;
            }
            set
            {
                if (value == protocolId) return;
                protocolId = value;
                NotifyPropertyChanged();
            }
        }

        public string CurrentUnitSelected
        {
            get
            {
                return currentUnitSelected;
            }
            set
            {
                if (value == currentUnitSelected) return;
                currentUnitSelected = value;
                // The current is rechecked against the new unit only while
                // MainWindow.selectedProtocol is set; otherwise the flags keep their last result
                // until Current changes.
                if( MainWindow.selectedProtocol != null )
                    ControlList.CheckCurrentRange(this, value);
                NotifyPropertyChanged();
            }
        }

        public ObservableCollection<string> CurrentUnits
        {
            get
            {
                return currentUnits;
            }
            set
            {
                if (value == currentUnits) return;
                currentUnits = value;
                NotifyPropertyChanged();
            }
        }

        public bool HasCurrentAndVoltage
		{
			get
			{
				return hasCurrentAndVoltage;
			}
			set
			{
				if (value == hasCurrentAndVoltage) return;
				hasCurrentAndVoltage = value;
				NotifyPropertyChanged();
			}
		}

		public bool IsLoop
		{
			get
			{
				return isLoop;
			}
			set
			{
				if (value == isLoop) return;
				isLoop = value;
				NotifyPropertyChanged();

			}
		}

		public int Loop
		{
			get
			{
				return loop;
			}
			set
			{
				if (value == loop) return;
				// A rejected count leaves loop unchanged, but the notification is still raised, so
				// a bound view rereads the kept value.
				if( value != -1 && value != 0 && value < GlobalData.LoopMax )
					loop = value;
				NotifyPropertyChanged();
			}
		}

		public string ControlDescription
		{
			get
			{
				return controlDescription;
			}
			set
			{
				if (value == controlDescription) return;
				controlDescription = value;
				NotifyPropertyChanged();
			}
		}

		public string ControlLabel
		{
			get
			{
				return controlLabel;
			}
			set
			{
				if (value == controlLabel) return;
				controlLabel = value;
				// CC-CV labels switch ShowModifier on; other labels leave it as it is.
				if (controlLabel == "CC-CV Charge" || controlLabel == "CC-CV Discharge")
				{
					ShowModifier = true;
				}
				NotifyPropertyChanged();
				// IsSetTemperature is computed from the label, so its change is announced here as
				// well.
				NotifyPropertyChanged("IsSetTemperature");
			}
		}

		public string Voltage
		{
			get
			{
				return voltage;
			}
			set
			{
				if (value == "")
				{
				}
				else
				{
                    if (value == voltage) return;
					voltage = value;
					// Each accepted change reruns the voltage range check before notifying, so the
					// flags are already current when listeners react.
					CheckVoltageRange(this);
					NotifyPropertyChanged();
				}
            }
		}
		
		public string Current
		{
			get
			{
				return current;
			}
			set
			{
				if (value == current) return;

                current = value;
				Double newCurrentDouble;

				// Numeric input is normalized: a negative value is stored as its magnitude and
				// zero becomes "0.00001". For example, "-2" is stored as "2". Text that is not a
				// number, such as an expression over custom variables, is stored as typed.
				if (Double.TryParse(current, out newCurrentDouble))
				{
					if (newCurrentDouble < 0)
					{
						newCurrentDouble = newCurrentDouble * -1;
						current = newCurrentDouble.ToString();
					}
					else if( newCurrentDouble == 0 )
					{
                        current = "0.00001";
					}
				}
				// The range check runs on the normalized text, using the unit currently selected.
				CheckCurrentRange(this, CurrentUnitSelected);
				NotifyPropertyChanged();
			}
        }

        public string TemperatureTarget
        {
            get
            {
                return temperatureTarget;
            }
            set
            {
                if (value == temperatureTarget) return;

                temperatureTarget = value;

                // Each change reruns the temperature check, which sets TemperatureValidationState
                // before listeners are notified.
                CheckTemperatureRange(this);
                NotifyPropertyChanged();
            }
        }
        
        public ObservableCollection<Condition> Conditions
		{
			get
			{
				// The collection is created on first read, so IsEqualTo and copy can enumerate
				// Conditions without a null check.
				if (conditions == null)
				{
					conditions = new ObservableCollection<Condition>();
				}
				return conditions;
			}
			set
			{
				if (value == conditions) return;
				conditions = value;
				NotifyPropertyChanged();
			}
		}
		#endregion

		public ObservableCollection<ControlList> ChildControlList
		{
			get
			{
				return childControlList;
			}

			set
			{
				if (value == childControlList) return;
				childControlList = value;
				NotifyPropertyChanged();
			}
		}

		public bool ShowModifier
		{
			get
			{
				return showModifier;
			}
			set
			{
				if (value == showModifier) return;
				showModifier = value;
				NotifyPropertyChanged();
			}
		}

		public bool IsInCurrentStepRange
		{
			get { return isInCurrentStepRange; }
			set { if (value == isInCurrentStepRange) return; 
				isInCurrentStepRange = value; 
				NotifyPropertyChanged(); }
		}

        public ValidationState TemperatureValidationState
        {
            get { return temperatureValidationState; }
            set
            {
                if (value == temperatureValidationState) return;
                temperatureValidationState = value;
                NotifyPropertyChanged();
            }
        }

        public bool IsInCurrentGlobalRange
		{
			get { return isInCurrentGlobalRange; }
			set
			{
				if (value == isInCurrentGlobalRange) return;
				isInCurrentGlobalRange = value;
				NotifyPropertyChanged();
			}
        }

        public bool IsInVoltageStepRange
        {
            get { return isInVoltageStepRange; }
            set
            {
                if (value == isInVoltageStepRange) return;
                isInVoltageStepRange = value;
                NotifyPropertyChanged();
            }
        }

        public bool IsInVoltageGlobalRange
        {
            get { return isInVoltageGlobalRange; }
            set
            {
                if (value == isInVoltageGlobalRange) return;
                isInVoltageGlobalRange = value;
                NotifyPropertyChanged();
            }
        }

        public IGamryEISModel EISModel
        {
            get
            {
                return eISModel;
            }

            set
            {
                // Unlike the other setters, this one notifies even when the same model is assigned
                // again.
                eISModel = value;
                NotifyPropertyChanged();
            }
        }

        public string SelectedEISModel
        {
            get
            {
                //If no model is found, set default value
                if (eISModel == null)
                {
                    EISModel = new GalvanostaticEISModel();
                    return HelperMethods.GetDescription(EIS_TYPE.Galvanostatic_EIS);
                }

                return HelperMethods.GetDescription(eISModel.EISType);
            }

            set
            {
                try
                {
                    //get Enum(EIS_TYPE) value from UI selection
                    EIS_TYPE selectedItemEnum = HelperMethods.GetEnumValueFromDescription<EIS_TYPE>(value);

                    // Choosing the type already in use returns early and keeps the existing model
                    // with its settings; a different type replaces it with a new model of that
                    // type.
                    if (selectedItemEnum == EISModel?.EISType)
                        return;

                    //Create EIS model depending on selection
                    switch (selectedItemEnum)
                    {
                        case EIS_TYPE.Potentiostatic_EIS:
                            EISModel = new PotentiostaticEISModel();
                            break;
                        case EIS_TYPE.Galvanostatic_EIS:
                            EISModel = new GalvanostaticEISModel();
                            break;
                        case EIS_TYPE.Hybrid_EIS:
                            EISModel = new HybridEISModel();
                            break;
                        // A type without a case here is logged, and the setter returns without
                        // notifying, leaving the current model in place.
                        default:
                            {
                                LogService.WriteToErrorLog(GetType().ToString(), "GamryEISModelView", "Given Gamry model type is not implemented", String.Empty);
                                return;
                            }
                    }
                }
                catch (Exception x)
                {
                    // A failure during the lookup or the construction is logged, and the
                    // notification below still fires.
                    LogService.WriteToErrorLog(GetType().ToString(), "EISCB_SelectionChanged", x.Message, x.StackTrace);
                }
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Entry point called by the Current and CurrentUnitSelected setters; it delegates directly
        /// to the operation range check.
        /// </summary>
        public static void CheckCurrentRange(ControlList p, string currentUnitSelected)
        {
            CheckCurrentOperationRange(p, currentUnitSelected);
        }

        public static void CheckVoltageRange(ControlList p)
        {
            CheckVoltageOperationRange(p);
        }

        /// <summary>
        /// A numeric voltage is checked against MainWindow.GLimits first and only then against the
        /// step's SLimitData, so a numeric value sets at most one flag false. For example, with
        /// global limits 0 to 5 and step limits 2.5 to 4.2, "6" sets IsInVoltageGlobalRange false,
        /// "4.5" sets IsInVoltageStepRange false, and "3" keeps both true. A null voltage returns
        /// without touching the flags.
        /// </summary>
        public static void CheckVoltageOperationRange(ControlList p)
        {
            if (p.voltage == null)
                return;

            Double doubleResult;
            if (Double.TryParse(p.voltage, out doubleResult))
            {
                if (MainWindow.GLimits != null && ((doubleResult > MainWindow.GLimits.VoltageOperationUpperValue) || (doubleResult < MainWindow.GLimits.VoltageOperationLowerValue)))
                {
                    p.IsInVoltageGlobalRange = false;
                    p.IsInVoltageStepRange = true;
                }
                else
                {
                    if (p.SLimitData != null && (doubleResult > p.SLimitData.VoltageOperationUpperValue || doubleResult < p.SLimitData.VoltageOperationLowerValue))
                    {
                        p.IsInVoltageStepRange = false;
                        p.IsInVoltageGlobalRange = true;
                    }
                    else
                    {
                        p.IsInVoltageGlobalRange = true;
                        p.IsInVoltageStepRange = true;
                    }
                }
            }
            else // voltage isn't a double. It might be a custom variable. Need to parse it as math expression.
            {
                // Each custom variable name is lowercased and bound to 1, 2, 3 and so on in list
                // order. The voltage text is lowercased too, so names match regardless of case.
                int count = 1;
                Dictionary<string, MathNet.Symbolics.FloatingPoint> customVariablesDict = new Dictionary<string, MathNet.Symbolics.FloatingPoint>();
                foreach (string custom in MainWindow.INSTANCE.CustomVariables)
                {
                    customVariablesDict.Add(custom.ToLower(), count++);
                }
                try
                {
                    // Text that parses to undefined sets both flags false. An expression that
                    // evaluates sets both flags true; whether it evaluates, not its value, decides
                    // the outcome.
                    Expression expr = Infix.ParseOrUndefined(p.Voltage.ToLower());
                    if (expr.IsUndefined)
                    {
                        p.IsInVoltageGlobalRange = false;
                        p.IsInVoltageStepRange = false;
                        return;
                    }
                    double evaluatedExpr = MathNet.Symbolics.Evaluate.Evaluate(customVariablesDict, expr).RealValue;
                    p.IsInVoltageGlobalRange = true;
                    p.IsInVoltageStepRange = true;
                }
                catch (Exception x)
                {
                    // An exception raised while parsing or evaluating is logged, and both flags
                    // are set false.
                    LogService.WriteToErrorLog(typeof(ControlList).ToString(), "CheckVoltageOperationRange", "Error occurred while parsing voltage double expression string: " + p.Voltage, x.StackTrace);
                    p.IsInVoltageGlobalRange = false;
                    p.IsInVoltageStepRange = false;
                }
            }
        }

        /// <summary>
        /// Follows the same order of checks as the voltage check, but the outcome is a single
        /// ValidationState: OutsideGlobalLimits, OutsideStepLimits or Valid. Non-numeric text that
        /// fails to parse or evaluate counts as OutsideGlobalLimits, and a null target leaves the
        /// state unchanged.
        /// </summary>
        public static void CheckTemperatureRange(ControlList p)
        {
            if (p.TemperatureTarget == null)
                return;

            Double doubleResult;
            if (Double.TryParse(p.TemperatureTarget, out doubleResult))
            {
                if (MainWindow.GLimits != null && ((doubleResult > MainWindow.GLimits.TempOperationUpperValue) || (doubleResult < MainWindow.GLimits.TempOperationLowerValue)))
                {
                    p.TemperatureValidationState = ValidationState.OutsideGlobalLimits;
                }
                else
                {
                    if (p.SLimitData != null && (doubleResult > p.SLimitData.TempOperationUpperValue || doubleResult < p.SLimitData.TempOperationLowerValue))
                    {
                        p.TemperatureValidationState = ValidationState.OutsideStepLimits;
                    }
                    else
                    {
                        p.TemperatureValidationState = ValidationState.Valid;
                    }
                }
            }
            else // temperature isn't a double. It might be a custom variable. Need to parse it as math expression.
            {
                int count = 1;
                Dictionary<string, MathNet.Symbolics.FloatingPoint> customVariablesDict = new Dictionary<string, MathNet.Symbolics.FloatingPoint>();
                foreach (string custom in MainWindow.INSTANCE.CustomVariables)
                {
                    customVariablesDict.Add(custom.ToLower(), count++);
                }
                try
                {
                    Expression expr = Infix.ParseOrUndefined(p.TemperatureTarget.ToLower());
                    if (expr.IsUndefined)
                    {
                        p.TemperatureValidationState = ValidationState.OutsideGlobalLimits;
                        return;
                    }
                    double evaluatedExpr = MathNet.Symbolics.Evaluate.Evaluate(customVariablesDict, expr).RealValue;
                    p.TemperatureValidationState = ValidationState.Valid;
                }
                catch (Exception x)
                {
                    LogService.WriteToErrorLog(typeof(ControlList).ToString(), "CheckTemperatureRange", "Error occurred while parsing temperature double expression string: " + p.TemperatureTarget, x.StackTrace);
                    p.TemperatureValidationState = ValidationState.OutsideGlobalLimits;
                }
            }
        }
        /// <summary>
        /// Matches the label exactly, unlike ToString, which matches substrings.
        /// </summary>
        public bool IsSetTemperature
        {
            get
            {
                return ControlLabel == "Set Temperature";
            }
        }

        /// <summary>
        /// A null current returns without touching the flags. A numeric current in a unit other
        /// than "A", "mA" or "uA" is marked in range without any comparison.
        /// </summary>
        public static void CheckCurrentOperationRange(ControlList p, string currentUnitSelected)
        {
            if (p.Current == null)
                return;

            Double currentAsDouble;
            if (Double.TryParse(p.Current, out currentAsDouble))
            {
                if( currentUnitSelected != "A" && currentUnitSelected != "mA" && currentUnitSelected != "uA" )
                {
                    p.IsInCurrentGlobalRange = true;
                    p.IsInCurrentStepRange = true;
                    return;
                }

                GlobalData.IUnits iUnits;
                // The unit is parsed into GlobalData.IUnits ignoring case. The value then passes
                // through HelperMethods.ActualCurrent, so the global and step limits apply to the
                // converted value, not to the typed number.
                Enum.TryParse(currentUnitSelected, true, out iUnits);

                currentAsDouble = HelperMethods.ActualCurrent(currentAsDouble, iUnits);

                // As with voltage, global limits are tested first and the step test runs only when
                // they pass; the step test is delegated to SLimitData.LimitOutOfRangeCurrent.
                if (MainWindow.GLimits != null && ((currentAsDouble > MainWindow.GLimits.CurrentOperationUpperValue) || (currentAsDouble < MainWindow.GLimits.CurrentOperationLowerValue)))
                {
                    p.IsInCurrentGlobalRange = false;
                    p.IsInCurrentStepRange = true;
                }
                else
                {
                    if (p.SLimitData != null && p.SLimitData.LimitOutOfRangeCurrent(currentAsDouble))
                    {
                        p.IsInCurrentStepRange = false;
                        p.IsInCurrentGlobalRange = true;
                    }
                    else
                    {
                        p.IsInCurrentStepRange = true;
                        p.IsInCurrentGlobalRange = true;
                    }
                }
            }
            else // current isn't a double. It might be a custom variable. Need to parse it as math expression.
            {
                // Non-numeric current goes through the same expression evaluation as voltage, and
                // the result sets both current flags together.
                int count = 1;
                Dictionary<string, MathNet.Symbolics.FloatingPoint> customVariablesDict = new Dictionary<string, MathNet.Symbolics.FloatingPoint>();
                foreach (string custom in MainWindow.INSTANCE.CustomVariables)
                {
                    customVariablesDict.Add(custom.ToLower(), count++);
                }
                try
                {
                    Expression expr = Infix.ParseOrUndefined(p.Current.ToLower());
                    if (expr.IsUndefined)
                    {
                        p.IsInCurrentGlobalRange = false;
                        p.IsInCurrentStepRange = false;
                        return;
                    }
                    double evaluatedExpr = MathNet.Symbolics.Evaluate.Evaluate(customVariablesDict, expr).RealValue;
                    p.IsInCurrentGlobalRange = true;
                    p.IsInCurrentStepRange = true;
                }
                catch (Exception x)
                {
                    LogService.WriteToErrorLog(typeof(ControlList).ToString(), "CheckCurrentOperationRange", "Error occurred while parsing current double expression string: " + p.current, x.StackTrace);
                    p.IsInCurrentGlobalRange = false;
                    p.IsInCurrentStepRange = false;
                }
            }
        }
    }
}
