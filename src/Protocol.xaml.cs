/*
 * Edits one protocol in a WPF user control: a tree of ControlList steps in TreeControlList, where
 * loops keep their children in ChildControlList and steps are found by ProtocolId. Command and
 * mouse handlers add, change, copy, paste, delete, drag and wrap steps into loops. After each
 * change they renumber the steps, resync tree selection with SelectedElements, and rebuild the
 * selected step's limit sliders and trip-conditions panel. Undo works on deep-copied snapshots:
 * lastState is compared with the live tree, pushed onto UndoStack when they differ, and moved
 * between the stacks by undo and redo. A step clipboard and the current protocol are shared across
 * instances through static members of MainWindow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using BrinoRix.Model;
using System.Windows.Threading;
using BrinoRix.ViewModel;
using FirstFloor.ModernUI.Windows.Controls;
using BrinoRix.Services;
using System.ComponentModel;
using BrinoRix.Utilities;
using System.Diagnostics;

namespace BrinoRix
{
    /// <summary>
    /// Interaction logic for Protocol.xaml
    /// </summary>
    [Serializable()]
    public partial class Protocol : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Window-relative mouse position of the last plain press on a step row, recorded by
        /// ProtocolPanel_MouseDown. DragBar_MouseMove starts a drag only once the pointer has moved
        /// past the system drag distance from here.
        /// </summary>
        private Point startPoint;
        /// <summary>
        /// Earlier tree snapshots, newest on top. CreateUndoObjectFromTimer pushes the previous
        /// lastState here and trims the stack to 15 entries, and RedoLastChange pushes onto it too.
        /// The trim swaps in a new Stack instance, so other code should not keep the old reference.
        /// </summary>
        public Stack<UndoObj> UndoStack = null;
        /// <summary>
        /// Snapshots undone by UndoLastChange, newest on top. It is cleared as soon as
        /// CreateUndoObjectFromTimer records a new change, so a redo can only directly follow an
        /// undo.
        /// </summary>
        public Stack<UndoObj> RedoStack = null;
        /// <summary>
        /// Default step list that includes loop entries, rebuilt from ControlPanelService in the
        /// constructor and in ReloadDefaultLists.
        /// </summary>
        public ObservableCollection<ControlList> defaultListOfControls = null;
        /// <summary>
        /// Copies of the loaded configuration's steps. Element 0 is the step added by
        /// addbutton_Click, and by Delete_Executed when the tree empties. GetDefaultProtocolLimits
        /// looks up default limits here by label. The add and change dialogs briefly put a loop
        /// entry at the front and an Increment Cycle Counter entry at the end, and remove both when
        /// the dialog closes.
        /// </summary>
        public ObservableCollection<ControlList> defaultListOfControlsNoLoop = null;
        /// <summary>
        /// Source of the ProtocolId values for the loop, and for its copied children, created by
        /// InsertIntoLoop_Executed.
        /// </summary>
        public Random UniqueId = null;
        /// <summary>
        /// Deep copy of the tree as last recorded, with its selection and saved flag; null until
        /// UpdateLastState first runs. It is the baseline the timer compares against. It is also
        /// the entry pushed onto a stack by a new change, an undo or a redo.
        /// </summary>
        public UndoObj lastState = null;
        ProtocolControlViewModel protocolControlViewModel;
        ProtocolControlDragHandler protocolControlDragHandler;
        public List<ControlList> selectedList;
        public ListBox listBox;
        public ListBox currentListBox;

        /// <summary>
        /// Running counter for SetLineNumbers. UpdateLineNumbers resets it to 1 only after
        /// numbering. SetLineNumbers called on its own therefore leaves it advanced, and the next
        /// pass starts from there.
        /// </summary>
        private int lineNumCount = 1;
        public bool saved = true;

        /// <summary>
        /// Loop count the box held just before the last accepted keystroke. LoopBox_TextChanged
        /// puts it back when the text grows past GlobalData.LoopMax.
        /// </summary>
        private int preivousLoopNumber = 0;

        public event PropertyChangedEventHandler PropertyChanged;

        public string FileName = "";
        public string FilePath = "";

        /// <summary>
        /// Unlike the other properties here, the setter has no equality guard. Every assignment,
        /// even of the same value, pushes the flag to the window header through
        /// MainWindow.INSTANCE.UpdateHeaderIsSaved.
        /// </summary>
        public bool Saved
        {
            get { return saved; }
            set
            {
                saved = value;
                MainWindow.INSTANCE.UpdateHeaderIsSaved(value, this);
            }
        }

        /// <summary>
        /// Raised by NotifyParent after a recorded undo step, a deletion and a loop insertion;
        /// nothing happens when no handler is attached.
        /// </summary>
        public event NotifyParentDelegate NotifyParentEvent;

        public void NotifyParent()
        {
            if (NotifyParentEvent != null) NotifyParentEvent();
        }

        /// <summary>
        /// Stays "Default Configuration" only until the constructor copies the loaded
        /// configuration's SaveName.
        /// </summary>
        private string configurationName = "Default Configuration";
        public string ConfigurationName
        {
            get { return configurationName; }
            set
            {
                if (value == configurationName) return;
                configurationName = value;
                NotifyPropertyChanged("ConfigurationName");
            }
        }

        private ControlList selected;
        /// <summary>
        /// The step whose limits and details are on display. A changed value moves that step's
        /// sliders into the panels through SetDisplayLimits. Setting null while SelectedElements
        /// has items makes SetDisplayLimits fall back to the first of them.
        /// </summary>
        public ControlList Selected
        {
            get { return selected; }
            set
            {
                if (value == selected) return;
                selected = value;
                NotifyPropertyChanged("Selected");
                SetDisplayLimits();

            }
        }

        /// <summary>
        /// Caption switched to "Use Defaults" when the override-all check box is checked, and back
        /// to "Override All" when it is unchecked.
        /// </summary>
        private string overrideAllText = "Override All";

        public string OverrideAllText
        {
            get { return overrideAllText; }
            set
            {
                if (value == overrideAllText) return;
                overrideAllText = value;
                NotifyPropertyChanged("OverrideAllText");
            }
        }


        /// <summary>
        /// The four tool-tip captions are filled from GlobalData in the constructor. Like the other
        /// string properties, each setter raises PropertyChanged only when the value actually
        /// differs.
        /// </summary>
        private string addToolTipLabel;
        public string AddToolTipLabel
        {
            get { return addToolTipLabel; }
            set
            {
                if (value == addToolTipLabel) return;
                addToolTipLabel = value;
                NotifyPropertyChanged("AddToolTipLabel");
            }
        }

        private string resetStepLimitsToolTipLabel;
        public string ResetStepLimitsToolTipLabel
        {
            get { return resetStepLimitsToolTipLabel; }
            set
            {
                if (value == resetStepLimitsToolTipLabel) return;
                resetStepLimitsToolTipLabel = value;
                NotifyPropertyChanged("ResetStepLimitsToolTipLabel");
            }
        }

        private string editToolTipLabel;
        public string EditToolTipLabel
        {
            get { return editToolTipLabel; }
            set
            {
                if (value == editToolTipLabel) return;
                editToolTipLabel = value;
                NotifyPropertyChanged("EditToolTipLabel");
            }
        }


        private string deleteToolTipLabel;
        public string DeleteToolTipLabel
        {
            get { return deleteToolTipLabel; }
            set
            {
                if (value == deleteToolTipLabel) return;
                deleteToolTipLabel = value;
                NotifyPropertyChanged("DeleteToolTipLabel");
            }
        }

        /// <summary>
        /// ControlName and ControlDesc show the label and description of the step whose conditions
        /// are on display; addCondition and changeCondition write both.
        /// </summary>
        private string controlName;
        public string ControlName
        {
            get { return controlName; }
            set
            {
                if (value == controlName) return;
                controlName = value;
                NotifyPropertyChanged("ControlName");
            }
        }

        private string controlDesc;
        public string ControlDesc
        {
            get { return controlDesc; }
            set
            {
                if (value == controlDesc) return;
                controlDesc = value;
                NotifyPropertyChanged("ControlDesc");
            }
        }


        /// <summary>
        /// Root level of the step tree, bound from XAML since DataContext is this control.
        /// Replacing the collection raises a notification, but the code here edits it in place.
        /// redoBindings, for example, clears and refills it instead of swapping it.
        /// </summary>
        private ObservableCollection<ControlList> treeControlList = new ObservableCollection<ControlList>();
        public ObservableCollection<ControlList> TreeControlList
        {
            get { return treeControlList; }
            set
            {
                if (value == treeControlList) return;
                treeControlList = value;
                NotifyPropertyChanged("TreeControlList");
            }
        }

        /// <summary>
        /// Steps picked in the tree, possibly from several levels. The getter is read-only, and
        /// this file never adds to it directly: it clears it and changes membership by calling
        /// SetIsSelected on tree containers.
        /// </summary>
        private ObservableCollection<ControlList> selectedElements = new ObservableCollection<ControlList>();
        public ObservableCollection<ControlList> SelectedElements
        {
            get { return selectedElements; }
        }

        /// <summary>
        /// Callers here always pass the property name; the CallerMemberName default only fills it
        /// in when called from inside a property.
        /// </summary>
        public void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Tracks the control's height less 140, never below 500. At ActualHeight 800 it is 660; at
        /// 600 it is 500, because 460 is under the floor. Being computed, it only refreshes through
        /// the notification Protocol_SizeChanged raises.
        /// </summary>
        public double ProtocolMaxHeight
        {
            get { return Math.Max(500, ActualHeight - 140); }
        }

        /// <summary>
        /// The labels, stacks and default lists that the bindings read are all set up before
        /// InitializeComponent. DataContext is set just before it, so the XAML bindings resolve
        /// against this instance from the start.
        /// </summary>
        public Protocol()
        {

            AddToolTipLabel = GlobalData.AddProtocolToolTipLabel;
            EditToolTipLabel = GlobalData.EditProtocolToolTipLabel;
            DeleteToolTipLabel = GlobalData.DeleteProtocolToolTipLabel;
            ResetStepLimitsToolTipLabel = GlobalData.ResetStepLimitsToolTipLabel;

            FileName = "";
            UniqueId = new Random();
            UndoStack = new Stack<UndoObj>();
            RedoStack = new Stack<UndoObj>();
            defaultListOfControlsNoLoop = new ObservableCollection<ControlList>();
            defaultListOfControls = new ObservableCollection<ControlList>(ControlPanelService.SetDefaultControlPanelWithLoops());
            // If the loaded configuration has no control panels, defaultListOfControlsNoLoop stays
            // empty. addbutton_Click then does nothing, and Delete_Executed cannot refill an
            // emptied tree.
            var conf = ConfigurationService.INSTANCE.LoadedConfiguration;
            ConfigurationName = conf.SaveName;
            var controls = conf.ControlPanels;
            if (controls != null && controls.Count > 0)
            {
                defaultListOfControlsNoLoop.Clear();
                foreach (ControlList c in controls)
                {
                    // Adds c.copy(false) rather than c, so the list does not hold the
                    // configuration's own step objects.
                    defaultListOfControlsNoLoop.Add(c.copy(false));
                }
            }
            protocolControlViewModel = new ProtocolControlViewModel();
            protocolControlDragHandler = new ProtocolControlDragHandler();
            // Both helpers get a back-reference to this control so they can work on its tree.
            protocolControlViewModel.parentProtocol = this;
            protocolControlDragHandler.parentProtocol = this;
            DataContext = this;
            InitializeComponent();
            // TreeList exists only after InitializeComponent, so the drop handler can only be
            // attached here; drops on the tree go to the drag handler.
            TreeList.Drop += protocolControlDragHandler.Drop;
            SizeChanged += Protocol_SizeChanged;
        }

        /// <summary>
        /// Builds both lists into locals and assigns the fields only at the end. An exception while
        /// reading the configuration therefore leaves the previous lists in place, though
        /// ConfigurationName may already have changed. The fields are replaced, not cleared, so
        /// code still holding the old collections keeps their old contents.
        /// </summary>
        public void ReloadDefaultLists()
        {
            try
            {
                var withLoop = new ObservableCollection<ControlList>((ControlPanelService.SetDefaultControlPanelWithLoops()));
                var noLoop = new ObservableCollection<ControlList>();

                var conf = ConfigurationService.INSTANCE.LoadedConfiguration;
                ConfigurationName = conf.SaveName;
                var controls = conf.ControlPanels;
                if (controls != null && controls.Count > 0)
                {
                    foreach (ControlList c in controls)
                    {
                        noLoop.Add(c.copy(false));
                    }
                }
                defaultListOfControls = withLoop;
                defaultListOfControlsNoLoop = noLoop;
            }catch(Exception e)
            {
                LogService.WriteToErrorLog(GetType().ToString(), "ReloadDefaultLists", "Error reloading default lists: " + e.Message, e.StackTrace);
            }
        }

        /// <summary>
        /// Shows the three sliders owned by the selected step's SLimitData in the voltage, current
        /// and temperature panels. A step without limit data first gets a step-type copy of the
        /// defaults for its label. Steps that still have none leave all three panels empty.
        /// </summary>
        public void SetDisplayLimits()
        {
            try
            {
                if (Selected == null)
                {
                    if (SelectedElements != null && SelectedElements.Count > 0)
                        Selected = SelectedElements.First();
                    else return;
                }
                if (Selected.SLimitData == null)
                {
                    // Limits are fetched lazily, by label, from defaultListOfControlsNoLoop, so a
                    // label missing from the loaded configuration yields null here.
                    Selected.SLimitData = GetDefaultProtocolLimits(selected.ControlLabel);
                }

                if (Selected.SLimitData == null)
                {
                    // Loop and Increment Cycle Counter steps are expected to have no limits. Any
                    // other label without defaults is logged and reported to the user, and then
                    // the panels are cleared.
                    switch (Selected.ControlLabel)
                    {
                        case "Increment Cycle Counter":
                        case "Repeat steps":
                            //No step limits for these control types
                            break;
                        default:
                            LogService.WriteToErrorLog(GetType().ToString(), "SetDisplayLimits", "Unable to fetch default protocol limits for " + Selected.ControlLabel, string.Empty);
                            DialogUtils.showModernErrorDialog("Exception occured. Please contact VALTELIN for further assistance.");
                            break;
                    }
                    VoltageOperationLimitSlider.Children.Clear();
                    CurrentOperationLimitSlider.Children.Clear();
                    TempOperationLimitSlider.Children.Clear();
                    return;
                }
            
                //remove slider from initiallly created rectangleslider
                StackPanel panel = Selected.SLimitData.VoltageSlider.Parent as StackPanel;
                // A WPF element can belong to only one panel at a time. Each slider is therefore
                // first detached from whatever StackPanel holds it, whether its first panel or the
                // display panel it was last shown in, before being added here.
                if (panel != null) panel.Children.Clear();

                VoltageOperationLimitSlider.Children.Clear();
                // From here on, any change on the slider revalidates the selected step.
                Selected.SLimitData.VoltageSlider.PropertyChanged += VoltageSlider_PropertyChanged;
                VoltageOperationLimitSlider.Children.Add(Selected.SLimitData.VoltageSlider);

                //remove slider from initiallly created rectangleslider
                panel = Selected.SLimitData.CurrentSlider.Parent as StackPanel;
                if (panel != null) panel.Children.Clear();

                CurrentOperationLimitSlider.Children.Clear();
                Selected.SLimitData.CurrentSlider.PropertyChanged += CurrentSlider_PropertyChanged;
                CurrentOperationLimitSlider.Children.Add(Selected.SLimitData.CurrentSlider);

                //remove slider from initiallly created rectangleslider
                panel = Selected.SLimitData.TempSlider.Parent as StackPanel;
                if (panel != null) panel.Children.Clear();

                TempOperationLimitSlider.Children.Clear();
                Selected.SLimitData.TempSlider.PropertyChanged += TempSlider_PropertyChanged;
                TempOperationLimitSlider.Children.Add(Selected.SLimitData.TempSlider);
                // Revalidates once straight away so the step's state matches the limits now shown.
                HelperMethods.RevalidateControlList(Selected);

            }
            catch (Exception e)
            {
                LogService.WriteToErrorLog(this.GetType().ToString(), "SetDisplayLimits", "Exception occured while trying to set display limits. Error message:" + e.Message, e.StackTrace);
            }
        }

        /// <summary>
        /// Each of the three slider handlers revalidates whichever step is selected at the moment
        /// the slider raises its change.
        /// </summary>
        public void VoltageSlider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            HelperMethods.RevalidateControlList(Selected);
        }

        public void CurrentSlider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            HelperMethods.RevalidateControlList(Selected);
        }

        public void TempSlider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            HelperMethods.RevalidateControlList(Selected);
        }

        /// <summary>
        /// Numbers every step depth first, a loop before its children: for [A, Loop L {B, C}, D]
        /// the numbers are A=1, L=2, B=3, C=4, D=5. The counter is reset afterwards so the next
        /// call starts at 1 again.
        /// </summary>
        public void UpdateLineNumbers()
        {
            SetLineNumbers(TreeControlList);
            lineNumCount = 1;
        }

        public void SetLineNumbers(ObservableCollection<ControlList> cList)
        {
            foreach (ControlList control in cList)
            {
                // The post-increment hands out the current value and then advances, so numbering
                // runs on without gaps across nesting levels.
                control.LineNumber = lineNumCount++;
                if (control.ChildControlList != null && control.ChildControlList.Count > 0)
                {
                    SetLineNumbers(control.ChildControlList);
                }
            }
        }

        /// <summary>
        /// Create a deltaChange Undo if there is a difference between the last saved list and the active tree collection
        /// Toggles Saved setting within undo object to false to reflect unsaved changes
        /// </summary>
        public void CreateUndoObjectFromTimer()
        {
            // The first call only captures a baseline. Comparing it with an unchanged tree then
            // finds no difference, so nothing is pushed.
            try
            {
                if (lastState == null)
                {
                    UpdateLastState();
                }
                //Change has been made, Undo must be on, and Saved needs to reflect in Undo/Redo Objects
                if (MainWindow.UndoOn)
                {
                    //Add last state if there is a difference.
                    if (TreeControlList != null && lastState != null)
                    {
                        // A difference means the tree changed since the last snapshot. The old
                        // snapshot becomes the newest undo entry, and any redo history is dropped.
                        if (!checkColletionsEqual(TreeControlList, lastState.ProtocolList))
                        {
                            RedoStack.Clear();
                            UndoStack.Push(lastState);
                            if (UndoStack.Count > 15)
                            {
                                // Stack.ToArray lists newest first, and Take(15) keeps the 15
                                // newest. Reverse puts the oldest first, because the Stack
                                // constructor pushes in enumeration order and so leaves the newest
                                // back on top. With 16 entries, only the oldest is dropped.
                                IEnumerable<UndoObj> stack = UndoStack.ToArray().Take(15).Reverse();
                                UndoStack = new Stack<UndoObj>(stack);
                            }
                            Saved = false;
                            // The new state, captured after Saved is set to false, becomes the
                            // baseline for the next comparison.
                            UpdateLastState();
                            NotifyParent();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogService.WriteToErrorLog(GetType().ToString(), "CreateUndoObjectFromTimer", "Error creating undo object: " + e.Message, e.StackTrace);

                //If there was an error, we need to update the last state never the less
                try
                {
                    UpdateLastState();
                }
                catch { }
            }
        }

        /// <summary>
        /// Records a deep copy (copy(true)) of each root step, together with the selected step and
        /// the current Saved flag. Undo and redo later reselect that step by looking up its
        /// ProtocolId in the rebuilt tree.
        /// </summary>
        public void UpdateLastState()
        {
            try
            {
                UndoObj tempUndoContainer = new UndoObj();
                ObservableCollection<ControlList> tempList = new ObservableCollection<ControlList>();
                foreach (ControlList t in TreeControlList)
                {
                    tempList.Add(t.copy(true));
                }
                tempUndoContainer.ProtocolList = tempList;
                // The first multi-selected step wins over Selected. With neither, the snapshot
                // carries no selection, and undoing to it restores neither the selection nor the
                // Saved flag.
                if (SelectedElements != null && SelectedElements.Count >= 1)
                {
                    tempUndoContainer.SelectedProtocol = SelectedElements.First().copy(true);
                }
                else if (Selected != null)
                {
                    tempUndoContainer.SelectedProtocol = Selected.copy(true);
                }
                // Kept so that undoing or redoing back to this state can restore whether it
                // counted as saved.
                tempUndoContainer.saved = Saved;
                lastState = tempUndoContainer;
            }
            catch (Exception e)
            {
                LogService.WriteToErrorLog(GetType().ToString(), "UpdateLastState", "Error updating last state: " + e.Message, e.StackTrace);
            }
        }

        /// <summary>
        /// Compares position by position. Loops are compared by their count and children; other steps
        /// are compared by IsEqualTo. Any exception counts as "not equal", so a failing comparison
        /// leads to an undo entry being pushed.
        /// </summary>
        private bool checkColletionsEqual(ObservableCollection<ControlList> aObserv, ObservableCollection<ControlList> bObserv)
        {
            try
            {
                // Arrays are compared position by position, so the same steps in another order
                // count as a change: [A, B] against [B, A] differs at index 0.
                ControlList[] aArray = aObserv.ToArray();
                ControlList[] bArray = bObserv.ToArray();
                if (aArray.Length != bArray.Length)
                { return false; }
                else
                {
                    for (int i = 0; i < aArray.Length; i++)
                    {
                        if (aArray[i].IsLoop != bArray[i].IsLoop)
                        { return false; }
                        if (aArray[i].IsLoop)
                        {
                            // For loops only the Loop count and the children are compared; other
                            // fields of a loop step are not looked at.
                            if (aArray[i].Loop != bArray[i].Loop || !checkColletionsEqual(aArray[i].ChildControlList, bArray[i].ChildControlList))
                            {
                                return false;
                            }
                        }
                        else
                        {
                            if (!aArray[i].IsEqualTo(bArray[i]))
                            {
                                return false;
                            }
                        }
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                LogService.WriteToErrorLog(GetType().ToString(), "checkColletionsEqual", "Error comparing collections: " + e.Message, e.StackTrace);
                return false;
            }
        }



        /// <summary>
        /// With a step above, the new step goes directly after that step, wherever it sits in the
        /// tree, including inside a loop. Otherwise it is appended to cp. The new step is returned
        /// either way, even when no step matched and nothing was inserted.
        /// </summary>
        private ControlList addProtocolControl(ObservableCollection<ControlList> cp, ControlList newProtocolStep, ControlList protocolStepAbove = null)
        {
            if (protocolStepAbove != null)
            {
                InsertAtSelectedPos(cp, newProtocolStep, protocolStepAbove, 1);
            }
            else cp.Add(newProtocolStep);
            return newProtocolStep;
        }

        /// <summary>
        /// Copy is available whenever at least one step is selected.
        /// </summary>
        public void CopyBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                ControlList protocolSender = sender as ControlList;
                if (SelectedElements != null && SelectedElements.Count > 0)
                {
                    e.CanExecute = true;
                }
                else
                    e.CanExecute = false;
            }
            catch (Exception ex)
            {
                LogService.WriteToErrorLog(this.GetType().ToString(), "CopyBinding_CanExecute", ex.Message, ex.StackTrace);
            }
        }

        public void CopyBinding_Executed(object sender, RoutedEventArgs e)
        {
            try
            {
                if (SelectedElements != null)
                {
                    // The previous clipboard is replaced, not added to.
                    MainWindow.ProtocolControlPanelCopied = new List<ControlList>();
                    // Walks the tree rather than SelectedElements, so the clipboard keeps tree
                    // order whatever order the steps were picked in.
                    getSelectedForCopy(TreeControlList);
                }
                else
                {
                    List<ControlList> selectedControl = new List<ControlList>();
                    selectedControl.Add((TreeList.SelectedItem as ControlList).copy(false));
                    MainWindow.ProtocolControlPanelCopied = selectedControl;
                }
            }
            catch (Exception ex)
            {
                LogService.WriteToErrorLog(this.GetType().ToString(), "CopyBinding_Executed", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// A selected loop is copied whole and its children are not visited. Choosing a loop and
        /// one of its children therefore copies that child only once, inside the loop. Unselected
        /// loops are searched for selected children.
        /// </summary>
        public void getSelectedForCopy(ObservableCollection<ControlList> list)
        {
            foreach (ControlList conList in list)
            {
                if (SelectedElements.Contains(conList))
                {
                    MainWindow.ProtocolControlPanelCopied.Add(conList.copy(false));
                    continue;
                }
                else if (conList.ChildControlList != null && conList.ChildControlList.Count > 0)
                {
                    getSelectedForCopy(conList.ChildControlList);
                }
            }
        }

        /// <summary>
        /// The clipboard lives on MainWindow, so steps copied in one protocol can be pasted into
        /// another.
        /// </summary>
        public void PasteBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                if (MainWindow.ProtocolControlPanelCopied != null && MainWindow.ProtocolControlPanelCopied.Count > 0)
                {
                    e.CanExecute = true;
                }
                else
                    e.CanExecute = false;
            }
            catch (Exception ex)
            {
                LogService.WriteToErrorLog(this.GetType().ToString(), "PasteBinding_CanExecute", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Pastes below the first selected step; PasteBeforeBinding_Executed passes 0 to paste
        /// above it instead.
        /// </summary>
        public void PasteBinding_Executed(object sender, RoutedEventArgs e)
        {
            try
            {
                PasteControl(1);
            }
            catch (Exception ex)
            {
                LogService.WriteToErrorLog(this.GetType().ToString(), "PasteBinding_Executed", ex.Message, ex.StackTrace);
            }
        }

        public void PasteBeforeBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                if (MainWindow.ProtocolControlPanelCopied != null && MainWindow.ProtocolControlPanelCopied.Count > 0)
                {
                    e.CanExecute = true;
                }
                else
                    e.CanExecute = false;
            }
            catch (Exception ex)
            {
                LogService.WriteToErrorLog(this.GetType().ToString(), "PasteBeforeBinding_CanExecute", ex.Message, ex.StackTrace);
            }
        }

        public void PasteBeforeBinding_Executed(object sender, RoutedEventArgs e)
        {
            try
            {
                PasteControl(0);
            }
            catch (Exception ex)
            {
                LogService.WriteToErrorLog(this.GetType().ToString(), "PasteBeforeBinding_Executed", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Each clipboard step is inserted next to the same target, the first selected step.
        /// Pasting [A, B] above T inserts A then B before T, giving A, B, T. Below T, inserting in
        /// order would give T, B, A, so the clipboard is reversed first: B then A after T gives T,
        /// A, B. The second Reverse restores the clipboard's order for later pastes.
        /// </summary>
        public void PasteControl(int aboveOrBelow)
        {
            if (aboveOrBelow == 1)
            {
                MainWindow.ProtocolControlPanelCopied.Reverse();
            }
            foreach (ControlList protocolCopied in MainWindow.ProtocolControlPanelCopied)
            {
                // Pastes a copy rather than the clipboard object itself, so the same clipboard can
                // be pasted repeatedly.
                ControlList newProtocolPasted = protocolCopied.copy(false);
                if (newProtocolPasted == null)
                {
                    continue;
                }
                // With nothing selected, the steps go to the end of the root level. When the
                // target is not found, InsertAtSelectedPos adds nothing.
                if (SelectedElements != null && SelectedElements.Count > 0)
                {
                    InsertAtSelectedPos(TreeControlList, newProtocolPasted, SelectedElements.First(), aboveOrBelow);
                }
                else
                {
                    TreeControlList.Add(newProtocolPasted);
                }
            }
            if (aboveOrBelow == 1)
            {
                MainWindow.ProtocolControlPanelCopied.Reverse();
            }
            UpdateLineNumbers();
            MainWindow.selectedProtocol = this;
        }

        /// <summary>
        /// Changes the type of an existing step. The step comes from sender, else the last selected
        /// element, else the tree's selected item. It is then given the values of whatever the user
        /// picks in the step list dialog.
        /// </summary>
        public void onChangeButton_Click(ControlList sender)
        {
            ControlList selectedProtocol = sender;
            if (selectedProtocol == null && SelectedElements != null && SelectedElements.Count != 0)
            {
                selectedProtocol = SelectedElements.Last();
            }
            else if (selectedProtocol == null && TreeList.SelectedItem != null)
            {
                selectedProtocol = TreeList.SelectedItem as ControlList;
            }

            ControlList loopControl = new ControlList() { IsLoop = true, Loop = 2, ControlLabel = "Repeat steps", ControlDescription = GlobalData.LoopDesc };
            ControlList endLoopControl = new ControlList() { IsLoop = false, ControlLabel = "Increment Cycle Counter", ControlDescription = GlobalData.IncCycleCounterDesc };

            //insert the loop control at the beginning and the end loop control at the end of the list
            defaultListOfControlsNoLoop.Insert(0, loopControl);
            // Inserting at Count appends, so the dialog offers the loop first and Increment Cycle
            // Counter last. Both are removed again after the dialog, whether it was confirmed or
            // not.
            defaultListOfControlsNoLoop.Insert(defaultListOfControlsNoLoop.Count, endLoopControl);

            ProtocolList ss = new ProtocolList(defaultListOfControlsNoLoop);
            ModernDialog msgDiag = new ModernDialog
            {
                Content = ss,
            };
            msgDiag.Buttons = new[] { msgDiag.OkButton, msgDiag.CancelButton };
            
            ss.diag = msgDiag;
            msgDiag.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            msgDiag.ShowDialog();
            // Read after ShowDialog returns, since the dialog is modal.
            ControlList selectedGridControl = ss.SelectedItem;
            if (msgDiag.DialogResult.HasValue && msgDiag.DialogResult.Value && selectedGridControl != null)
            {
                // Choosing the step's current type changes no values; only the tool tips below are
                // shown.
                if (selectedProtocol.ControlLabel != selectedGridControl.ControlLabel)
                {
                    if (selectedGridControl.ControlLabel == "Repeat steps")
                    {
                        // With the loop entry at index 0, index 1 is the first configured step.
                        // For a configuration [Charge, Rest] the list is [Repeat steps, Charge,
                        // Rest, Increment Cycle Counter], so a new loop starts with one copy of
                        // Charge. With an empty configuration, index 1 is the Increment Cycle
                        // Counter entry.
                        ControlList loopChildControl = defaultListOfControlsNoLoop.ElementAt(1).copy(false);
                        selectedGridControl.ChildControlList = new ObservableCollection<ControlList>() { loopChildControl };
                    }
                    // The step object already in the tree takes the new values, so its place in
                    // the tree stays the same.
                    selectedProtocol.copyValues(selectedGridControl);
                    // After the values change, current and voltage are checked against their
                    // ranges, then sliders, conditions and line numbers are rebuilt. A new loop
                    // adds a child, which shifts the numbering.
                    ControlList.CheckCurrentRange(selectedProtocol, selectedProtocol.CurrentUnitSelected);
                    ControlList.CheckVoltageRange(selectedProtocol);
                    SetDisplayLimits();
                    addCondition(selectedProtocol);
                    UpdateLineNumbers();
                }
                HelperMethods.ShowSetTemperatureToolTipIfValid(selectedProtocol.ControlLabel);
                HelperMethods.ShowEISToolTipIfValid(selectedProtocol.ControlLabel);
            }
            defaultListOfControlsNoLoop.Remove(loopControl);
            defaultListOfControlsNoLoop.Remove(endLoopControl);
            MainWindow.selectedProtocol = this;
        }

        /// <summary>
        /// Works like onChangeButton_Click, but adds a copy of the picked step below the tree's
        /// selected item, or at the end of the root level when nothing is selected. It then makes
        /// the new row the only selection.
        /// </summary>
        public void addbuttonContext_Click(object sender, RoutedEventArgs e)
        {

            ControlList selected = TreeList.SelectedItem as ControlList;
            ControlList lasItemControl = selected;
            ControlList loopControl = new ControlList() { IsLoop = true, Loop = 2, ControlLabel = "Repeat steps", ControlDescription = GlobalData.LoopDesc };
            ControlList endLoopControl = new ControlList() { IsLoop = false, ControlLabel = "Increment Cycle Counter", ControlDescription = GlobalData.IncCycleCounterDesc };

            //insert the loop control at the beginning and the end loop control at the end of the list
            defaultListOfControlsNoLoop.Insert(0, loopControl);
            defaultListOfControlsNoLoop.Insert(defaultListOfControlsNoLoop.Count, endLoopControl);

            ProtocolList ss = new ProtocolList(defaultListOfControlsNoLoop);
            ModernDialog msgDiag = new ModernDialog
            {
                Content = ss,
            };
            msgDiag.Buttons = new[] { msgDiag.OkButton, msgDiag.CancelButton };
            ss.diag = msgDiag;
            msgDiag.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            msgDiag.ShowDialog();
            ControlList selectedGridControl = ss.SelectedItem;
            if (msgDiag.DialogResult.HasValue && msgDiag.DialogResult.Value && selectedGridControl != null)
            {
                if (selectedGridControl.ControlLabel == "Repeat steps")
                {
                    ControlList loopChildControl = defaultListOfControlsNoLoop.ElementAt(1).copy(false);
                    selectedGridControl.ChildControlList = new ObservableCollection<ControlList>() { loopChildControl };
                }
                // A copy of the picked step is added, not the dialog's own item.
                ControlList loadedPlanel = addProtocolControl(TreeControlList, selectedGridControl.copy(false), lasItemControl);
                UpdateLineNumbers();
                HelperMethods.ShowSetTemperatureToolTipIfValid(loadedPlanel.ControlLabel);
                HelperMethods.ShowEISToolTipIfValid(loadedPlanel.ControlLabel);
                TreeViewItem loadedGridItemContainer = FindTreeViewSelectedItemContainer(TreeList, loadedPlanel);
                // The new row's container may not exist yet; then the selection is left as it was.
                if (loadedGridItemContainer != null)
                {
                    DeSelectAllSelected();
                    TreeList.SetSelectedAndAnchor(loadedGridItemContainer as TreeViewItemExt, true);
                    loadedGridItemContainer.Focus();

                }

                MainWindow.selectedProtocol = this;
            }
            defaultListOfControlsNoLoop.Remove(loopControl);
            defaultListOfControlsNoLoop.Remove(endLoopControl);
        }

        /// <summary>
        /// Rebuilds the trip-conditions panel for one step. Ordinary steps get a ConditionsControl;
        /// loops and Increment Cycle Counter steps get a placeholder. It also shows the step's
        /// label and description.
        /// </summary>
        public void addCondition(ControlList protocolControl)
        {
            TripConditions.Children.Clear();
            if (!protocolControl.IsLoop && protocolControl.ControlLabel != "Increment Cycle Counter")
            {
                //First time creating Conditions Control for this control list
                //We will default select the last action that was applied to this Control
                ConditionsControl conditionsControl = new ConditionsControl(protocolControl, this, false);
                conditionsControl.parentProtocol = this;
                TripConditions.Children.Add(conditionsControl);
            }
            else
            {
                ConditionsControlPlaceHolder placeHolderControl = new ConditionsControlPlaceHolder();
                TripConditions.Children.Add(placeHolderControl);
            }

            if (protocolControl != null)
            {
                ControlDesc = protocolControl.ControlDescription;
                ControlName = protocolControl.ControlLabel;
            }
        }

        /// <summary>
        /// Children are cleaned first, so a loop emptied by that cleanup is removed in the same
        /// pass. For L1 {L2 {}}, L2 is removed, which empties L1, which is then removed too.
        /// </summary>
        public void CheckForEmptyLoopsAndDelete(ObservableCollection<ControlList> list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].IsLoop && list[i].ChildControlList.Count != 0)
                {
                    CheckForEmptyLoopsAndDelete(list[i].ChildControlList);
                }

                if (list[i].IsLoop && list[i].ChildControlList.Count == 0)
                {
                    list.RemoveAt(i);
                    // Stepping back after RemoveAt keeps the element that moved into slot i from
                    // being skipped.
                    i--;
                }
            }
        }

        /// <summary>
        /// Keys that count as keyboard navigation in MainList_SelectionChanged.
        /// </summary>
        private static readonly Key[] navigationKeys = { Key.Up, Key.Down, Key.Left, Key.Right, Key.Home, Key.End, Key.PageUp, Key.PageDown };

        /// <summary>
        /// Follows the tree's own selection: the newly selected item becomes Selected and its
        /// limits are shown. With no new item, the conditions panel shows the placeholder.
        /// </summary>
        private void MainList_SelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue != null)
            {
                if (TreeList != null && TreeList.SelectedItem != null)
                {
                    Selected = TreeList.SelectedItem as ControlList;
                    // Called again because the Selected setter only refreshes the sliders when the
                    // value actually changes.
                    SetDisplayLimits();
                    // A step reached with the keyboard replaces the multi-selection, as a plain
                    // click does. The tree keeps its new selection.
                    if (navigationKeys.Any(Keyboard.IsKeyDown) && !SelectedElements.Contains(Selected))
                    {
                        // Every previously picked step is deselected before the reached one is
                        // selected, so the multi-selection ends with just that step.
                        foreach (ControlList step in SelectedElements.ToList())
                        {
                            FindTreeViewSelectedItemContainer(TreeList, step).SetIsSelected(false);
                        }
                        FindTreeViewSelectedItemContainer(TreeList, Selected).SetIsSelected(true);
                    }
                }
            }
            else
            {
                TripConditions.Children.Clear();
                ConditionsControlPlaceHolder placeHolderControl = new ConditionsControlPlaceHolder();
                TripConditions.Children.Add(placeHolderControl);
            }
        }

        /// <summary>
        /// Inserts toInsert before OR after targetStep within stepList
        /// </summary>
        /// <param name="stepList"></param>
        /// <param name="toInsert"></param>
        /// <param name="targetStep"></param>
        /// <param name="aboveOrBelow"> 0 inserts above, 1 inserts below </param>
        /// <returns></returns>
        public bool InsertAtSelectedPos(ObservableCollection<ControlList> stepList, ControlList toInsert, ControlList targetStep, int aboveOrBelow = 0)
        {
            if (toInsert == null || targetStep == null || aboveOrBelow < 0 || aboveOrBelow > 1 || stepList == null || stepList.Count == 0)
            {
                // Empty lists are skipped, so nothing is ever inserted into an empty loop or an
                // empty root.
                return false;
            }

            // Search is depth first and the first match wins. The step goes into the same list as
            // the target, so a target inside a loop gets its new neighbour inside that loop. With
            // [A, L {B}], target B and aboveOrBelow 1, L's children become [B, X].
            foreach (ControlList step in stepList)
            {
                if (step.ProtocolId == targetStep.ProtocolId)
                {
                    if (aboveOrBelow == 0)
                    {
                        stepList.Insert(stepList.IndexOf(step), toInsert);                       
                    }
                    else
                    {
                        stepList.Insert(stepList.IndexOf(step) + 1, toInsert);
                    }
                    // Returning right after Insert stops the foreach before it moves on over the
                    // changed collection, which would throw.
                    return true;
                }
                else if (step.IsLoop)
                {
                    if (InsertAtSelectedPos(step.ChildControlList, toInsert, targetStep, aboveOrBelow)) return true;
                }

            }
            return false;
        }

        #region Find Visual Child
        /// <summary>
        /// Lazily yields visual descendants of type T, depth first. The search does not continue
        /// below a match, so a T nested inside another T is not yielded.
        /// </summary>
        public IEnumerable<T> FindVisualChildren<T>(DependencyObject obj) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is T)
                {
                    yield return (T)child;
                }
                else
                {
                    IEnumerable<T> childOfChild = FindVisualChildren<T>(child);
                    if (childOfChild != null)
                    {
                        foreach (T subchild in childOfChild)
                        {
                            yield return subchild;
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds the tree from a snapshot. Each step's voltage and current ranges are checked,
        /// then its copy(true) is added rather than the snapshot's own object, and the steps are
        /// renumbered.
        /// </summary>
        public void redoBindings(ObservableCollection<ControlList> protocolControlPanels)
        {
            // The selected steps leave the tree with it; the caller selects in the new tree.
            SelectedElements.Clear();
            TreeControlList.Clear();
            foreach (ControlList protocolControlStep in protocolControlPanels)
            {
                ControlList.CheckVoltageRange(protocolControlStep);
                ControlList.CheckCurrentRange(protocolControlStep, protocolControlStep.CurrentUnitSelected);
                addProtocolControl(TreeControlList, protocolControlStep.copy(true), null);
            }
            UpdateLineNumbers();
            MainWindow.selectedProtocol = this;
        }

        private void Delete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                if (SelectedElements != null && SelectedElements.Count > 0)
                {
                    e.CanExecute = true;
                }
                else
                {
                    e.CanExecute = false;
                }
            }
            catch (Exception ex)
            {
                LogService.WriteToErrorLog(this.GetType().ToString(), "Delete_CanExecute", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Deletes selected elements from the current protocol's tree panel and then refreshes/redraws the panel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Delete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Every selected step is removed wherever it sits, matched by ProtocolId; removing a
            // loop removes its children with it.
            try
            {
                if (SelectedElements == null || SelectedElements.Count == 0)
                {
                    return;
                }

                foreach (ControlList toRemove in SelectedElements)
                {
                    RemoveStep(TreeControlList, toRemove);
                }

                //Check for any loops that are empty
                CheckForEmptyLoopsAndDelete(TreeControlList);

                //We cannot have a protocol with no controls - add the default control list if tree list is empty
                if (TreeControlList.Count == 0)
                {
                    // A protocol may not end up empty, so the first default step is added back.
                    // Without defaults the tree stays empty and the case is logged.
                    if (defaultListOfControlsNoLoop != null && defaultListOfControlsNoLoop.Count > 0)
                    {
                        TreeControlList.Add(defaultListOfControlsNoLoop[0].copy(false));
                    }
                    else
                    {
                        LogService.WriteToErrorLog(this.GetType().ToString(), "Delete_Executed", "Could not add default step after deletion - defaultListOfControlsNoLoop is null or empty", string.Empty);
                    }
                }

                //Remove all selected elements from collection
                SelectedElements.Clear();
                //We need to make sure to reselect the first element in case something unselected all of our elements
                var selectedItemContainer = TreeList.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;
                // The first root row is selected again; if its container is not generated yet,
                // nothing is selected here.
                if (selectedItemContainer != null)
                {
                    selectedItemContainer.IsSelected = true;
                    TreeViewItem treeViewItem = FindTreeViewSelectedItemContainer(TreeList, TreeControlList.First());
                    if (treeViewItem != null)
                    {
                        TreeList.SetSelectedAndAnchor(treeViewItem as TreeViewItemExt, true);
                    }
                }
                NotifyParent();
                UpdateLineNumbers();
                // Builds the conditions panel from the first selected step; if no step is selected
                // by now, the panel is only cleared.
                changeCondition();
            }
            catch (Exception ex)
            {
                LogService.WriteToErrorLog(this.GetType().ToString(), "Delete_Executed", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Removes the first step, searching depth first, whose ProtocolId matches, and reports
        /// whether one was found.
        /// </summary>
        public bool RemoveStep(ObservableCollection<ControlList> listToRemoveFrom, ControlList stepToRemove)
        {
            if (stepToRemove == null || listToRemoveFrom == null || listToRemoveFrom.Count == 0)
            {
                return false;
            }
            foreach (ControlList step in listToRemoveFrom)
            {
                if (step.ProtocolId == stepToRemove.ProtocolId)
                {
                    listToRemoveFrom.Remove(step);
                    // Returning right after Remove stops the foreach before it advances over the
                    // modified collection.
                    return true;
                }
                else if (step.IsLoop)
                {
                    if (RemoveStep(step.ChildControlList, stepToRemove)) return true;
                }
            }
            return false;
        }



        /// <summary>
        /// Like addCondition, but for the first selected step, and it leaves the panel empty when
        /// nothing is selected.
        /// </summary>
        public void changeCondition()
        {
            TripConditions.Children.Clear();
            // selectedElements is the same collection as SelectedElements. Selected is only moved
            // for ordinary steps, so after picking a loop the sliders still show the previously
            // selected step.
            if (selectedElements != null && selectedElements.Count > 0 && selectedElements.First() != null)
            {
                if (!selectedElements.First().IsLoop && selectedElements.First().ControlLabel != "Increment Cycle Counter")
                {
                    //First time creating Conditions Control for this control list
                    //We will default select the last action that was applied to this Control
                    ConditionsControl conditionsControl = new ConditionsControl(selectedElements.First(), this, false);
                    TripConditions.Children.Add(conditionsControl);
                    Selected = SelectedElements.First();
                }
                else
                {
                    ConditionsControlPlaceHolder placeHolderControl = new ConditionsControlPlaceHolder();
                    TripConditions.Children.Add(placeHolderControl);

                }

                ControlDesc = SelectedElements.First().ControlDescription;
                ControlName = SelectedElements.First().ControlLabel;
            }
        }

        //  Helper
        public ControlList findActualProtocol(ObservableCollection<ControlList> protocolSteps, int protocolID)
        {

            // Only non-loop steps are matched, so a loop's own ProtocolId is never found. When a
            // snapshot's selection was a loop, undo therefore falls back to selecting the first
            // root step.
            ControlList grabRealProtocol = null;
            if (protocolSteps == null)
            {
                return null;
            }
            foreach (ControlList protocol in protocolSteps)
            {
                if (protocol.IsLoop)
                {
                    grabRealProtocol = findActualProtocol(protocol.ChildControlList, protocolID);
                    if (grabRealProtocol != null)
                    {
                        break;
                    }
                }
                else if (protocol.ProtocolId == protocolID)
                {
                    grabRealProtocol = protocol;
                    break;
                }
            }
            return grabRealProtocol;
        }

        /// <summary>
        /// Deselects the container of every selected step. Deselecting must take the element out of
        /// SelectedElements, because i is stepped back and the same index is read again. An element
        /// whose container cannot be found is passed over and stays in the collection, unless the
        /// tree has no items.
        /// </summary>
        public void DeSelectAllSelected()
        {
            if (SelectedElements != null)
            {
                //count must called everytime or if statement will not evaluate correctly
                for (int i = 0; i < SelectedElements.Count; i++)
                {
                    TreeViewItem item = FindTreeViewSelectedItemContainer(TreeList, SelectedElements[i]);
                    if (item != null)
                    {
                        item.IsSelected = false;
                        item.SetIsSelected(false);
                        i--;
                    }
                    else if (TreeList.Items.Count == 0)
                    {
                        SelectedElements.Clear();
                    }
                }
                // With the multi-selection already empty, the tree's own single selected item is
                // cleared as well.
                if (SelectedElements.Count == 0 && TreeList.SelectedItem != null)
                {
                    TreeViewItem item = FindTreeViewSelectedItemContainer(TreeList, TreeList.SelectedItem);
                    if (item != null)
                    {
                        item.IsSelected = false;
                    }
                    else if (TreeList.Items.Count == 0)
                    {
                        SelectedElements.Clear();
                    }
                }
            }
        }

        #region MultiSelect Right Click Binding
        /// <summary>
        /// Right-clicking a row outside the current selection makes it the only selected row.
        /// Right-clicking a row already selected keeps the whole selection, so a context command
        /// acts on all of it. The event is marked handled so the tree's normal right-button
        /// handling does not run.
        /// </summary>
        private void TreeList_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            TreeViewItemExt treeViewItem = VisualUpwardSearch(e.OriginalSource as DependencyObject);

            if (treeViewItem != null)
            {
                if (!searchSubListForContains(SelectedElements, treeViewItem))
                {
                    DeSelectAllSelected();
                    treeViewItem.SetIsSelected(true);
                    treeViewItem.Focus();
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// The result depends only on whether the clicked row's step is in SelectedElements. The
        /// walk over subList only decides how often that is checked, and an empty subList yields
        /// false.
        /// </summary>
        private bool searchSubListForContains(ObservableCollection<ControlList> subList, TreeViewItemExt containedItem)
        {
            bool found = false;
            foreach (ControlList item in subList)
            {
                if (SelectedElements.Contains(containedItem.DataContext as ControlList))
                {
                    return true;
                }
                if (item.ChildControlList != null)
                {
                    found = searchSubListForContains(item.ChildControlList, containedItem);
                    if (found)
                    {
                        return true;
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Climbs visual parents from the clicked element to the nearest TreeViewItemExt; a click
        /// outside any row gives null.
        /// </summary>
        public static TreeViewItemExt VisualUpwardSearch(DependencyObject source)
        {
            while (source != null && !(source is TreeViewItemExt))
                source = VisualTreeHelper.GetParent(source);
            return source as TreeViewItemExt;
        }
        #endregion

        /// <summary>
        /// True when every selected step sits in one list. If treeList holds the first selected
        /// step, all must be in it; otherwise each child list is checked the same way. Selected [B,
        /// C], both inside loop L: the root lacks B and L's children hold both, so true. Selected
        /// [A at root, B inside L]: the root holds A but not B, so false.
        /// </summary>
        public bool IsContainedInSameParent(ObservableCollection<ControlList> treeList)
        {
            if (SelectedElements != null && SelectedElements.Count > 0)
            {
                if (treeList.Contains(SelectedElements[0]))
                {
                    foreach (ControlList selectedControl in SelectedElements)
                    {
                        if (!treeList.Contains(selectedControl))
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    foreach (ControlList control in treeList)
                    {
                        if (control.ChildControlList != null)
                        {
                            if (!IsContainedInSameParent(control.ChildControlList))
                            {
                                return false;
                            }
                        }
                        else continue;
                    }
                }
            }
            return true;
        }

        private void InsertIntoLoop_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                if (SelectedElements == null || SelectedElements.Count == 0)
                {
                    e.CanExecute = false;
                    return;
                }

                bool loopFound = false;
                if (SelectedElements != null)
                {
                    foreach (ControlList loop in SelectedElements)
                    {
                        if (loop.IsLoop)
                        {
                            // Only direct children of a selected loop are checked against the
                            // selection; deeper descendants are not.
                            foreach (ControlList insideLoop in loop.ChildControlList)
                            {
                                foreach (ControlList control in SelectedElements)
                                {
                                    if (insideLoop.ProtocolId == control.ProtocolId)
                                    {
                                        //Item is in a loop and is selected - cannot move into a loop in this state
                                        loopFound = true;
                                    }
                                }
                            }
                        }
                    }

                    //Cannot add loop - don't allow action
                    if (loopFound || !IsContainedInSameParent(TreeControlList))
                    {
                        // Wrapping is refused when a selected loop also has a selected child, or
                        // when the selected steps do not all share one parent.
                        e.CanExecute = false;
                    }
                    else e.CanExecute = true;
                }
            }
            catch (Exception ex)
            {
                LogService.WriteToErrorLog(this.GetType().ToString(), "InsertIntoLoop_CanExecute", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Wraps the selected steps in a new loop with a count of 2, placed above the first of
        /// them, then removes the originals. Insertion must come first: the first selected step is
        /// the anchor, and removing it first would leave nothing to insert above.
        /// </summary>
        private void InsertIntoLoop_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (SelectedElements == null || SelectedElements.Count == 0)
                {
                    return;
                }

                //Create our loop control and add to the beginning of the list
                ControlList loop = new ControlList() { IsLoop = true, Loop = 2, ProtocolId = UniqueId.Next(), ControlLabel = "Repeat steps", ControlDescription = GlobalData.LoopDesc, ChildControlList = new ObservableCollection<ControlList>() };

                // LineNumber order is tree order as long as the numbers are up to date, so the
                // children keep their tree order however they were picked.
                List<ControlList> sortedList = SelectedElements.OrderBy(x => x.LineNumber).ToList();
                ControlList firstControl = sortedList.First();

                //For each selected element - create a new ControlList and add to loops Child list.
                //We cannot just MOVE the control, we have to make a new copy so we don't have any linking issues
                foreach (ControlList control in sortedList)
                {
                    ControlList childControl = control.copy(false);
                    // RemoveStep searches depth first and reaches the new loop before the
                    // originals below it. New ids keep it from matching the copies instead of the
                    // originals.
                    childControl.ProtocolId = UniqueId.Next();
                    loop.ChildControlList.Add(childControl);
                }

                //Find the location of the first selected element in TreeControlList and add our loop right above it
                InsertAtSelectedPos(TreeControlList, loop, firstControl);

                //Now we need to remove our selected elements from the list
                foreach (ControlList toRemove in SelectedElements)
                {
                    RemoveStep(TreeControlList, toRemove);
                }
                //Remove all selected elements from our selected collection
                SelectedElements.Clear();
                //Re-Draw our tree list and update our line numbers
                NotifyParent();
                UpdateLineNumbers();
                changeCondition();

                //Find the tree view item for our loop we just added and set it selected
                TreeViewItem loopContainer = FindTreeViewSelectedItemContainer(TreeList, loop);
                if (loopContainer != null)
                {
                    DeSelectAllSelected();
                    TreeList.SetSelectedAndAnchor(loopContainer as TreeViewItemExt, true);
                    loopContainer.Focus();
                }
            }
            catch (Exception ex)
            {
                LogService.WriteToErrorLog(this.GetType().ToString(), "InsertIntoLoop_Executed", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Looks for the container at root level, then inside every child container that already
        /// exists. Items whose containers have not been generated, for example under a collapsed or
        /// not yet laid-out node, are not searched, so the result can be null.
        /// </summary>
        public static TreeViewItem FindTreeViewSelectedItemContainer(ItemsControl root, object selection)
        {
            TreeViewItem treeViewItem = root.ItemContainerGenerator.ContainerFromItem(selection) as TreeViewItem;
            if (treeViewItem == null)
            {
                foreach (object childItem in root.Items)
                {
                    ItemsControl childControl = (TreeViewItem)root.ItemContainerGenerator.ContainerFromItem(childItem);
                    if (childControl != null)
                    {
                        treeViewItem = FindTreeViewSelectedItemContainer(childControl, selection);
                    }
                    if (treeViewItem != null)
                    {
                        break;
                    }

                }
            }
            return treeViewItem;
        }

        #region MultiSelect Left Click Binding

        public void Enter_Executed(object sender, ExecutedRoutedEventArgs e)
        { }

        /// <summary>
        /// Without Ctrl, a press on an unselected row makes it the only selected row. A Ctrl press,
        /// or a press on a row already selected, is not acted on here.
        /// </summary>
        private void TreeList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TreeViewItemExt treeViewItem = VisualUpwardSearch(e.OriginalSource as DependencyObject);

            if (treeViewItem != null)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control && !SelectedElements.Contains(treeViewItem.DataContext as ControlList))
                {
                    DeSelectAllSelected();
                    treeViewItem.SetIsSelected(true);
                }
            }
        }
        #endregion

        /// <summary>
        /// Adds a copy of the first configured step directly below the tree's selected item, or at
        /// the end of the root level with nothing selected. It then renumbers and makes the new row
        /// the only selection.
        /// </summary>
        public void addbutton_Click(object sender, RoutedEventArgs e)
        {

            ControlList newControl;
            ControlList selected = TreeList.SelectedItem as ControlList;
            ControlList lasItemControl = selected;
            // A configuration with no steps has no default step to add.
            if (defaultListOfControlsNoLoop.Count == 0)
                return;
            newControl = addProtocolControl(TreeControlList, defaultListOfControlsNoLoop.ElementAt(0).copy(false), lasItemControl);
            UpdateLineNumbers();
            TreeViewItem loadedGridItemContainer = FindTreeViewSelectedItemContainer(TreeList, newControl);
            if (loadedGridItemContainer != null)
            {
                DeSelectAllSelected();
                TreeList.SetSelectedAndAnchor(loadedGridItemContainer as TreeViewItemExt, true);
                loadedGridItemContainer.Focus();
            }
            MainWindow.selectedProtocol = this;
        }

        public void ResetStepLimitsBtn_Click(object sender, RoutedEventArgs e)
        {
            // Asks first; cancelling changes nothing.
            if (!DialogUtils.ShowModernDialogWithCancel("Are you sure you would like to restore all the step limits for " + FileName + " to current configuration limits?"))
            {
                return;
            }
            try
            {
                // Every step's limits are locked against editing before the configuration limits
                // are applied again.
                SetCanEditValues(TreeControlList, false);
                HelperMethods.UpdateSLimits(MainWindow.selectedProtocol.TreeControlList);
            }
            catch (Exception ge)
            {
                DialogUtils.showModernErrorDialog("Error occured while resetting step limits. Please check logs for more info.");
                LogService.WriteToErrorLog(this.GetType().ToString(), "ResetStepLimitsBtn_Click", ge.Message, ge.StackTrace);
            }
        }

        /// <summary>
        /// Descends into loops and sets the same flag on the voltage, current and temperature
        /// limits of every step that has limit data.
        /// </summary>
        private void SetCanEditValues(ObservableCollection<ControlList> treeControlList, bool canEdit)
        {
            foreach (ControlList control in treeControlList)
            {
                if (control.IsLoop)
                {
                    SetCanEditValues(control.ChildControlList, canEdit);
                    continue;
                }
                // Increment Cycle Counter steps have no limits either.
                if (control.SLimitData == null)
                    continue;
                control.SLimitData.CanEditCurrent = canEdit;
                control.SLimitData.CanEditVoltage = canEdit;
                control.SLimitData.CanEditTemp = canEdit;
            }
        }

        private void ProtocolPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement control = e.Source as FrameworkElement;
            // A left double-click on a row opens the change dialog for that row's step. The
            // exception is a double-click on the controls named LoopBox, CurrentTB, VoltageTB or
            // CurrentCB. Every other press records the drag start point.
            if (e.ChangedButton == MouseButton.Left && e.ClickCount >= 2 && control.Name != "LoopBox"
                && control.Name != "CurrentTB" && control.Name != "VoltageTB" && control.Name != "CurrentCB")
            {
                //select item

                var item = sender as DockPanel;
                ControlList context = item.DataContext as ControlList;
                MainWindow.selectedProtocol.onChangeButton_Click(context);
            }
            else
            {

                startPoint = e.GetPosition(null);
            }
        }

        /// <summary>
        /// Accepts only digits, '.', 'e' and '-'. Once the text holds a '.', a second '.' is
        /// refused, and so is anything once 7 characters are there. Without a '.', from 6
        /// characters on only '.' gets through. So "12345" takes one more digit, "123456" then
        /// takes only ".", and "12.345" takes one more character and then blocks all input.
        /// </summary>
        public void OnlyDoubleVal_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox senderTB = sender as TextBox;
            string regex = @"([^0-9\.e-])+"; 
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(regex);

            if (reg.IsMatch(e.Text))
            {
                e.Handled = true;
            }
            else if (senderTB.Text.Contains(".") && (senderTB.Text.Length > 6 || e.Text.Equals(".")))
            {
                e.Handled = true;
            }
            else if (!senderTB.Text.Contains(".") && senderTB.Text.Length >= 6 && !e.Text.Equals("."))
            {
                    e.Handled = true;
            }
        }

        private void CustomExpression_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            HelperMethods.PreventKeyboardInput(sender, e);
        }

        private void CustomExpression_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (sender == null || e == null || e.Text == null) return;

            var txtBox = sender as TextBox;
            var selectionLength = txtBox.SelectionLength;

            // Builds the text as it would read after the input replaces the selection. "1.5" with
            // SelectionStart 1 and SelectionLength 2, typing "2", gives "1" + "2" + "" = "12".
            // Input is refused when that result is not a valid expression.
            string newText = txtBox.Text.Substring(0, txtBox.SelectionStart) + e.Text + txtBox.Text.Substring(txtBox.SelectionStart + selectionLength);

            bool acceptableDouble = HelperMethods.CustomExpressionDouble_IsValid(newText);
            if (!acceptableDouble)
            {
                e.Handled = true;
            }
        }

        private void CustomExpression_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            HelperMethods.CustomExpression_Pasting(sender, e);
        }

        /// <summary>
        /// Resets the selected step's voltage, current and temperature ranges to the defaults for
        /// its label.
        /// </summary>
        private void OverrideAllLimits()
        {
            OverrideVoltage();
            OverrideCurrent();
            OverrideTemp();
        }

        private void StepVoltageOverrideCB_Click(object sender, RoutedEventArgs e)
        {
            var senderCB = sender as CheckBox;
            // Checking the box leaves the limits alone; unchecking it resets the voltage range to
            // the default.
            if (Selected != null && senderCB.IsChecked.HasValue && senderCB.IsChecked.Value)
            {
                return;
            }
            else if (Selected != null)
            {
                OverrideVoltage();
            }
        }

        /// <summary>
        /// Gets the default limits for a protocol
        /// </summary>
        /// <returns></returns>
        public LimitData GetDefaultProtocolLimits(string controlLabel)
        {
            // Returns a LimitType.Step copy of the limits of the first default step with this
            // label. It returns null when the label or the list is empty, when no label matches,
            // or when the matching step has no limits.
            if (string.IsNullOrEmpty(controlLabel) || defaultListOfControlsNoLoop == null || defaultListOfControlsNoLoop.Count == 0)
            {
                LogService.WriteToErrorLog(GetType().ToString(), nameof(GetDefaultProtocolLimits), $"Could not find default protocol limits for control label: {controlLabel}", $"values were null or empty. List count: {defaultListOfControlsNoLoop?.Count ?? null}");
                return null;
            }
            try
            {
                foreach (ControlList conList in defaultListOfControlsNoLoop)
                {
                    if (conList.ControlLabel == controlLabel)
                    {
                        return conList.SLimitData?.Copy(LimitType.Step);
                    }
                }
            }
            catch (Exception ex)
            {
                LogService.WriteToErrorLog(GetType().ToString(), nameof(GetDefaultProtocolLimits), $"Exception while searching for control label: {controlLabel}. Error: {ex.Message}", ex.StackTrace);
                return null;
            }
            return null;
        }

        private void OverrideVoltage()
        {
            // selected and Selected hold the same value here; only the lower and upper voltage
            // bounds are replaced, nothing else in SLimitData.
            if (Selected == null || selected.SLimitData == null) return;

            LimitData defaultLimits = GetDefaultProtocolLimits(Selected.ControlLabel);

            if (defaultLimits == null)
            {
                return;
            }

            selected.SLimitData.VoltageOperationLowerValue = defaultLimits.VoltageOperationLowerValue;
            selected.SLimitData.VoltageOperationUpperValue = defaultLimits.VoltageOperationUpperValue;
        }

        private void StepCurrentOverrideCB_Click(object sender, RoutedEventArgs e)
        {
            var senderCB = sender as CheckBox;
            if (Selected != null && senderCB.IsChecked.HasValue && senderCB.IsChecked.Value)
            {
                return;
            }
            else if (Selected != null)
            {
                OverrideCurrent();
            }
        }

        /// <summary>
        /// Same as OverrideVoltage, for the current bounds only.
        /// </summary>
        private void OverrideCurrent()
        {
            if (Selected == null || selected.SLimitData == null) return;

            LimitData defaultLimits = GetDefaultProtocolLimits(Selected.ControlLabel);

            if (defaultLimits == null)
            {
                return;
            }

            selected.SLimitData.CurrentOperationLowerValue = defaultLimits.CurrentOperationLowerValue;
            selected.SLimitData.CurrentOperationUpperValue = defaultLimits.CurrentOperationUpperValue;
        }

        private void StepTempOverrideCB_Click(object sender, RoutedEventArgs e)
        {
            var senderCB = sender as CheckBox;
            // Runs OverrideTemp even with no selected step; OverrideTemp then returns at once.
            if (Selected != null && senderCB.IsChecked.HasValue && senderCB.IsChecked.Value)
            {
                //Checked
                return;
            }
            else
            {
                //Unchecked
                OverrideTemp();
            }
        }

        private void OverrideTemp()
        {
            if (Selected == null || selected.SLimitData == null) return;

            LimitData defaultLimits = GetDefaultProtocolLimits(Selected.ControlLabel);

            if (defaultLimits == null)
            {
                return;
            }

            selected.SLimitData.TempOperationLowerValue = defaultLimits.TempOperationLowerValue;
            selected.SLimitData.TempOperationUpperValue = defaultLimits.TempOperationUpperValue;
        }

        private void TreeList_Loaded(object sender, RoutedEventArgs e)
        {
            //When the treeview is loaded and there are no selected items... Select first element as default
            if (SelectedElements.Count == 0)
            {
                // ContainerFromIndex(0) is null while the tree is empty or its containers are not
                // yet generated; then nothing is selected.
                var selectedItemContainer = TreeList.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;
                if (selectedItemContainer != null)
                {
                    selectedItemContainer.IsSelected = true;
                    TreeViewItem treeViewItem = FindTreeViewSelectedItemContainer(TreeList, TreeControlList.First());
                    if (treeViewItem != null)
                    {
                        TreeList.SetSelectedAndAnchor(treeViewItem as TreeViewItemExt, true);
                    }
                }
            }
        }

        private double MainScrollViewerDelta = 0;
        /// <summary>
        /// Scrolls MainScrollViewer by the wheel delta: at offset 300, a Delta of 120 asks for 180.
        /// The outer tabSV only scrolls when the requested offset equals the previous event's,
        /// which happens when the main viewer did not move. At its top, for example, offset 0 and
        /// Delta 120 request -120 twice, and the second wheel step passes to tabSV. The event is
        /// handled either way.
        /// </summary>
        private void LineNumberList_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var test = MainScrollViewer.ContentVerticalOffset - e.Delta;
            MainScrollViewer.ScrollToVerticalOffset(MainScrollViewer.ContentVerticalOffset - e.Delta);

            //Windows has a bug where scrolling sometimes iterates two times
            if (MainScrollViewerDelta == test)
            {
                e.Handled = true;
                tabSV.ScrollToVerticalOffset(tabSV.ContentVerticalOffset - e.Delta);
            }
            else e.Handled = true;
            MainScrollViewerDelta = test;
        }

        double TreeListDelta = 0;
        /// <summary>
        /// Same scrolling as LineNumberList_PreviewMouseWheel, with its own record of the last
        /// requested offset.
        /// </summary>
        private void TreeList_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var test = MainScrollViewer.ContentVerticalOffset - e.Delta;
            MainScrollViewer.ScrollToVerticalOffset(MainScrollViewer.ContentVerticalOffset - e.Delta);
            //Windows has a bug where scrolling sometimes iterates two times
            if (TreeListDelta == test)
            {
                e.Handled = true;
                tabSV.ScrollToVerticalOffset(tabSV.ContentVerticalOffset - e.Delta);
            }
            else e.Handled = true;
            TreeListDelta = test;
        }

        /// <summary>
        /// This handler and the next three refuse any typed chunk containing a non-digit; pasted
        /// text is not checked here.
        /// </summary>
        private void Current_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("[^0-9]+");
            e.Handled = reg.IsMatch(e.Text);
        }

        private void Temp_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("[^0-9]+");
            e.Handled = reg.IsMatch(e.Text);
        }

        private void Time_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("[^0-9]+");
            e.Handled = reg.IsMatch(e.Text);
        }

        private void Capacity_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("[^0-9]+");
            e.Handled = reg.IsMatch(e.Text);
        }

        private void ShowDefaults_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The window is registered on MainWindow while it is open and unregistered when it
                // closes; ShowDialog blocks until then.
                Defaults settingswindow = new Defaults();
                settingswindow.Height = 950;
                settingswindow.Width = 1200;
                MainWindow.OpenDefaultsWindow = settingswindow;
                settingswindow.Closed += (s, args) => MainWindow.OpenDefaultsWindow = null;
                settingswindow.ShowDialog(MainWindow.INSTANCE);
            }
            catch (Exception exam)
            {
                LogService.WriteToErrorLog(this.GetType().ToString(), "ShowDefaults_Click", exam.Message, exam.StackTrace);
            }
        }

        private void DragBar_MouseEnter(object sender, MouseEventArgs e)
        {
            // Shows a hand over the drag bar; DragBar_MouseLeave restores the arrow.
            this.Cursor = System.Windows.Input.Cursors.Hand;
        }

        private void DragBar_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// A move with the left button held, further than the system drag distance from the press
        /// ProtocolPanel_MouseDown recorded, drags the row's step; the tree's drag handler takes
        /// the drop.
        /// </summary>
        private void DragBar_MouseMove(object sender, MouseEventArgs e)
        {
            Vector moved = e.GetPosition(null) - startPoint;
            if (e.LeftButton == MouseButtonState.Pressed && (Math.Abs(moved.X) > SystemParameters.MinimumHorizontalDragDistance
                || Math.Abs(moved.Y) > SystemParameters.MinimumVerticalDragDistance))
            {
                FrameworkElement dragBar = sender as FrameworkElement;
                // DoDragDrop blocks until the drop or cancel and carries the row's step as the
                // drag data.
                DragDrop.DoDragDrop(dragBar, dragBar.DataContext as ControlList, DragDropEffects.Move);
            }
        }


        /// <summary>
        /// '.' passes the character check but not int.TryParse, so only digits get through. The
        /// range check applies to the typed chunk alone. With "9" in the box, typing "9" is
        /// accepted because 9 alone is in range. If 99 exceeds GlobalData.LoopMax,
        /// LoopBox_TextChanged then restores 9, the value stored here.
        /// </summary>
        private void LoopBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var box = sender as TextBox;

            //Only allow numbers
            char[] chars = e.Text.ToString().ToCharArray();
            foreach (char number in chars)
            {
                if (!Char.IsDigit(number) && !number.Equals('.'))
                {
                    e.Handled = true;
                    return;
                }
            }

            int thisNumber;
            if (!int.TryParse(e.Text, out thisNumber))
            {
                e.Handled = true;
                return;
            }
            if (box.Text != "" && int.TryParse(box.Text, out int boxNumber))
                preivousLoopNumber = boxNumber;

            //If the entered number is > LoopMax, cancel binding and keep previously entered value
            if (thisNumber < 0 || thisNumber > GlobalData.LoopMax)
            {
                e.Handled = true;
            }
          
        }

        private void LoopBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Text that parses to more than LoopMax is replaced by the remembered value. Text that
            // does not parse as an integer, such as an empty box, is left alone.
            TextBox senderBox = sender as TextBox;
            if (int.TryParse(senderBox.Text, out int loopCount) && loopCount > GlobalData.LoopMax)
            {
                senderBox.Text = preivousLoopNumber.ToString();
            }
        }

        private void OverrideAllCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking puts all three ranges of the selected step back to their defaults;
            // checking only changes the caption.
            OverrideAllLimits();
            OverrideAllText = "Override All";
        }

        private void LoopBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            String pastedText = e.DataObject.GetData(typeof(String)).ToString();
            TextBox box = sender as TextBox;
            // A pasted loop count may contain only digits, and the box's text after the paste must
            // still be a whole number; anything else cancels the whole paste.
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("[^0-9]+");
            // With "12" in the box, "2" selected and "5" pasted, Remove gives "1" and Insert gives
            // "15", which parses, so the paste goes ahead.
            if(reg.IsMatch(pastedText) || !int.TryParse(box.Text.Remove(box.SelectionStart, box.SelectionLength).Insert(box.SelectionStart, pastedText), out _))
            {
                e.CancelCommand();
            }
        }

        private void NoAlpha_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            String pastedText = e.DataObject.GetData(typeof(String)).ToString();
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("[^0-9.,-]+");
            // Only digits, '.', ',' and '-' may be pasted; the resulting text as a whole is not
            // checked.
            if (reg.IsMatch(pastedText))
            {
                e.CancelCommand();
            }
        }

        private void OverrideAllCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            OverrideAllText = "Use Defaults";
        }

        private void ApplyAllStepsBtn_Click(object sender, RoutedEventArgs e)
        {
            // The source is taken before the walk because the walk replaces Selected.SLimitData
            // too; every copy still comes from the original object.
            var limits = Selected.SLimitData;
            ApplyLimitsToAllSteps(limits, TreeControlList);
            // The selected step has a new copy too; its sliders are shown anew.
            SetDisplayLimits();
        }

        private void ApplyLimitsToAllSteps(LimitData selectedLimits, ObservableCollection<ControlList> list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].IsLoop)
                {
                    ApplyLimitsToAllSteps(selectedLimits, list[i].ChildControlList);
                }
                //Skip open circuit storage steps. They have a special copy function that only copies appropriate
                //values, not things like CC/CV charge rates
                else if (list[i].ControlLabel == "Open Circuit Storage")
                {
                    list[i].SLimitData.RestrictedCopy(selectedLimits);
                    continue;
                }
                else
                {
                    // Every other non-loop step, Increment Cycle Counter steps included, gets its
                    // own copy and is revalidated.
                    list[i].SLimitData = selectedLimits.Copy(LimitType.Step);
                    HelperMethods.RevalidateControlList(list[i]);
                }
            }
        }

        private void Protocol_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // ProtocolMaxHeight depends on ActualHeight, so its change is raised here. The resize
            // is passed on to each ConditionsControl in the panel, and placeholders are skipped.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProtocolMaxHeight)));
            foreach (var condition in TripConditions.Children)
            {
                var cond = condition as ConditionsControl;
                cond?.Conditions_SizeChanged(sender, e);
            }
        }

        /// <summary>
        /// Gives every step in the tree its own copy of condition, cut down to the statements valid
        /// for that step. When stepTypeLabelForSimilarSteps is set, only steps with that label get
        /// one. Loops are searched but receive nothing, and steps that already contain the
        /// condition are left alone.
        /// </summary>
        public void ApplyActionToAllSteps(Condition condition, ObservableCollection<ControlList> stepList, string stepTypeLabelForSimilarSteps = "")
        {
            try
            {
                if (condition == null || stepList == null || stepList.Count == 0)
                {
                    LogService.WriteToErrorLog(this.GetType().ToString(), "ApplyActionToAllSteps", "Error Adding Condition to All steps", "Condition or step list is null");
                    return;
                }
                foreach (ControlList control in stepList)
                {
                    if (control.IsLoop)
                    {
                        ApplyActionToAllSteps(condition, control.ChildControlList, stepTypeLabelForSimilarSteps);
                        continue;
                    }

                    if (!string.IsNullOrEmpty(stepTypeLabelForSimilarSteps) && control.ControlLabel != stepTypeLabelForSimilarSteps)
                    {
                        continue;
                    }

                    if (control.Conditions.Contains(condition))
                    {
                        continue;
                    }

                    var newCond = RemoveInvalidConditionStatements(condition.copy(control));

                    // A copy with no valid statement left is not added, so a step type that
                    // supports none of them keeps its conditions unchanged.
                    if (newCond.ConditionStatement?.Count > 0)
                    {
                        //Remove any existing Condition with similar label. Last condition clicked takes priority.
                        for (int i = control.Conditions.Count - 1; i >= 0; i--)
                        {
                            if (control.Conditions[i].ConditionLabel == newCond.ConditionLabel)
                            {
                                control.Conditions.RemoveAt(i);
                            }
                        }
                        control.Conditions.Add(newCond);
                    }

                }
            }
            catch (Exception ex)
            {
                LogService.WriteToErrorLog(this.GetType().ToString(), "ApplyActionToAllSteps", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Loops through the ConditionStatementControl dropdowns and removes anything not valid for
        /// this step type or in the case of Increment Cycle Counter steps - returns a condition full of
        /// valid actions only for this step type
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        private Condition RemoveInvalidConditionStatements(Condition condition)
        {
            // The condition is changed in place and returned. Only CC-CV Charge and CC-CV
            // Discharge steps keep their modifier; all others get "Any time". Statements survive
            // when their left side is among the sources offered for that step type and modifier.
            // All "Update Variable" statements survive, and an unknown label keeps none, so
            // ApplyActionToAllSteps then adds nothing.
            if (condition == null || string.IsNullOrEmpty(condition.ConditionLabel))
            {
                LogService.WriteToErrorLog(this.GetType().ToString(), "RemoveInvalidConditionStatements", "Error removing invalid condition statements from condition", "Condition is null");
                return condition;
            }

            //Fill ConditionStatement with only valid control steps
            ObservableCollection<ConditionStatementControl> validSteps = new ObservableCollection<ConditionStatementControl>();

            condition.ConditionModifier = condition.Parent.ControlLabel == "CC-CV Charge" || condition.Parent.ControlLabel == "CC-CV Discharge" ? condition.ConditionModifier : "Any time";
            foreach (var conditionStatement in condition.ConditionStatement)
            {

                //Break out depending on Type of "When" Condition
                switch (condition.ConditionLabel)
                {
                    case "End step":
                    case "End loop":
                    case "End protocol":
                    case "Pause protocol":
                        List<string> regEndSource = conditionStatement.PrepareEndStepTypeSources(condition.Parent.ControlLabel, condition.ConditionModifier);
                        if (regEndSource.Contains(conditionStatement.LeftSideCondition))
                        {
                            validSteps.Add(conditionStatement);
                        }
                        break;

                    case "Save data":
                        List<string> dataSaveSource = conditionStatement.PrepareSaveDataSources(condition.Parent.ControlLabel, condition.ConditionModifier);
                        if (dataSaveSource.Contains(conditionStatement.LeftSideCondition))
                        {
                            validSteps.Add(conditionStatement);
                        }
                        break;
                    case "Update Variable":
                        validSteps.Add(conditionStatement);
                        break;
                    default:
                        LogService.WriteToErrorLog(this.GetType().ToString(), "RemoveInvalidConditionStatements", "Unknown condition label detected, cannot update drop down values", $"Condition Label: {condition.ConditionLabel}");
                        break;
                }
            }
            condition.ConditionStatement = validSteps;
            return condition;
        }

        /// <summary>
        /// Moves the current state to RedoStack, rebuilds the tree from the newest undo snapshot
        /// and reselects the step it recorded. With an empty stack, only an "UndoStackCountZero"
        /// notification is raised.
        /// </summary>
        public void UndoLastChange()
        {
            try
            {
                if (UndoStack == null || UndoStack.Count == 0)
                {
                    NotifyPropertyChanged("UndoStackCountZero");
                    return;
                }
                if (RedoStack == null)
                {
                    RedoStack = new Stack<UndoObj>();
                }
                RedoStack.Push(lastState);
                UndoObj poppedObject = UndoStack.Pop();
                redoBindings(poppedObject.ProtocolList);
                if (poppedObject.SelectedProtocol != null && !string.IsNullOrEmpty(poppedObject.SelectedProtocol.ControlLabel))
                {
                    //Some complex undo operations need the tree to update the layout before trying to find the previously selected item
                    TreeList.UpdateLayout();

                    // Containers for the rebuilt tree only exist after layout. The lookup
                    // therefore runs after UpdateLayout, and again after a second one, before
                    // falling back.
                    var treeViewItemToSelect = findActualProtocol(TreeControlList, poppedObject.SelectedProtocol.ProtocolId);
                    if (treeViewItemToSelect != null)
                    {
                        var treeViewItem = FindTreeViewSelectedItemContainer(TreeList, treeViewItemToSelect);
                        if (treeViewItem != null)
                        {
                            TreeList.SetSelectedAndAnchor(treeViewItem as TreeViewItemExt, true);
                        }
                        else
                        {
                            TreeList.UpdateLayout();
                            treeViewItem = FindTreeViewSelectedItemContainer(TreeList, treeViewItemToSelect);
                            if (treeViewItem != null)
                            {
                                TreeList.SetSelectedAndAnchor(treeViewItem as TreeViewItemExt, true);
                            }
                        }
                    }
                    else if (TreeControlList != null && TreeControlList.Count > 0)
                    {
                        //Select first item as failsafe
                        var firstItem = TreeControlList[0];
                        var selectedItemFirstContainer = FindTreeViewSelectedItemContainer(TreeList, firstItem);
                        if (selectedItemFirstContainer != null)
                        {
                            TreeList.SetSelectedAndAnchor(selectedItemFirstContainer as TreeViewItemExt, true);
                        }
                    }
                    changeCondition();
                    // Restores the flag stored with the snapshot; this line is only reached when
                    // the snapshot recorded a selected step.
                    Saved = poppedObject.saved;
                }
                // An undo that leaves the tree empty also clears the conditions panel.
                if (TreeList != null && TreeList.Items.Count == 0)
                {
                    TripConditions.Children.Clear();
                }
                // The restored tree becomes the new baseline, so the timer does not see the undo
                // as a fresh change, which would clear RedoStack.
                UpdateLastState();

            }
            catch (Exception exe)
            {
                LogService.WriteToErrorLog(GetType().ToString(), "UndoLastChange", "Error during undo operation: " + exe.Message, exe.StackTrace);
            }
        }

        /// <summary>
        /// Mirrors UndoLastChange: the current state goes to UndoStack, and the newest redo
        /// snapshot is rebuilt and reselected. With nothing to redo, only
        /// MainWindow.INSTANCE.updateUndoStackCount is called.
        /// </summary>
        public void RedoLastChange()
        {
            try
            {
                if (RedoStack == null || RedoStack.Count == 0)
                {
                    MainWindow.INSTANCE.updateUndoStackCount();
                    return;
                }
                if (UndoStack == null)
                {
                    UndoStack = new Stack<UndoObj>();
                }
                UndoStack.Push(lastState);
                UndoObj poppedObject = RedoStack.Pop();
                redoBindings(poppedObject.ProtocolList);
                if (poppedObject.SelectedProtocol != null && !string.IsNullOrEmpty(poppedObject.SelectedProtocol.ControlLabel))
                {
                    //Some complex undo operations need the tree to update the layout before trying to find the previously selected item
                    TreeList.UpdateLayout();
                    
                    var treeViewItemToSelect = findActualProtocol(TreeControlList, poppedObject.SelectedProtocol.ProtocolId);
                    if (treeViewItemToSelect != null)
                    {
                        var treeViewItem = FindTreeViewSelectedItemContainer(TreeList, treeViewItemToSelect);
                        if (treeViewItem != null)
                        {
                            TreeList.SetSelectedAndAnchor(treeViewItem as TreeViewItemExt, true);
                        }
                        else
                        {
                            TreeList.UpdateLayout();
                            treeViewItem = FindTreeViewSelectedItemContainer(TreeList, treeViewItemToSelect);
                            if (treeViewItem != null)
                            {
                                TreeList.SetSelectedAndAnchor(treeViewItem as TreeViewItemExt, true);
                            }
                        }

                    }
                    else if (TreeControlList != null && TreeControlList.Count > 0)
                    {
                        //Select first item as failsafe
                        var firstItem = TreeControlList[0];
                        var selectedItemFirstContainer = FindTreeViewSelectedItemContainer(TreeList, firstItem);
                        if (selectedItemFirstContainer != null)
                        {
                            TreeList.SetSelectedAndAnchor(selectedItemFirstContainer as TreeViewItemExt, true);
                        }
                    }
                    changeCondition();
                    Saved = poppedObject.saved;
                }
                UpdateLastState();
            }
            catch (Exception exe)
            {
                LogService.WriteToErrorLog(GetType().ToString(), "RedoLastChange", "Error during redo operation: " + exe.Message, exe.StackTrace);
            }
        }


        /// <summary>
        /// Marks every stacked snapshot unsaved and the current one saved, so only the state on
        /// screen at save time counts as saved. An undo after a save moves that state, flagged
        /// saved, onto RedoStack, so redoing back to it can set Saved true again.
        /// </summary>
        public void Save()
        {
            foreach (UndoObj undo in UndoStack)
            {
                undo.saved = false;
            }
            foreach (UndoObj redo in RedoStack)
            {
                redo.saved = false;
            }
            Saved = true;
            lastState.saved = true;
        }

        private void EISCB_Loaded(object sender, RoutedEventArgs e)
        {
            // Fills the combo box with the model list from HelperMethods each time it is loaded.
            var senderCB = sender as ComboBox;
            if (senderCB == null) return;

            senderCB.ItemsSource = HelperMethods.GetAllGamryEISModels();

        }

        private void EISConfigure_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens a modal dialog on the selected step's EISModel; the dialog result is not
                // checked after it closes.
                GamryEISModelView control = new GamryEISModelView(Selected.EISModel);
                ModernDialog msgDiag = new ModernDialog
                {
                    Content = control,
                    
                };
                msgDiag.Buttons = new[] { msgDiag.OkButton, msgDiag.CloseButton };
                msgDiag.Height = 850;
                msgDiag.ShowDialog();
            }
            catch(Exception ex)
            {
                LogService.WriteToErrorLog(GetType().ToString(), "EISConfigure_Click", ex.Message, ex.StackTrace);
            }
        }
    }
}
