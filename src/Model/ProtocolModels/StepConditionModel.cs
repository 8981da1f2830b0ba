using System.Collections.Generic;

namespace BrinoRix.Model.ProtocolModels
{
    /// <summary>
    /// A condition of a step ("End step", "Save data", ...) with its statements, joined by
    /// ConditionAndOr.
    /// </summary>
    public class StepConditionModel
    {
        public string ConditionType { get; set; }
        public string ConditionModifier { get; set; } = "Any time";
        public AndOr ConditionAndOr { get; set; } = AndOr.OR;
        public List<ConditionDetailsModel> ConditionDetails { get; set; } = new List<ConditionDetailsModel>();
    }

    /// <summary>
    /// One statement of a condition, e.g. "Voltage &gt;= 4.2 V".
    /// </summary>
    public class ConditionDetailsModel
    {
        public string LeftSideCondition { get; set; }
        public string ConditionOperator { get; set; }
        public string RightSideCondition { get; set; }
        public string RightSideUnits { get; set; }
    }
}
