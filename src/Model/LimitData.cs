using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BrinoRix.Model
{
    /// <summary>
    /// The voltage, current and temperature limits of the charger (System, Global) or of one step.
    /// The lower and upper values are the limits the user edits and the files keep; the minimum
    /// and maximum are the bounds the range sliders move within. The CanEdit flags start false, so
    /// a step's limits are locked until the user overrides them.
    /// </summary>
    public class LimitData : INotifyPropertyChanged
    {
        public LimitType limitType;

        private double voltageOperationLowerValue;
        private double voltageOperationUpperValue;
        private double voltageOperationMaximum;
        private double voltageOperationMinimum;
        private bool canEditVoltage = false;
        private double currentOperationLowerValue;
        private double currentOperationUpperValue;
        private double currentOperationMaximum;
        private double currentOperationMinimum;
        private bool canEditCurrent = false;
        private double tempOperationLowerValue;
        private double tempOperationUpperValue;
        private double tempOperationMaximum;
        private double tempOperationMinimum;
        private bool canEditTemp = false;

        /// <summary>
        /// The sliders are WPF controls, made on first use and kept as objects here, so the values
        /// work without a user interface.
        /// </summary>
        private object voltageSlider;
        private object currentSlider;
        private object tempSlider;

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public LimitData(LimitType limitType)
        {
            this.limitType = limitType;
        }

        public double VoltageOperationLowerValue
        {
            get { return voltageOperationLowerValue; }
            set
            {
                if (value == voltageOperationLowerValue) return;
                voltageOperationLowerValue = value;
                NotifyPropertyChanged();
            }
        }

        public double VoltageOperationUpperValue
        {
            get { return voltageOperationUpperValue; }
            set
            {
                if (value == voltageOperationUpperValue) return;
                voltageOperationUpperValue = value;
                NotifyPropertyChanged();
            }
        }

        public double VoltageOperationMaximum
        {
            get { return voltageOperationMaximum; }
            set
            {
                if (value == voltageOperationMaximum) return;
                voltageOperationMaximum = value;
                NotifyPropertyChanged();
            }
        }

        public double VoltageOperationMinimum
        {
            get { return voltageOperationMinimum; }
            set
            {
                if (value == voltageOperationMinimum) return;
                voltageOperationMinimum = value;
                NotifyPropertyChanged();
            }
        }

        public bool CanEditVoltage
        {
            get { return canEditVoltage; }
            set
            {
                if (value == canEditVoltage) return;
                canEditVoltage = value;
                NotifyPropertyChanged();
            }
        }

        public double CurrentOperationLowerValue
        {
            get { return currentOperationLowerValue; }
            set
            {
                if (value == currentOperationLowerValue) return;
                currentOperationLowerValue = value;
                NotifyPropertyChanged();
            }
        }

        public double CurrentOperationUpperValue
        {
            get { return currentOperationUpperValue; }
            set
            {
                if (value == currentOperationUpperValue) return;
                currentOperationUpperValue = value;
                NotifyPropertyChanged();
            }
        }

        public double CurrentOperationMaximum
        {
            get { return currentOperationMaximum; }
            set
            {
                if (value == currentOperationMaximum) return;
                currentOperationMaximum = value;
                NotifyPropertyChanged();
            }
        }

        public double CurrentOperationMinimum
        {
            get { return currentOperationMinimum; }
            set
            {
                if (value == currentOperationMinimum) return;
                currentOperationMinimum = value;
                NotifyPropertyChanged();
            }
        }

        public bool CanEditCurrent
        {
            get { return canEditCurrent; }
            set
            {
                if (value == canEditCurrent) return;
                canEditCurrent = value;
                NotifyPropertyChanged();
            }
        }

        public double TempOperationLowerValue
        {
            get { return tempOperationLowerValue; }
            set
            {
                if (value == tempOperationLowerValue) return;
                tempOperationLowerValue = value;
                NotifyPropertyChanged();
            }
        }

        public double TempOperationUpperValue
        {
            get { return tempOperationUpperValue; }
            set
            {
                if (value == tempOperationUpperValue) return;
                tempOperationUpperValue = value;
                NotifyPropertyChanged();
            }
        }

        public double TempOperationMaximum
        {
            get { return tempOperationMaximum; }
            set
            {
                if (value == tempOperationMaximum) return;
                tempOperationMaximum = value;
                NotifyPropertyChanged();
            }
        }

        public double TempOperationMinimum
        {
            get { return tempOperationMinimum; }
            set
            {
                if (value == tempOperationMinimum) return;
                tempOperationMinimum = value;
                NotifyPropertyChanged();
            }
        }

        public bool CanEditTemp
        {
            get { return canEditTemp; }
            set
            {
                if (value == canEditTemp) return;
                canEditTemp = value;
                NotifyPropertyChanged();
            }
        }

        public RangeSlider VoltageSlider
        {
            get { return (RangeSlider)(voltageSlider ?? (voltageSlider = new RangeSlider(this, "Voltage"))); }
        }

        public RangeSlider CurrentSlider
        {
            get { return (RangeSlider)(currentSlider ?? (currentSlider = new RangeSlider(this, "Current"))); }
        }

        public RangeSlider TempSlider
        {
            get { return (RangeSlider)(tempSlider ?? (tempSlider = new RangeSlider(this, "Temp"))); }
        }

        /// <summary>
        /// A new, independent LimitData with every value and edit flag of this one and the given
        /// limit type. The sliders are not shared: the copy makes its own on first use.
        /// </summary>
        public LimitData Copy(LimitType newLimitType)
        {
            LimitData copy = (LimitData)MemberwiseClone();
            copy.limitType = newLimitType;
            copy.PropertyChanged = null;
            copy.voltageSlider = null;
            copy.currentSlider = null;
            copy.tempSlider = null;
            return copy;
        }

        /// <summary>
        /// Takes from the given limits only what suits an Open Circuit Storage step: its voltage
        /// and temperature limits. No current flows in that step, so its current limits stay.
        /// </summary>
        public void RestrictedCopy(LimitData limits)
        {
            VoltageOperationLowerValue = limits.VoltageOperationLowerValue;
            VoltageOperationUpperValue = limits.VoltageOperationUpperValue;
            CanEditVoltage = limits.CanEditVoltage;
            TempOperationLowerValue = limits.TempOperationLowerValue;
            TempOperationUpperValue = limits.TempOperationUpperValue;
            CanEditTemp = limits.CanEditTemp;
        }

        /// <summary>
        /// True when the current, in amps, lies outside the lower and upper current limits.
        /// </summary>
        public bool LimitOutOfRangeCurrent(double current)
        {
            return current > CurrentOperationUpperValue || current < CurrentOperationLowerValue;
        }

        /// <summary>
        /// Compares the six limit values; a null argument is never equal.
        /// </summary>
        public bool IsEqualTo(LimitData limits)
        {
            return limits != null &&
                VoltageOperationLowerValue == limits.VoltageOperationLowerValue &&
                VoltageOperationUpperValue == limits.VoltageOperationUpperValue &&
                CurrentOperationLowerValue == limits.CurrentOperationLowerValue &&
                CurrentOperationUpperValue == limits.CurrentOperationUpperValue &&
                TempOperationLowerValue == limits.TempOperationLowerValue &&
                TempOperationUpperValue == limits.TempOperationUpperValue;
        }
    }
}
