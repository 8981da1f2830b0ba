using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using BrinoRix.Model;

namespace BrinoRix
{
    /// <summary>
    /// Shows one pair of limits of a LimitData (Voltage, Current or Temp) as two sliders, the lower
    /// value above the upper one, and moves them within the bounds. Global limits move within the
    /// system limits; other limits within their own minimum and maximum, or within the global
    /// limits while those bounds are unset. Moving either slider writes the value back and raises
    /// PropertyChanged.
    /// </summary>
    public class RangeSlider : StackPanel, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private readonly Slider lowerSlider = new Slider();
        private readonly Slider upperSlider = new Slider();

        public RangeSlider(LimitData limits, string quantity)
        {
            object boundsSource = limits;
            string minimumPath = quantity + "OperationMinimum";
            string maximumPath = quantity + "OperationMaximum";
            LimitData globalLimits = limits.limitType == LimitType.Global ? MainWindow.SysLimits : MainWindow.GLimits;
            bool boundsUnset = limits.limitType == LimitType.Global ||
                (double)typeof(LimitData).GetProperty(maximumPath).GetValue(limits) <= (double)typeof(LimitData).GetProperty(minimumPath).GetValue(limits);
            if (boundsUnset && globalLimits != null)
            {
                boundsSource = globalLimits;
                minimumPath = quantity + "OperationLowerValue";
                maximumPath = quantity + "OperationUpperValue";
            }

            foreach (Slider slider in new[] { lowerSlider, upperSlider })
            {
                slider.SetBinding(RangeBase.MinimumProperty, new Binding(minimumPath) { Source = boundsSource });
                slider.SetBinding(RangeBase.MaximumProperty, new Binding(maximumPath) { Source = boundsSource });
                Children.Add(slider);
            }
            lowerSlider.SetBinding(RangeBase.ValueProperty, new Binding(quantity + "OperationLowerValue") { Source = limits, Mode = BindingMode.TwoWay });
            upperSlider.SetBinding(RangeBase.ValueProperty, new Binding(quantity + "OperationUpperValue") { Source = limits, Mode = BindingMode.TwoWay });
            if (limits.limitType != LimitType.Global && limits.limitType != LimitType.System)
            {
                // A step's limits move only while the step overrides them.
                SetBinding(IsEnabledProperty, new Binding("CanEdit" + quantity) { Source = limits });
            }

            lowerSlider.ValueChanged += (s, e) =>
            {
                if (lowerSlider.IsMouseCaptureWithin && lowerSlider.Value > upperSlider.Value) lowerSlider.Value = upperSlider.Value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LowerValue"));
            };
            upperSlider.ValueChanged += (s, e) =>
            {
                if (upperSlider.IsMouseCaptureWithin && upperSlider.Value < lowerSlider.Value) upperSlider.Value = lowerSlider.Value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UpperValue"));
            };
        }
    }
}
