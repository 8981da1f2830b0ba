/*
 * Hosts an editing dialog for global operating limits. The constructor works on copies of
 * MainWindow's system and global limits, so edits stay local until the Apply handler copies the
 * global set back, refreshes the main window and writes it out. The slider controls held by the
 * global LimitData are moved into this window's panels on open. Editing is off until a password
 * check sets CanEdit, and the text input handlers restrict numeric fields.
 */
using FirstFloor.ModernUI.Windows.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using BrinoRix.Model;
using System.Xml.Serialization;
using System.Windows.Input;
using BrinoRix.Services;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace BrinoRix
{
    /// <summary>
    /// Interaction logic for Configuration.xaml
    /// </summary>
    public partial class Configuration : ModernWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by the property setters below so that XAML bindings on this window, its own
        /// DataContext, pick up changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Working copy of the global limits for this dialog, separate from MainWindow.GLimits
        /// until saved.
        /// </summary>
        private LimitData gLimits = null;

        public LimitData GLimits
        {
            get { return gLimits; }
            set
            {
                // Raising only on a real change avoids redundant binding refreshes.
                if (value != gLimits)
                {
                    gLimits = value;
                    NotifyPropertyChanged("GLimits");
                }
            }
        }
        
        /// <summary>
        /// Working copy of the system limits, which RestoreDefaults_Click resets along with the
        /// global ones.
        /// </summary>
        private LimitData sysLimits = null;

        public LimitData SysLimits
        {
            get { return sysLimits; }
            set
            {
                if (value != sysLimits)
                {
                    sysLimits = value;
                    NotifyPropertyChanged("SysLimits");
                }
            }
        }
        /// <summary>
        /// Bound edit state that stays false until Edit_Click confirms a password.
        /// </summary>
        private bool canEdit = false;

        public bool CanEdit
        {
            get { return canEdit; }
            set
            {
                if (value != canEdit)
                {
                    canEdit = value;
                    NotifyPropertyChanged("CanEdit");
                }
            }
        }
        public Configuration()
        {
            // Copies are taken before InitializeComponent so the bindings created there see
            // non-null limit objects.
            SysLimits = MainWindow.SysLimits.Copy(LimitType.System);
            GLimits = MainWindow.GLimits.Copy(LimitType.Global);
            // The named slider panels exist only after InitializeComponent, so InitGlobalLimits
            // must follow it.
            InitializeComponent();
            InitGlobalLimits();
            this.DataContext = this;
        }

        /// <summary>
        /// Setting Owner before showing keeps the dialog centred on and modal to the given window.
        /// </summary>
        public bool? ShowDialog(Window owner)
        {
            Owner = owner;
            return ShowDialog();
        }

        /// <summary>
        /// A WPF element can have only one parent, so each slider is detached from whatever
        /// StackPanel held it before being added here; adding it while still parented would throw.
        /// </summary>
        private void InitGlobalLimits()
        {
            // Clearing the old parent removes all of its children, not just this slider.
            if (GLimits.VoltageSlider.Parent is StackPanel) (GLimits.VoltageSlider.Parent as StackPanel).Children.Clear();
            VoltageOperationLimitSlider.Children.Clear();
            VoltageOperationLimitSlider.Children.Add(GLimits.VoltageSlider);

            if (GLimits.CurrentSlider.Parent is StackPanel) (GLimits.CurrentSlider.Parent as StackPanel).Children.Clear();
            CurrentOperationLimitSlider.Children.Clear();
            CurrentOperationLimitSlider.Children.Add(GLimits.CurrentSlider);

            if (GLimits.TempSlider.Parent is StackPanel) (GLimits.TempSlider.Parent as StackPanel).Children.Clear();
            TempOperationLimitSlider.Children.Clear();
            TempOperationLimitSlider.Children.Add(GLimits.TempSlider);
        }

        /// <summary>
        /// Detaches the voltage slider from this window's logical tree after closing.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            this.RemoveLogicalChild(GLimits.VoltageSlider);
        }

        private void ConfigurationChangeClick_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A fresh copy is stored so later edits in this still-open dialog do not change
                // the applied limits.
                MainWindow.GLimits = GLimits.Copy(LimitType.Global);
                MainWindow.INSTANCE.RefreshGlobalLimits();
                // The write comes last; if it throws, MainWindow.GLimits has already been replaced
                // and refreshed, and only the error is logged and shown.
                HelperMethods.WriteGlobalLimits(MainWindow.GLimits);
            }
            catch (Exception ex)
            {
                LogService.WriteToErrorLog(this.GetType().ToString(), "ConfigurationChangeClick_Click", "Error saving global limits: " + ex.Message, ex.StackTrace);
                DialogUtils.showModernErrorDialog("An error occurred while saving global limits. Please check the logs.");
            }
        }

        /// <summary>
        /// Copies the applied global upper and lower values onto ld's maxima and minima. It reads
        /// MainWindow's static state, so it depends on GLimits and selectedProtocol being set
        /// first.
        /// </summary>
        public static void AssignGlobalValuesToMaxMin(LimitData ld)
        {
            ld.VoltageOperationMaximum = MainWindow.GLimits.VoltageOperationUpperValue;
            ld.VoltageOperationMinimum = MainWindow.GLimits.VoltageOperationLowerValue;

            // Current limits come from the globals only when a protocol is selected and its label
            // is not "Open Circuit Storage"; a null selection also takes the unset path.
            if (MainWindow.selectedProtocol.Selected != null && MainWindow.selectedProtocol.Selected.ControlLabel != "Open Circuit Storage")
            {
                ld.CurrentOperationMaximum = MainWindow.GLimits.CurrentOperationUpperValue;
                ld.CurrentOperationMinimum = MainWindow.GLimits.CurrentOperationLowerValue;
            }

            else
            {
                ld.CurrentOperationMaximum = GlobalData.OCVUnsetMaxVal;
                ld.CurrentOperationMinimum = GlobalData.OCVUnsetMinVal;
            }
            ld.TempOperationMaximum = MainWindow.GLimits.TempOperationUpperValue;
            ld.TempOperationMinimum = MainWindow.GLimits.TempOperationLowerValue;
        }

        private void ConfigurationExitClick_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void RestoreDefaults_Click(object sender, RoutedEventArgs e)
        {
            if (!DialogUtils.ShowModernDialogWithCancel("Are you sure you would like to restore all the Global and System limits to default values?"))
            {
                return; //cancel restore global and system
            }
            
            // Resets the dialog's working copies through their backing fields, leaving
            // MainWindow's limits as they are until Apply.
            HelperMethods.RestoreDefaultLimits(sysLimits, gLimits);

        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            PasswordControl password = new PasswordControl();
            ModernDialog Dlg = new ModernDialog
            {
                Content = password
            };
            Dlg.ShowDialog();
            // A failed or cancelled password leaves CanEdit unchanged; nothing here sets it back
            // to false.
            if (password.IsUserAuthorized())
            {
                CanEdit = true;
            }
        }

        // Use the DataObject.Pasting Handler 
        private void NoAlpha_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // The whole pasted string is checked at once, so any single character outside the
            // allowed set rejects the paste.
            String isText = e.DataObject.GetData(typeof(String)).ToString();
            // Allows only digits, period, comma and minus.
            Regex re = new Regex("[^0-9.,-]+"); // regex that matches disallowed text
            if (re.IsMatch(isText))
            {
                e.CancelCommand();
            }
        }

        // Use the PreviewTextInput Handler 
        public void NoAlpha_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox txtBox = sender as TextBox;

            // Typed input may be digits, period, the letter e and minus, which is a different set
            // from the paste rule.
            var regex = @"([^0-9\.e-])+";

            Regex NonNumericEntryRegEx = new Regex(regex);
            e.Handled = NonNumericEntryRegEx.IsMatch(e.Text);
            if (!e.Handled)
            {
                // The length check uses the text before this keystroke. Without a period, 6 or
                // more characters block further input except a period; for example "123456"
                // rejects "7" but accepts ".".
                if ((!txtBox.Text.Contains(".")) && (txtBox.Text.Length >= 6) && !(e.Text.Equals(".")))
                {
                    e.Handled = true;
                }
                else if (txtBox.Text.Contains(".") && (txtBox.Text.Length > 6))
                {
                    e.Handled = true;
                }
            }
            // do not allow repeat decimals
            if (e.Text.Equals(".") && txtBox.Text.Contains("."))
            {
                e.Handled = true;
            }
        }

    }
}
