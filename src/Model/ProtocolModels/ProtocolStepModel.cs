using System.Collections.Generic;
using BrinoRix.Model.EISModels;

namespace BrinoRix.Model.ProtocolModels
{
    /// <summary>
    /// One step of a protocol file. A Repeat step holds its steps in ChildProtocolStepList; Repeat
    /// and Increment steps have no SLimits.
    /// </summary>
    public class ProtocolStepModel
    {
        public GlobalData.StepType StepType { get; set; } = GlobalData.StepType.NONE;
        public List<StepConditionModel> StepConditions { get; set; } = new List<StepConditionModel>();
        public StepLimitsModel SLimits { get; set; }
        public string Current { get; set; }
        public string Voltage { get; set; }
        public string CurrentUnitSelected { get; set; }
        public int TimesToLoop { get; set; }
        public List<ProtocolStepModel> ChildProtocolStepList { get; set; }
        public string TemperatureTarget { get; set; }
        public IGamryEISModel GamryEISModel { get; set; }
    }
}
