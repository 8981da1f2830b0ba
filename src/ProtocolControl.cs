/*
 * Holds the settings of one protocol step for data binding: name, description, execution order,
 * loop count, voltage and current. Each setter returns early when the value is unchanged, and only
 * Loops raises PropertyChanged, so a bound view refreshes on its own only for that property.
 * IDataErrorInfo reports no error for any column, and the constructor builds an add command tied
 * to this instance.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BrinoRix
{
    public class ProtocolControl : INotifyPropertyChanged, IDataErrorInfo
    {
        private int executionOrder;
        private string controlName;
        private int loops;
        private double voltage;
        private double current;
        private bool isLoop;
        private bool hasCurrentAndVoltage;
        private string controlDesc;
        public string ControlDesc
        {
	        get => controlDesc;
	        set
	        {
		        if (value == controlDesc) return;
		        controlDesc = value;
	        }
        }
        public bool HasCurrentAndVoltage
        {
            get => hasCurrentAndVoltage;
            set
            {
                if (value == hasCurrentAndVoltage) return;
                hasCurrentAndVoltage = value;
            }
        }

        public bool IsLoop
        {
	        get => isLoop;
	        set
	        {
		        if (value == isLoop) return;
		        isLoop = value;
	        }
        }
        /// <summary>
        /// The equality check is exact on doubles, so any differing value, however small, is
        /// stored.
        /// </summary>
        public double Voltage
        {
            get => voltage;
            set
            {
                if (value == voltage) return;
                voltage = value;
            }
        }
        public double Current
        {
            get => current;
            set
            {
                if (value == current) return;
                current = value;
            }
        }

        public int ExecutionOrder
        {
            get => executionOrder;
            set
            {
                if (value == executionOrder) return;
                executionOrder = value;
            }
        }

        public string ControlName
        {
            get => controlName;
            set
            {
                if (value == controlName) return;
                controlName = value;
            }
        }

        public int Loops
        {
            get => loops;
            set
            {
                if (value == loops) return;
                loops = value;
                // Passes the name explicitly; the CallerMemberName default would supply the same
                // "Loops" here.
                OnPropertyChanged("Loops");
            }
        }

        /// <summary>
        /// Starting with an empty delegate lets OnPropertyChanged invoke the event without a null
        /// check when nobody has subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        public string this[string columnName]
        {
            get
            {
                // Under IDataErrorInfo both an empty string and null mean no error, so IsLoop,
                // Loops, ControlName and every other column validate.
                switch (columnName)
                {
                    case "IsLoop":
                        return "";
                    case "Loops":
                        return "";
                    case "ControlName":
                        return "";
                }
                return null;
            }
        }

        public ProtocolControlAddCommand ProtocolControlAddCommand { get; private set; }

        public ProtocolControl()
        {
	        // The command receives this instance and, with its private setter, is assigned only
	        // here.
	        ProtocolControlAddCommand = new ProtocolControlAddCommand(this);
        }

        public string Error { get { return null; } }


        private void OnPropertyChanged([CallerMemberName]string propertyName = "")
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


    }
}
