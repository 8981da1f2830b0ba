using System.ComponentModel;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using BrinoRix.Model;

namespace BrinoRix
{
    /// <summary>
    /// Shows one pair of limits of a LimitData (Voltage, Current or Temp) as two sliders, the lower
    /// value above the upper one, moving between the LimitData's minimum and maximum. Moving either
    /// slider writes the value back and raises PropertyChanged.
    /// </summary>
    public class RangeSlider : StackPanel, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private readonly Slider lowerSlider = new Slider();
        private readonly Slider upperSlider = new Slider();

        public RangeSlider(LimitData limits, string quantity)
        {
            AssignUnsetBounds(limits, quantity);
            foreach (Slider slider in new[] { lowerSlider, upperSlider })
            {
                slider.SetBinding(RangeBase.MinimumProperty, new Binding(quantity + "OperationMinimum") { Source = limits });
                slider.SetBinding(RangeBase.MaximumProperty, new Binding(quantity + "OperationMaximum") { Source = limits });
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

        /// <summary>
        /// Bounds that were never set (the maximum not above the minimum) come from the limits
        /// above: the system limits for the global limits, the global limits for a step's.
        /// </summary>
        private static void AssignUnsetBounds(LimitData limits, string quantity)
        {
            PropertyInfo minimum = typeof(LimitData).GetProperty(quantity + "OperationMinimum");
            PropertyInfo maximum = typeof(LimitData).GetProperty(quantity + "OperationMaximum");
            if ((double)maximum.GetValue(limits) > (double)minimum.GetValue(limits))
            {
                return;
            }
            if (limits.limitType == LimitType.Global && MainWindow.SysLimits != null)
            {
                minimum.SetValue(limits, typeof(LimitData).GetProperty(quantity + "OperationLowerValue").GetValue(MainWindow.SysLimits));
                maximum.SetValue(limits, typeof(LimitData).GetProperty(quantity + "OperationUpperValue").GetValue(MainWindow.SysLimits));
            }
            else if (limits.limitType != LimitType.Global && MainWindow.GLimits != null && MainWindow.selectedProtocol != null)
            {
                Configuration.AssignGlobalValuesToMaxMin(limits);
            }
        }
    }
}
