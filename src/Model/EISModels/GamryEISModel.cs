using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace BrinoRix.Model.EISModels
{
    /// <summary>
    /// What the three EIS types share: the frequency sweep, the sample and the speed the
    /// measurement is optimised for. A model is equal to another of the same type whose settings
    /// all match.
    /// </summary>
    public abstract class GamryEISModel : IGamryEISModel
    {
        [JsonIgnore]
        public abstract EIS_TYPE EISType { get; }

        /// <summary>Hz</summary>
        public double InitialFrequency { get; set; } = 100000;
        /// <summary>Hz</summary>
        public double FinalFrequency { get; set; } = 0.1;
        public int PointsPerDecade { get; set; } = 10;
        /// <summary>cm²</summary>
        public double Area { get; set; } = 1;
        /// <summary>Ω</summary>
        public double EstimatedZ { get; set; } = 0.1;
        public GlobalData.Speed Speed { get; set; } = GlobalData.Speed.Normal;

        public bool IsEqualTo(IGamryEISModel model)
        {
            return model != null && model.GetType() == GetType() &&
                GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite)
                    .All(p => Equals(p.GetValue(this), p.GetValue(model)));
        }

        public IGamryEISModel Copy()
        {
            return (IGamryEISModel)MemberwiseClone();
        }
    }

    /// <summary>
    /// Drives an AC current around a DC current.
    /// </summary>
    public class GalvanostaticEISModel : GamryEISModel
    {
        public override EIS_TYPE EISType => EIS_TYPE.Galvanostatic_EIS;

        public double ACCurrent { get; set; } = 0.01;
        /// <summary>
        /// Older files say "(A rms)"; BuildProtocol reads that as "A".
        /// </summary>
        public string ACCurrentUnits { get; set; } = "A";
        public double DCCurrent { get; set; } = 0;
    }

    /// <summary>
    /// Drives an AC voltage around a DC voltage, taken against the reference or the open circuit.
    /// </summary>
    public class PotentiostaticEISModel : GamryEISModel
    {
        public override EIS_TYPE EISType => EIS_TYPE.Potentiostatic_EIS;

        /// <summary>mV rms</summary>
        public double ACVoltage { get; set; } = 10;
        /// <summary>V</summary>
        public double DCVoltage { get; set; } = 0;
        public GlobalData.DCVoltage DCVoltageReference { get; set; } = GlobalData.DCVoltage.vsEoc;
    }

    /// <summary>
    /// Drives an AC current, starting from InitialACCurrent, that is adjusted to reach the AC
    /// voltage.
    /// </summary>
    public class HybridEISModel : GamryEISModel
    {
        public override EIS_TYPE EISType => EIS_TYPE.Hybrid_EIS;

        /// <summary>mV rms</summary>
        public double ACVoltage { get; set; } = 10;
        /// <summary>A rms</summary>
        public double InitialACCurrent { get; set; } = 0.01;
        /// <summary>A</summary>
        public double DCCurrent { get; set; } = 0;
    }
}
