/*
 * Code-behind for a WPF user control that edits the conditions (actions such as "Save data", "End
 * step" or "Update Variable") attached to one protocol step; each condition holds one or more
 * statements made of a left side, an operator, a right side and units. The constructor adopts the
 * step's own Conditions collection and makes the control its own DataContext, so the XAML binds
 * straight to conditionList, CurrentUnits and ConditionsMaxHeight. Selection handlers on the
 * nested list boxes record one selected statement in selectedConditionStatement, and the add,
 * delete and apply-to-all command handlers then read it or the outer ConditionsLB selection. Combo
 * box and text box handlers fill item lists, check input, show tips and call
 * parentProtocol.NotifyParent after edits. The mouse-wheel handlers scroll the inner viewer first
 * and pass the wheel on to the protocol's outer scroll viewer once the inner one stops moving.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using FirstFloor.ModernUI.Windows.Controls;
using Math = System.Math;
using BrinoRix.Model;
using BrinoRix.Services;
using BrinoRix.ViewModel;

namespace BrinoRix
{
    [Serializable]
    public partial class ConditionsControl : UserControl, INotifyCollectionChanged, INotifyPropertyChanged
    {
        /// <summary>
        /// When the step's Conditions is non-null this is the same collection object, so adding,
        /// inserting or removing conditions here changes the step's list directly.
        /// </summary>
        public ObservableCollection<Condition> conditionList { get; set; }
        private ListBox listBox;
        /// <summary>
        /// Last statement row selected in any inner list box. Set only when exactly one item is
        /// added to a selection; the as-cast yields null when that item is a Condition, so
        /// selecting an outer condition row clears it.
        /// </summary>
        private ConditionStatementControl selectedConditionStatement;
        private bool IsDefaults;
        public ControlList protocolControlPanel { get; set; }
        public Protocol parentProtocol { get; set; }
        public static String AddToolTipLabel { get; set; }
        public static String EditToolTipLabel { get; set; }
        public static String DeleteToolTipLabel { get; set; }
        /// <summary>
        /// Last target offset computed by the conditions wheel handler. Two equal targets in a row
        /// show that the inner viewer did not move, and that is when scrolling is handed to the
        /// outer viewer.
        /// </summary>
        private double prevConditionsLBDelta = 0;
        /// <summary>
        /// Same role as prevConditionsLBDelta, but for the statements wheel handler; keeping it
        /// separate means the two handlers do not compare against each other's last offset.
        /// </summary>
        private double prevConditionStatementsLBDelta = 0;
        private ObservableCollection<String> currentUnits = new ObservableCollection<string>();

        public ObservableCollection<String> CurrentUnits
        {
            get { return currentUnits; }
            set
            {
                // This is a reference comparison, so the change event is raised only when a
                // different collection instance is assigned, not when items inside the current one
                // change.
                if (value != currentUnits)
                {
                    currentUnits = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Everything that links the control to a step runs only when pcp is non-null.
        /// parentProtocol is set only when both pcp and parent are non-null, and
        /// ConditionsMaxHeight and most handlers dereference it.
        /// </summary>
        public ConditionsControl(ControlList pcp, Protocol parent, bool isDefaults)
        {
            IsDefaults = isDefaults;
            if (pcp != null)
            {
                if (parent != null)
                {
                    parentProtocol = parent;
                }

                protocolControlPanel = pcp;
                if (pcp.Conditions != null)
                {
                    conditionList = pcp.Conditions;
                }

                // Each condition is pointed back at this step, and each of its statements rebuilds
                // its dropdown values from that condition, so loaded conditions offer choices that
                // match the step they belong to.
                foreach (Condition condition in conditionList)
                {
                    condition.Parent = pcp;
                    foreach (ConditionStatementControl csc in condition.ConditionStatement)
                    {
                        csc.ChangeConditionDropDownValues(condition);
                    }
                }

                // These labels are static and shared by every instance; each construction with a
                // non-null pcp writes them again from GlobalData.
                AddToolTipLabel = GlobalData.AddConditionToolTipLabel;
                EditToolTipLabel = GlobalData.EditConditionToolTipLabel;
                DeleteToolTipLabel = GlobalData.DeleteConditionToolTipLabel;
            }

            // The XAML elements are created first; DataContext is assigned last, so bindings
            // resolve against this control once CurrentUnits has been filled.
            InitializeComponent();
            CurrentUnits = HelperMethods.GetCurrentUnits();
            // A resize raises ConditionsMaxHeight again so that bindings to it recompute from the
            // protocol's current height.
            SizeChanged += Conditions_SizeChanged;
            DataContext = this;
        }

        public double ConditionsMaxHeight
        {
            // Height limit is the protocol's maximum minus 400, floored at 150: a
            // ProtocolMaxHeight of 700 gives 300, while 500 gives 100, which is raised to 150.
            get { return Math.Max(150, parentProtocol.ProtocolMaxHeight - 400); }
        }

        /// <summary>
        /// Controls the condition modifier items that are in the dropdown menu. 
        /// These are decided based on the Test type.
        /// </summary>
        private void ConditionModifierCB_Loaded(object sender, RoutedEventArgs e)
        {
            List<String> itemSource = new List<String>();
            // Only the two CC-CV step types get modifiers; every other step gets an empty list, so
            // the box has nothing to choose from.
            if (protocolControlPanel.ControlLabel == "CC-CV Charge" || protocolControlPanel.ControlLabel == "CC-CV Discharge")
            {
                itemSource.Add("Any time");
                itemSource.Add("During CV");
                itemSource.Add("During CC");
            }

            var combobox = sender as ComboBox;
            combobox.ItemsSource = itemSource;
        }

        private void ConditionLabelCB_Loaded(object sender, RoutedEventArgs e)
        {
            // These labels are compared as literal strings elsewhere in this file ("Save data",
            // "End step", "Update Variable"), so renaming one here needs matching changes there.
            List<String> itemSource = new List<String>();
            itemSource.Add("Save data");
            itemSource.Add("End step");
            itemSource.Add("End loop");
            itemSource.Add("End protocol");
            itemSource.Add("Pause protocol");
            itemSource.Add("Update Variable");

            var combobox = sender as ComboBox;
            combobox.ItemsSource = itemSource;
        }

        private void CustomVariableSelection_Loaded(object sender, RoutedEventArgs e)
        {
            var combobox = sender as ComboBox;
            var viewModel = combobox.DataContext as ConditionStatementControl;
            // For an "Update Variable" condition whose right side is not one of the listed
            // variables, the first display entry is selected, so the box never shows a value
            // missing from its list.
            if (viewModel.ParentCondition.ConditionLabel == "Update Variable" && !viewModel.CustomVariablesDisplay.Contains(viewModel.RightSideCondition))
            {
                viewModel.RightSideCondition = viewModel.CustomVariablesDisplay[0];
            }
        }

        private void RightSideConditionCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var combobox = sender as ComboBox;
            // get datacontext for combobox, which should be ConditionStatementControl
            var viewModel = combobox.DataContext as ConditionStatementControl;

            // The combo box's DataContext is expected to be a statement row; anything else ends
            // the handler with nothing done.
            if (viewModel == null)
            {
                return;
            }

            var selectedItem = viewModel.RightSideCondition;

            // Only "Update Variable" conditions treat the right side as a variable name; for all
            // other labels this handler does nothing.
            if (viewModel.ParentCondition.ConditionLabel == "Update Variable")
            {
                if (String.IsNullOrEmpty(selectedItem))
                {
                    return;
                }
            
                else if (selectedItem == "Create New")
                {
                    // The dialog is built with the current count of display entries minus five and
                    // is shown modally; the typed name is read from VariableName once it closes.
                    var newVariableWindow = new NewVariableCreation(viewModel.CustomVariablesDisplay.Count - 5)
                    {
                        MinHeight = 100,
                        MinWidth = 100,
                        Height = 200,
                        Width = 300,
                    };

                    newVariableWindow.ShowDialog();

                    var newVariable = newVariableWindow.VariableName;

                    // An empty or null name from the dialog puts the first display entry back as
                    // the selection.
                    if (String.IsNullOrEmpty(newVariable))
                    {
                        viewModel.RightSideCondition = viewModel.CustomVariablesDisplay[0];
                        return;
                    }
                    
                    else if (viewModel.CustomVariablesDisplay.Any(existingVariable => existingVariable.Equals(newVariable, StringComparison.OrdinalIgnoreCase)))
                    {
                        // An exact match, ignoring case, only shows a warning: there is no return,
                        // so flow reaches the assignment at the end of this branch and the typed
                        // name is selected.
                        DialogUtils.showModernErrorDialog("Variable '" + newVariable + "' already exists, selecting chosen variable.");
                    }

                    else if (viewModel.CustomVariablesDisplay.Any(existingVariable => existingVariable.ToLower().Contains(newVariable.ToLower())))
                    {
                        // Because exact matches are caught above, this check fires only for a
                        // proper substring: with "Cap1" already listed, typing "cap" is rejected
                        // and the first entry is selected again.
                        DialogUtils.showModernErrorDialog("Variable '" + newVariable + "' is a substring of an existing variable. Defaulting variable choice.");
                        viewModel.RightSideCondition = viewModel.CustomVariablesDisplay[0];
                        return;
                    }

                    else if(GlobalData.VariableFunctionStrings.Any(variableFunctionString => variableFunctionString.Equals(newVariable, StringComparison.OrdinalIgnoreCase)))
                    {
                        // Names equal to any entry of GlobalData.VariableFunctionStrings, ignoring
                        // case, are rejected in the same way.
                        DialogUtils.showModernErrorDialog("Variable '" + newVariable + "' is identical to a known mathematical function. Defaulting variable choice.");
                        viewModel.RightSideCondition = viewModel.CustomVariablesDisplay[0];
                        return;
                    }

                    else if (viewModel.CustomVariablesDisplay.Any(existingVariable => newVariable.ToLower().Contains(existingVariable.ToLower())))
                    {
                        // This is the reverse containment check: with "Cap1" listed, typing
                        // "Cap12" is rejected because the new name contains an existing one.
                        DialogUtils.showModernErrorDialog("An existing variable is a substring of variable '" + newVariable + "'. Defaulting variable choice.");
                        viewModel.RightSideCondition = viewModel.CustomVariablesDisplay[0];
                        return;
                    }

                    else if(!(HelperMethods.CustomVariable_IsValid(newVariable)))
                    {
                        // newVariable is not valid because it is only a number or contains invalid characters
                        DialogUtils.showModernErrorDialog(
                        @"Variables may only contain numbers, letters and '-_.'. They require at least one letter: '" + newVariable + "' not valid.");
                        // Unlike the other rejections, an invalid name clears the right side to an
                        // empty string instead of selecting the first entry.
                        viewModel.RightSideCondition = "";
                        return;
                    }

                    else
                    {
                        // This is the only path that registers a new variable, through
                        // MainWindow.INSTANCE. The display list property is then raised so the
                        // combo box reloads before the name is selected below.
                        MainWindow.INSTANCE.AddCustomVariable(newVariable);
                        viewModel.NotifyPropertyChanged("CustomVariablesDisplay");
                    }

                    viewModel.RightSideCondition = newVariable;
                }

                else if (selectedItem == GlobalData.StartCapVariable)
                {
                    // The built-in capacity variables only show an explanatory dialog; the user's
                    // selection is left as it is.
                    DialogUtils.showModernErrorDialog("Starting Capacity (StartCap) is automatically set at the start of the test in GALRETIA Control based on the channel set capacity and is shown here for user awareness.");
                }

                else if (selectedItem == GlobalData.LastStepChargeCapVariable)
                {
                    DialogUtils.showModernErrorDialog("Last Step Charge Capacity (LStepCCap) is automatically set at the end of each charge step and is shown here for user awareness.");
                }

                else if (selectedItem == GlobalData.LastStepDischargeCapVariable)
                {
                    DialogUtils.showModernErrorDialog("Last Step Dischage Capacity (LStepDCap) is automatically set at the end of each discharge step and is shown here for user awareness.");
                }

                else if (selectedItem == GlobalData.LastCycleChargeCapVariable)
                {
                    DialogUtils.showModernErrorDialog("Last Cycle Charge Capacity (LCycleCCap) is automatically set at the start of each new cycle in GALRETIA Control and is shown here for user awareness.");
                }

                else if (selectedItem == GlobalData.LastCycleDischargeCapVariable)
                {
                    DialogUtils.showModernErrorDialog("Last Cycle Dischage Capacity (LCycleDCap) is automatically set at the start of each new cycle in GALRETIA Control and is shown here for user awareness.");
                }
            }
        }

        private void RightSideConditionTB_TextChanged(object sender, EventArgs e)
        {
            var textBox = sender as TextBox;
            // The text box's DataContext must be a statement row; other contexts end the handler.
            var viewModel = textBox.DataContext as ConditionStatementControl;

            if (viewModel == null)
            {
                return;
            }

            var text = textBox.Text;
            if (text == null)
            {
                // A null text is stored as an empty right side; the negative-value filter is not
                // consulted in that case.
                viewModel.RightSideCondition = String.Empty;
            }

            else if (viewModel.FilterNegativeValues())
            {
                // This applies only when the statement's FilterNegativeValues returns true. A lone
                // "-" is cleared; a parsed negative number is replaced by its absolute value, so
                // "-5" becomes "5". Both cases then show the error dialog, while non-numeric or
                // non-negative text returns before it.
                if (text == "-")
                {
                    viewModel.RightSideCondition = String.Empty;
                }

                else
                {
                    double newValue;
                    var isDouble = Double.TryParse(text, out newValue);
                    // check if negative, set result to positive
                    if (!isDouble || !(newValue < 0)) return;
                    newValue = Math.Abs(newValue);
                    viewModel.RightSideCondition = newValue.ToString();
                }
                // finished with stopping negative numbers, display error message
                DialogUtils.showModernErrorDialog("Negative values are not allowed.");
            }
        }

        private void ConditionsLB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Handlers on the inner statement lists reach this method by bubbling, so
            // OriginalSource is used. Walking up from it finds the enclosing row, and when that
            // row holds a Condition each of its statements has ParentCondition pointed at it; the
            // AND/OR buttons, the delete commands and the parent apply commands rely on that link.
            var item = VisualUpwardSearch(e.OriginalSource as DependencyObject);
            if (item != null)
            {
                var condition = item.DataContext as Condition;
                if (condition != null)
                {
                    foreach (var control in condition.ConditionStatement)
                    {
                        control.ParentCondition = condition;
                    }
                }
            }

            // The sender is whichever list box the handler is attached to, and it is cast as a
            // ListBox.
            listBox = (ListBox) sender;
            IEnumerable<ListBox> children = null;

            if (e.AddedItems.Count == 1)

            {
                // This is updated only on a single added item; deselections and multi-item changes
                // leave the previous value in place.
                selectedConditionStatement = e.AddedItems[0] as ConditionStatementControl;
            }
            
            // ensure that selection is only in one condition at a time
            for (int i = 0; i < ConditionsLB.Items.Count; i++)
            {
                // Containers exist only for realized rows, so a null container is skipped. For
                // each row the first inner ListBox, which holds that condition's statements, is
                // checked.
                ListBoxItem lbItem = (ListBoxItem) ConditionsLB.ItemContainerGenerator.ContainerFromIndex(i);
                if (lbItem != null)
                {
                    // children stays null when parentProtocol is null, and the row is then
                    // skipped.
                    if (parentProtocol != null) children = parentProtocol.FindVisualChildren<ListBox>(lbItem);
                    if (children != null && (children.First()) != null)
                    {
                        bool unselect = false;
                        foreach (ConditionStatementControl s in children.First().Items)
                        {
                            if (s != null && s.Equals(selectedConditionStatement))
                            {
                                // If the selected statement is in this row's inner list, the outer
                                // condition selection is cleared; otherwise that inner list's
                                // selection is cleared. The result is a selection in at most one
                                // condition's statements, or a condition row alone.
                                ConditionsLB.SelectedIndex = -1;
                                unselect = true;
                            }
                        }

                        if (!unselect)
                            children.First().SelectedIndex = -1;
                    }
                }
            }

            // Marking the routed event handled stops it bubbling to ancestors that also listen for
            // selection changes.
            e.Handled = true;
        }

        //This is to force the updating of things. Though it is not optimal as it is
        public void Enter_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Pushes VoltageTBC's current text into its bound source at once; any failure,
                // such as a missing binding, is logged rather than thrown.
                var binding = VoltageTBC.GetBindingExpression(TextBox.TextProperty);
                binding.UpdateSource();
            }
            catch (Exception ex)
            {
                LogService.WriteToErrorLog(GetType().ToString(), MethodBase.GetCurrentMethod().Name, ex.Message,
                    ex.StackTrace);
            }
        }

        public void OnlyDoubleVal_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Filtering is delegated to the selected protocol's handler, which sets Handled to
            // reject a keystroke; only accepted input marks the protocol as changed.
            MainWindow.selectedProtocol.OnlyDoubleVal_PreviewTextInput(sender, e);
            if (!e.Handled)
            {
                parentProtocol.NotifyParent();
            }
        }

        private void CustomExpression_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Key filtering is left entirely to HelperMethods.PreventKeyboardInput.
            HelperMethods.PreventKeyboardInput(sender, e);
        }

        private void CustomExpression_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Guards against null arguments, since the proposed text below is built from them.
            if (sender == null || e == null || e.Text == null)
            {
                return;
            }

            TextBox tb = sender as TextBox;
            var length = tb.SelectionLength;
            // Builds the text as it would look after the keystroke by replacing the selection with
            // the typed text: "12+3" with SelectionStart 2, length 1 and input "*" becomes "12*3".
            var proposedText =
                tb.Text.Substring(0, tb.SelectionStart) + e.Text + tb.Text.Substring(tb.SelectionStart + length);
            var isProposedTextValid = HelperMethods.CustomExpressionDouble_IsValid(proposedText);

            // Valid text is allowed through and the protocol is marked changed; invalid text is
            // blocked by setting Handled.
            if (isProposedTextValid)
            {
                parentProtocol.NotifyParent();
            }

            else e.Handled = true;
        }

        private void CustomExpression_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // Paste checking for custom expressions is left entirely to the helper.
            HelperMethods.CustomExpression_Pasting(sender, e);
        }

        private void NoAlpha_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            string clipboard = e.DataObject.GetData(typeof(System.String)).ToString();
            // Any character outside digits, '.', ',', 'e' and '-' cancels the paste, so "1e-3" and
            // "1,5" pass while "12 V" is refused because of the space and the letter.
            Regex regex = new Regex("[^0-9.,e-]+");
            if (regex.IsMatch(clipboard))
            {
                e.CancelCommand();
            }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Raises CollectionChanged with this control as sender when anyone has subscribed.
            CollectionChanged?.Invoke(this, e);
        }

        private void OrButton_Click(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the statement row; the change goes to the condition it
            // points to through ParentCondition.
            var button = (Button) sender;
            var csc = button.DataContext as ConditionStatementControl;
            var condition = csc.ParentCondition;

            // The OR button shows while the statements are joined by OR, so clicking it switches
            // the whole parent condition to AND. The AND button below switches it to OR. The mode belongs to the Condition, so every
            // statement in it changes together.
            condition.ConditionAndOr = AndOr.AND;
        }

        private void AndButton_Click(object sender, RoutedEventArgs e)
        {
            var button = (Button) sender;
            var csc = button.DataContext as ConditionStatementControl;
            var condition = csc.ParentCondition;

            // Mirror of OrButton_Click: the AND button switches the whole parent condition back to
            // OR.
            condition.ConditionAndOr = AndOr.OR;
        }

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // CallerMemberName fills in the caller's name, so the CurrentUnits setter raises
            // "CurrentUnits" without passing it.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void AddAction_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Both the add-action and add-condition commands share AddActionOrCondition;
            // exceptions are logged instead of propagating to the command system.
            try
            {
                AddActionOrCondition();
            }
            catch (Exception ex)
            {
                LogService.WriteToErrorLog(GetType().ToString(), MethodBase.GetCurrentMethod().Name, ex.Message,
                    ex.StackTrace);
            }
        }

        //creates a Condition object and initializes it with data
        private void AddCondition_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                AddActionOrCondition();
            }
            catch (Exception ex)
            {
                LogService.WriteToErrorLog(GetType().ToString(), MethodBase.GetCurrentMethod().Name, ex.Message,
                    ex.StackTrace);
            }
        }


        private void ApplyActionToAllSteps_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Nothing happens unless a condition row is selected in ConditionsLB and the user
                // confirms the dialog.
                if (!(ConditionsLB?.SelectedItem is Condition cs) ||
                    !DialogUtils.ShowModernDialogWithYesAndNo("Are you sure you'd like to add this '" + cs.ConditionLabel +
                                                              "' action to all steps?"))
                {
                    return;
                }

                // An empty label is passed for "all steps"; the similar-steps handlers pass the
                // step's own control label instead, as their dialog texts state.
                parentProtocol.ApplyActionToAllSteps(cs, parentProtocol.TreeControlList, "");
            }
            catch (Exception ex)
            {
                LogService.WriteToErrorLog(GetType().ToString(), MethodBase.GetCurrentMethod().Name, ex.Message,
                    ex.StackTrace);
            }
        }

        private void ApplyParentActionToAllSteps_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // The parent variants act on the selected statement's condition, so they work when
                // only a statement, not a condition row, is selected.
                if (selectedConditionStatement != null && selectedConditionStatement.ParentCondition != null &&
                    DialogUtils.ShowModernDialogWithYesAndNo("Are you sure you'd like to add this '" +
                                                             selectedConditionStatement.ParentCondition.ConditionLabel +
                                                             "' action to all steps?"))
                {
                    parentProtocol.ApplyActionToAllSteps(selectedConditionStatement.ParentCondition,
                        parentProtocol.TreeControlList, "");
                }
            }
            catch (Exception ex)
            {
                LogService.WriteToErrorLog(GetType().ToString(), MethodBase.GetCurrentMethod().Name, ex.Message,
                    ex.StackTrace);
            }
        }

        private void ApplyActionToAllSimilarSteps_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // The condition's Parent step must be set, because its ControlLabel appears in the
                // question text; a null Parent would throw and the exception is logged.
                if (!(ConditionsLB?.SelectedItem is Condition cs) ||
                    !DialogUtils.ShowModernDialogWithYesAndNo("Are you sure you'd like to add this '" + cs.ConditionLabel +
                                                              "' action to all " + cs.Parent.ControlLabel + " steps?"))
                {
                    return;
                }

                // The step's control label limits the copy to steps with the same label.
                parentProtocol.ApplyActionToAllSteps(cs, parentProtocol.TreeControlList, cs.Parent.ControlLabel);
            }
            catch (Exception ex)
            {
                LogService.WriteToErrorLog(GetType().ToString(), MethodBase.GetCurrentMethod().Name, ex.Message,
                    ex.StackTrace);
            }
        }

        private void ApplyParentActionToAllSimilarSteps_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Runs only with a selected statement whose ParentCondition is set, and only after
                // the user confirms.
                if (selectedConditionStatement != null && selectedConditionStatement.ParentCondition != null &&
                    DialogUtils.ShowModernDialogWithYesAndNo("Are you sure you'd like to add this '" +
                                                             selectedConditionStatement.ParentCondition.ConditionLabel +
                                                             "' action to all " +
                                                             selectedConditionStatement.ParentCondition.Parent.ControlLabel +
                                                             " steps?"))
                {
                    parentProtocol.ApplyActionToAllSteps(selectedConditionStatement.ParentCondition,
                        parentProtocol.TreeControlList,
                        selectedConditionStatement.ParentCondition.Parent.ControlLabel);
                }
            }
            catch (Exception ex)
            {
                LogService.WriteToErrorLog(GetType().ToString(), MethodBase.GetCurrentMethod().Name, ex.Message,
                    ex.StackTrace);
            }
        }


        private void AddActionOrCondition()
        {
            bool IsInCondition = false;
            // With no condition row selected, the rows are scanned for the condition that holds
            // selectedConditionStatement, and a copy of that statement is appended to it.
            if (ConditionsLB.SelectedIndex == -1)
            {
                for (int i = 0; i < ConditionsLB.Items.Count; i++)
                {
                    ListBoxItem lbItem = (ListBoxItem) ConditionsLB.ItemContainerGenerator.ContainerFromIndex(i);
                    if (lbItem != null)
                    {
                        var children = parentProtocol.FindVisualChildren<ListBox>(lbItem);
                        if (children.First() != null)
                        {
                            // The flag is reset for each row so that it only reports a match
                            // within the current row.
                            IsInCondition = false;
                            foreach (ConditionStatementControl s in children.First().Items)
                            {
                                if (s != null && s.Equals(selectedConditionStatement))
                                {
                                    IsInCondition = true;
                                }
                            }

                            if (IsInCondition)
                            {
                                Condition c = ConditionsLB.Items.GetItemAt(i) as Condition;
                                // The statement's copy method is given the target condition, and
                                // the loop stops after the first match so the copy is added once.
                                ConditionStatementControl y = selectedConditionStatement.copy(c);
                                c.ConditionStatement.Add(y);
                                break;
                            }
                        }
                    }
                }

                // When no row holds the selected statement, a new default condition is appended at
                // the end of the list.
                if (!IsInCondition)
                {
                    // The default condition is "Save data" with a single statement "Δt > 20
                    // seconds"; CC-CV steps also get the "Any time" modifier, matching the list
                    // ConditionModifierCB_Loaded offers.
                    Condition c = new Condition(protocolControlPanel);
                    c.ConditionLabel = "Save data";
                    if (protocolControlPanel != null)
                    {
                        if (protocolControlPanel.ControlLabel == "CC-CV Charge" ||
                            protocolControlPanel.ControlLabel == "CC-CV Discharge")
                        {
                            c.ConditionModifier = "Any time";
                        }
                    }

                    var csc = new ObservableCollection<ConditionStatementControl>();
                    var cs2 = new ConditionStatementControl(c)
                    {
                        LeftSideCondition = "Δt",
                        ConditionOperator = ">",
                        RightSideCondition = "20",
                        RightSideUnits = "seconds"
                    };
                    csc.Add(cs2);
                    c.ConditionStatement = csc;
                    conditionList.Add(c);
                }
            }

            // Appending above does not change the selection, so only one of the two blocks runs
            // per call. With a condition row selected, the same default condition is built here.
            if (ConditionsLB.SelectedIndex != -1)
            {
                Condition c = new Condition(protocolControlPanel);
                c.ConditionLabel = "Save data";
                if (protocolControlPanel != null)
                {
                    if (protocolControlPanel.ControlLabel == "CC-CV Charge" ||
                        protocolControlPanel.ControlLabel == "CC-CV Discharge")
                    {
                        c.ConditionModifier = "Any time";
                    }
                }

                var csc = new ObservableCollection<ConditionStatementControl>();
                var cs2 = new ConditionStatementControl(c)
                {
                    LeftSideCondition = "Δt",
                    ConditionOperator = ">",
                    RightSideCondition = "20",
                    RightSideUnits = "seconds"
                };
                csc.Add(cs2);
                c.ConditionStatement = csc;
                // The new condition goes directly after the selected row: with row 2 selected it
                // is inserted at index 3.
                conditionList.Insert(ConditionsLB.SelectedIndex + 1, c);
            }
        }

        private void DeleteCondition_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                // This is the statement-level delete; it needs a selected statement with a parent
                // condition, and otherwise it is disabled.
                var c = selectedConditionStatement?.ParentCondition;
                int endCondCount = 0;

                if (conditionList.Count > 0)
                {
                    // Counts the "End step" conditions in the list so the last one cannot lose its
                    // only statement.
                    foreach (Condition condition in conditionList)
                    {
                        if (condition.ConditionLabel == "End step")
                            endCondCount++;
                    }
                }

                if (c == null)
                {
                    e.CanExecute = false;
                }
                else if ("Constant Current Charge".Equals(c.Parent?.ControlLabel) ||
                         "Constant Current Discharge".Equals(c.Parent?.ControlLabel))
                {
                    // Constant current charge and discharge steps allow any statement to be
                    // deleted.
                    e.CanExecute = true;
                }
                else if (endCondCount < 2 && c.ConditionLabel == "End step" && c.ConditionStatement.Count == 1)
                {
                    // Otherwise deletion is blocked only for the sole statement of an End step
                    // when fewer than two End steps exist. For example, one End step with one
                    // statement is disabled; give it a second statement, or add a second End step,
                    // and deletion is allowed.
                    e.CanExecute = false;
                }
                else
                {
                    e.CanExecute = true;
                }
            }
            catch (Exception ex)
            {
                // An exception leaves CanExecute at its default of false, so the command stays
                // disabled.
                LogService.WriteToErrorLog(GetType().ToString(), MethodBase.GetCurrentMethod().Name, ex.Message,
                    ex.StackTrace);
            }
        }

        private void DeleteAction_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                // This is the condition-level delete, based on the outer list's selected row.
                var c = ConditionsLB?.SelectedItem as Condition;
                int endCondCount = 0;

                if (conditionList.Count > 0)
                {
                    foreach (Condition condition in conditionList)
                    {
                        if (condition.ConditionLabel == "End step")
                            endCondCount++;
                    }
                }

                // Constant current and EIS steps allow any condition to be removed.
                if ("Constant Current Charge".Equals(c?.Parent?.ControlLabel) ||
                    "Constant Current Discharge".Equals(c?.Parent?.ControlLabel) ||
                    "EIS".Equals(c?.Parent?.ControlLabel))
                {
                    e.CanExecute = true;
                }
                else if (endCondCount < 2 && c?.ConditionLabel == "End step")
                {
                    e.CanExecute = false;
                }
                else
                {
                    e.CanExecute = true;
                }
            }
            catch (Exception ex)
            {
                LogService.WriteToErrorLog(GetType().ToString(), MethodBase.GetCurrentMethod().Name, ex.Message,
                    ex.StackTrace);
            }
        }

        private void DeleteAction_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // The selected condition is removed only when the list really contains it.
                if ((ConditionsLB?.SelectedItem is Condition c) && conditionList != null && conditionList.Contains(c))
                {
                    conditionList.Remove(c);
                }
            }
            catch (Exception ex)
            {
                LogService.WriteToErrorLog(GetType().ToString(), MethodBase.GetCurrentMethod().Name, ex.Message,
                    ex.StackTrace);
            }
        }

        private void DeleteCondition_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Finds the selected statement by reference in every condition.
                for (int i = 0; i < conditionList.Count; i++)
                {
                    for (int j = 0; j < conditionList[i].ConditionStatement.Count; j++)
                    {
                        if (conditionList[i].ConditionStatement[j] == selectedConditionStatement)
                        {
                            // If the condition has other statements only this one is removed, and
                            // the rest are told that IsFirstItem may have changed, so whatever
                            // binds to it updates once a new first statement exists.
                            if (conditionList[i].ConditionStatement.Count > 1)
                            {
                                conditionList[i].ConditionStatement.RemoveAt(j);
                                foreach (ConditionStatementControl csc in conditionList[i].ConditionStatement)
                                {
                                    csc.NotifyPropertyChanged("IsFirstItem");
                                }
                            }
                            else
                            {
                                // Removing a condition's last statement removes the whole
                                // condition, and the scan stops there because the outer indices
                                // have shifted.
                                conditionList.RemoveAt(i);
                                return;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogService.WriteToErrorLog(GetType().ToString(), MethodBase.GetCurrentMethod().Name, ex.Message,
                    ex.StackTrace);
            }
        }

        private void ConditionsLB_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Right-clicking selects and focuses the row under the pointer, so commands that read
            // ConditionsLB.SelectedItem act on that row.
            var lbItem = VisualUpwardSearch(e.OriginalSource as DependencyObject);
            if (lbItem != null)
            {
                lbItem.IsSelected = true;
                lbItem.Focus();
            }

            // Marking the event handled stops the list box's own right-button handling.
            e.Handled = true;
        }

        private void ConditionStatementsLB_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var lbItem = VisualUpwardSearch(e.OriginalSource as DependencyObject);
            if (lbItem != null)
            {
                // Statement rows are selected but not focused, which raises the selection handler
                // and sets selectedConditionStatement.
                lbItem.IsSelected = true;
            }
            e.Handled = true;
        }


        /// <summary>
        /// Searches between the mouse pointer and the nearest listbox item to select the item in the listbox
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static ListBoxItem VisualUpwardSearch(DependencyObject source)
        {
            // Climbs visual parents until a ListBoxItem or the root is reached; if the source is
            // itself a ListBoxItem it is returned unchanged.
            while (source != null && !(source is ListBoxItem))
                source = VisualTreeHelper.GetParent(source);

            return source as ListBoxItem; //returns null if cast fails
        }

        private void ConditionsLB_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The target offset is the current offset minus the wheel delta, so a delta of 120 at
            // offset 300 scrolls to 180.
            var currCondLBDelta = ControlConditions.ContentVerticalOffset - e.Delta;

            ControlConditions.ScrollToVerticalOffset(currCondLBDelta);

            // At a limit the viewer stays put, so the same target comes up twice: at offset 0 a
            // wheel-up gives -120 on two events in a row. From the second such event on, scrolling
            // is passed to the protocol's tabSV; the first is absorbed. Both branches mark the
            // event handled.
            if (this.prevConditionsLBDelta == currCondLBDelta)
            {
                parentProtocol.tabSV.ScrollToVerticalOffset(parentProtocol.tabSV.ContentVerticalOffset - e.Delta);
                e.Handled = true;
            }
            else
                e.Handled = true;

            this.prevConditionsLBDelta = currCondLBDelta;
        }

        private void ConditionStatementsLB_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // This reuses the ControlConditions viewer with its own stored target, so the
            // statements list scrolls the same outer area.
            var currCondStatementLBDelta = ControlConditions.ContentVerticalOffset - e.Delta;

            ControlConditions.ScrollToVerticalOffset(currCondStatementLBDelta);

            if (this.prevConditionStatementsLBDelta == currCondStatementLBDelta)
            {
                parentProtocol.tabSV.ScrollToVerticalOffset(parentProtocol.tabSV.ContentVerticalOffset - e.Delta);
                e.Handled = true;
            }

            else
                e.Handled = true;

            this.prevConditionStatementsLBDelta = currCondStatementLBDelta;
        }

        private void DragBar_MouseEnter(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.Hand;
        }

        private void DragBar_MouseLeave(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.Arrow;
        }

        private void leftSideStatementCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            // An empty selection is reset to the first entry, so the box never stays blank.
            if (comboBox.SelectedIndex < 0) comboBox.SelectedIndex = 0;
            // get datacontext for combobox, which should be ConditionStatementControl
            var viewModel = comboBox.DataContext as ConditionStatementControl;

            if (viewModel == null)
            {
                return;
            }

            //inform user of cumulative capacity values
            if ((viewModel.LeftSideCondition == "Cumulative Capacity" ||
                 viewModel.LeftSideCondition == "(%) Cumulative Capacity") && comboBox.SelectionBoxItem != null)
            {
                if (SettingsModel.LoadedSettings.ShowCumulativeCapacityReminder)
                {
                    var showAgain = DialogUtils.ShowDoNotShowAgainErrorDialog(
                        "Tip: Cumulative Capacity is positive for charge, and negative for discharge.",
                        null);
                    SettingsModel.LoadedSettings.SetShowCumulativeCapacityReminder(!showAgain);
                }
            }

            //inform user of zero end condition capabilities
            if (viewModel.LeftSideCondition == "Zero (0)" && comboBox.SelectionBoxItem != null)
            {
                if (SettingsModel.LoadedSettings.ShowZeroEndConditionTooltip)
                {
                    var showAgain = DialogUtils.ShowDoNotShowAgainErrorDialog(
                        @"Tip: The Zero type end condition can be used to create more complex end conditions using custom variables. Please see Help -> How to use custom variables for detailed information and examples.",
                        null);
                    SettingsModel.LoadedSettings.SetShowZeroEndCondition(!showAgain);
                }
            }

            // Every left-side change, including the forced reset to the first entry, marks the
            // protocol as changed.
            parentProtocol.NotifyParent();
        }

        private void operationStatementCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            if (comboBox.SelectedIndex < 0) comboBox.SelectedIndex = 0;
            // The protocol is marked changed before the DataContext check, so it happens even when
            // the row is not a statement.
            parentProtocol.NotifyParent();
            // get datacontext for combobox, which should be ConditionStatementControl
            var viewModel = comboBox.DataContext as ConditionStatementControl;

            if (viewModel == null)
            {
                return;
            }

            //inform user of step capacity values
            if ((viewModel.LeftSideCondition == "Step Capacity" ||
                 viewModel.LeftSideCondition == "(%) Step Capacity") && viewModel.ConditionOperator == "<")
            {
                // The step capacity "<" tip is also throttled by a time stamp shared through
                // MainWindow: shown at 10:00:00, a new trigger at 10:00:20 is skipped because only
                // 20 seconds have passed, while one at 10:00:31 shows it again.
                if (SettingsModel.LoadedSettings.ShowStepCapacityNoNegativesReminder &&
                    DateTime.Now.Subtract(MainWindow.DateTimeLessThanTipLastShowed).TotalSeconds > 30)
                {
                    var showAgain =
                        DialogUtils.ShowDoNotShowAgainErrorDialog(
                            "Tip: Step Capacity is always positive and starts at 0 for each test step.\r\nThe '<' operator is a special use case, it requires 'AND' conditions to not trigger immediately.",
                            null);
                    SettingsModel.LoadedSettings.SetShowStepCapacityNoNegativesReminder(!showAgain);

                    MainWindow.DateTimeLessThanTipLastShowed = DateTime.Now;
                }
            }
        }

        private void unitsStatementCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            // The protocol is marked changed only when the text in the selection box is non-empty
            // and differs from the selected item's text; an empty selection box never counts as an
            // edit.
            if (comboBox.SelectionBoxItem != null && comboBox.SelectedItem != null &&
                !String.IsNullOrEmpty(comboBox.SelectionBoxItem.ToString()) &&
                !comboBox.SelectionBoxItem.ToString().Equals(comboBox.SelectedItem.ToString()))
            {
                parentProtocol.NotifyParent();
            }
        }


        private void ConditionLabelCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            var condition = comboBox.DataContext as Condition;
            // An empty box text ends the handler before any label logic runs.
            if (comboBox.Text == "")
            {
                return;
            }

            // If the box shows an end-step type and no condition in the list is labelled "End
            // step", this condition is set to "End step" and the handler stops, skipping the
            // statement rebuild below.
            if (HelperMethods.IsEndStepType(comboBox.Text))
            {
                bool hasEndStep = false;
                foreach (Condition t in conditionList)
                {
                    if (t.ConditionLabel == "End step")
                    {
                        hasEndStep = true;
                    }
                }

                if (hasEndStep == false)
                {
                    condition.ConditionLabel = "End step";
                    return;
                }
            }

            // The box's text is compared with the bound ConditionLabel. Only when they differ are
            // the statements replaced, and the replacement is chosen from ConditionLabel, not from
            // the box's text; labels not matched below keep their existing statements.
            if (comboBox.Text != condition.ConditionLabel)
            {
                if (HelperMethods.IsEndStepType(condition.ConditionLabel))
                {
                    // End-step types get one "step time" statement whose operator choices are cut
                    // down to ">".
                    var csc = new ConditionStatementControl(condition)
                        {LeftSideCondition = "step time"};
                    csc.OperationComboBoxValues.Clear();
                    csc.OperationComboBoxValues.Add(">");
                    condition.ConditionStatement = new ObservableCollection<ConditionStatementControl>() {csc};
                }
                else if (condition.ConditionLabel == "Save data")
                { 
                    //save data condition should default to deltaT
                    condition.ConditionStatement = new ObservableCollection<ConditionStatementControl>()
                    {
                        new ConditionStatementControl(condition) {LeftSideCondition = "Δt"}
                    };
                }
                else if (condition.ConditionLabel == "Update Variable")
                {
                    // "Update Variable" conditions start with one "Step Capacity" statement,
                    // replacing any earlier statements.
                    condition.ConditionStatement = new ObservableCollection<ConditionStatementControl>()
                    {
                        new ConditionStatementControl(condition) {LeftSideCondition = "Step Capacity"}
                    };
                }
            }
        }

        public void Conditions_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // ConditionsMaxHeight has no setter, so it is raised by hand for bindings to read the
            // new value.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ConditionsMaxHeight"));
        }

     
        private void EISCB_Loaded(object sender, RoutedEventArgs e)
        {
            var combobox = sender as ComboBox;
            // The EIS model list is filled from HelperMethods when the box loads; a sender that is
            // not a ComboBox is ignored.
            if (combobox == null)
            {
                return;
            }

            combobox.ItemsSource = HelperMethods.GetAllGamryEISModels();
        }

        /// <summary>
        /// Opens the EISConfigureBtn window for configuring parameterized EIS tests
        /// </summary>
        private void EISConfigure_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog edits the step's EISModel through a view model built from it, and it
                // shows only the OK and Close buttons; failures are logged.
                var eisModelView = new GamryEISModelView(protocolControlPanel.EISModel);
                var dialog = new ModernDialog
                {
                    Content = eisModelView,
                    Height = 850,
                };
                dialog.Buttons = new Button[] {dialog.OkButton, dialog.CloseButton};
                dialog.ShowDialog();
            }
            catch (Exception ex)
            {
                LogService.WriteToErrorLog(GetType().ToString(), MethodBase.GetCurrentMethod().Name, ex.Message,
                    ex.StackTrace);
            }
        }
    }
}
