/*
 * Command whose availability follows a ProtocolControl and whose execution is forwarded to another
 * command. The constructor subscribes to the control's PropertyChanged, so every property change
 * raises CanExecuteChanged and bound controls query CanExecute again. AttachCommand sets the
 * target that Execute runs. Until one is attached, Execute only writes a debug line.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;



namespace BrinoRix
{
    // add command 
    public class ProtocolControlAddCommand : ICommand
    {
        private ProtocolControl pc;
        private ICommand attachedCommand;

        /// <summary>
        /// The empty delegate lets the event be raised without a null check.
        /// </summary>
        public event EventHandler CanExecuteChanged = delegate { };

        public bool CanExecute(object parameter)
        {
            // allow the command once the loops and the control name have no errors 
            return (parameter != null) && (pc["Loops"] == null) && (pc["ControlName"] == null);
        }

        public void Execute(object parameter)
        {
            Debug.WriteLine("This Works!");
            if (attachedCommand != null)
            {
                attachedCommand.Execute(parameter);
            }
        }

        private void pc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CanExecuteChanged(this, new EventArgs());
        }

        public ProtocolControlAddCommand(ProtocolControl pc)
        {
            this.pc = pc;
            pc.PropertyChanged += pc_PropertyChanged;
        }

        // attach another command
        public void AttachCommand(ICommand command)
        {
            // A later call replaces the previous target rather than adding a second one.
            attachedCommand = command;
        }
    }
}
