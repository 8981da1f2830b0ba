namespace BrinoRix.Model.ProtocolModels
{
    /// <summary>
    /// The limits of a step as the files keep them: the six values LimitData edits, and the time
    /// and capacity limits older files carry.
    /// </summary>
    public class StepLimitsModel
    {
        public double VoltageLowerValue { get; set; }
        public double VoltageUpperValue { get; set; }
        public double CurrentLowerValue { get; set; }
        public double CurrentUpperValue { get; set; }
        public double TempLowerValue { get; set; }
        public double TempUpperValue { get; set; }
        public double TimeLowerValue { get; set; }
        public double TimeUpperValue { get; set; }
        public double CapacityLowerValue { get; set; }
        public double CapacityUpperValue { get; set; }
    }
}
