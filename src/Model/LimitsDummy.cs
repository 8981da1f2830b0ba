/*
 * Holds six candidate operating limits (temperature, voltage and current, each with a lower and an
 * upper bound) and records which of them have been assigned. Each property setter stores its value
 * and raises a matching flag. IsDataValid reports whether all six setters have run. IsOutOfMax
 * checks the values against the global limits in MainWindow.GLimits. CopyTo writes the values into
 * a LimitData.
 */
namespace BrinoRix.Model
{
	class LimitsDummy
	{ 
		public double TempOperationLowerValue
		{
			get => tempOperationLowerValue;
			// The flag is raised even when the new value equals the old one, and nothing here
			// clears it again.
			set
			{
				tempOperationLowerValue = value;
				tempOperationLowerValue_updated = true;
			}
		}
		public double TempOperationUpperValue
		{
			get => tempOperationUpperValue;
			set
			{
				tempOperationUpperValue = value;
				tempOperationUpperValue_updated = true;
			}
		}
		public double VoltageOperationLowerValue
		{
			get => voltageOperationLowerValue;
			set
			{
				voltageOperationLowerValue = value;
				voltageOperationLowerValue_updated = true;
			}
		}
		public double VoltageOperationUpperValue
		{
			get => voltageOperationUpperValue;
			set
			{
				voltageOperationUpperValue = value;
				voltageOperationUpperValue_updated = true;
			}
		}
		public double CurrentOperationLowerValue
		{
			get => currentOperationLowerValue;
			set
			{
				currentOperationLowerValue = value;
				currentOperationLowerValue_updated = true;
			}
		}
		public double CurrentOperationUpperValue
		{
			get => currentOperationUpperValue;
			set
			{
				currentOperationUpperValue = value;
				currentOperationUpperValue_updated = true;
			}
		}

		//To track all updated fields
		private bool tempOperationLowerValue_updated = false;
		private bool tempOperationUpperValue_updated = false;
		private bool voltageOperationLowerValue_updated = false;
		private bool voltageOperationUpperValue_updated = false;
		private bool currentOperationLowerValue_updated = false;
		private bool currentOperationUpperValue_updated = false;

		/// <summary>
		/// Backing values stay 0.0 until their setter runs.
		/// </summary>
		private double tempOperationLowerValue;
		private double tempOperationUpperValue;
		private double voltageOperationLowerValue;
		private double voltageOperationUpperValue;
		private double currentOperationLowerValue;
		private double currentOperationUpperValue;

		/// <summary>
		/// Only checks that each value was assigned, not the values themselves, so a lower bound
		/// above its upper bound still passes.
		/// </summary>
		public bool IsDataValid()
		{
			return (tempOperationLowerValue_updated &&
				tempOperationUpperValue_updated &&
				voltageOperationLowerValue_updated &&
				voltageOperationUpperValue_updated &&
				currentOperationLowerValue_updated &&
				currentOperationUpperValue_updated);
		}

		/// <summary>
		/// Check if something out of max limit.
		/// </summary>
		/// <param name="isOpenCircuit">True if opencircuit mode</param>
		/// <returns></returns>
		public bool IsOutOfMax(bool isOpenCircuit)
		{
			// Comparisons are strict, so a value equal to a global bound counts as inside. With a
			// global upper temperature of 60, a local 60 passes and 60.5 fails.
			bool check = (tempOperationUpperValue > MainWindow.GLimits.TempOperationUpperValue ||
				tempOperationLowerValue < MainWindow.GLimits.TempOperationLowerValue ||
				voltageOperationUpperValue > MainWindow.GLimits.VoltageOperationUpperValue ||
				voltageOperationLowerValue < MainWindow.GLimits.VoltageOperationLowerValue);

			// In open-circuit mode the current bounds are ignored.
			if (isOpenCircuit)
				return check;

			return check || (currentOperationUpperValue > MainWindow.GLimits.CurrentOperationUpperValue || currentOperationLowerValue < MainWindow.GLimits.CurrentOperationLowerValue);
		}

		/// <summary>
		/// Overwrites all six target values, including any that were never set here; those are
		/// copied as 0.0.
		/// </summary>
		public void CopyTo(LimitData limits)
		{
			limits.TempOperationLowerValue = TempOperationLowerValue;
			limits.TempOperationUpperValue = TempOperationUpperValue;
			limits.VoltageOperationLowerValue = VoltageOperationLowerValue;
			limits.VoltageOperationUpperValue = VoltageOperationUpperValue;
			limits.CurrentOperationLowerValue = CurrentOperationLowerValue;
			limits.CurrentOperationUpperValue = CurrentOperationUpperValue;
		}
	}
}
