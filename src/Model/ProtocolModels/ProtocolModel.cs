using System.Collections.Generic;

namespace BrinoRix.Model.ProtocolModels
{
    /// <summary>
    /// A protocol as Json.NET writes it to a .pro2 file: the charger it was written for, when and
    /// by which version, and its steps.
    /// </summary>
    public class ProtocolModel
    {
        public Charger Charger { get; set; }
        public string LastUpdated { get; set; }
        public string Version { get; set; }
        public List<ProtocolStepModel> ProtocolStepList { get; set; }
    }
}
