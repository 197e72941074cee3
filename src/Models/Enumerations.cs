namespace DiffAmpCalc.Models
{   
    /// <summary>
    /// Defines coupling type (input)
    /// </summary>
    public enum CouplingType
    {
        Direct,
        AC,
        ACPreTermination
    }
    /// <summary>
    /// Defines recommended types of loads.
    /// </summary>
    public enum OutputLoadType
    {
        None,
        Differential,
        GndReferred,
        VReferred
    }
    /// <summary>
    /// Identifies types of parts (analog).
    /// </summary>
    public enum GuidanceType
    {
        None,
        AD8137,
        ADA4927A,
        ADA4927B,
        ADA4937,
        ADA4938,
        ADA4939,
        General,
        MinimumGain
    }
    /// <summary>
    /// Identifies types of errors.
    /// </summary>
    public enum WarningType
    {
        None,
        VsMax,
        VsMin,
        Vocm,
        OffsetP,
        OffsetN,
        AmpP,
        AmpN,
        RsP,
        RgText,
        RgScroll,
        Gain,
        AutoOffset,
        RDiff,
        RLN,
        RLP,
        VRef,
        Noise,
        Power,
        Temp,
        Filter3dBFrequency,
        FilterSignalFrequency
    }
    /// <summary>
    /// Defines Topology type - Single Ended or Differential output.
    /// </summary>
    public enum TopologyType
    {
        SingleEnded,
        Differential
    }
    /// <summary>
    /// Enumerated type defining common resistor tolerances, T2SF denotes special handling.
    /// Exact is no series: Rg stays as typed.
    /// </summary>
    public enum ToleranceType
    {
        T2SF,
        E192,
        E96,
        E48,
        E24,
        Exact
    }
}
