namespace BrinoRix.Model.EISModels
{
    /// <summary>
    /// The settings of an EIS step for Gamry hardware. Each EIS type has its own model; the
    /// protocol files keep the model's type name beside its values.
    /// </summary>
    public interface IGamryEISModel
    {
        EIS_TYPE EISType { get; }

        bool IsEqualTo(IGamryEISModel model);

        IGamryEISModel Copy();
    }
}
