/*
 * Holds a session's settings as a dictionary from setting name to text value, and the constructor
 * fills it with default values. Every value is stored as a string, including numbers and flags
 * such as "5.000" and "false", so any code reading a setting must parse it back into its type.
 */
using System.Collections.Generic;

namespace DiffAmpCalc.Models
{
    /// <summary>
    /// Wraps dictionary of session settings to save analog designer settings. 
    /// </summary>
    public class Session
    {
        /// <summary>
        /// Creates a dictionary of settings.
        /// </summary>
        public Dictionary<string, string> SessionList;
        /// <summary>
        /// Sets default settings for analog designer. 
        /// </summary>
        public Session()
        {
            // Dictionary.Add throws ArgumentException when a key is already present, so each key
            // may appear only once in this list or construction fails.
            SessionList = new Dictionary<string, string>();
            SessionList.Add("AltTerm", "False");
            SessionList.Add("PositiveVSPP", "5.000");
            SessionList.Add("PositiveVSDC", "2.500");
            SessionList.Add("NegativeVSPP", "5.000");
            SessionList.Add("NegativeVSDC", "2.500");
            SessionList.Add("OutputRF", "348");
            SessionList.Add("MidRG", "348");
            SessionList.Add("PositiveSourceRes", "50.0");
            SessionList.Add("NegativeSourceRes", "50.0");
            SessionList.Add("TargetGain", "1.000");
            SessionList.Add("OutputVCC", "5.00");
            SessionList.Add("OutputVEE", "-5.00");
            SessionList.Add("OutputVOCM", "0.000");
            SessionList.Add("OutputVRef", "1.00");
            SessionList.Add("OutputVRefRLN", "25.0");
            SessionList.Add("OutputVRefRLP", "25.0");
            SessionList.Add("OutputRDiff", "30.0");
            SessionList.Add("OutputGroundRLP", "25.0");
            SessionList.Add("OutputGroundRLN", "25.0");
            SessionList.Add("SelectedPartId", "AD8132");
            SessionList.Add("InputNoise", "0.00");
            SessionList.Add("AmbientTemperature", "25.0");
            SessionList.Add("IncludeTerminationResistors", "true");
            SessionList.Add("FilterEnabled", "false");
            SessionList.Add("FilterPoles", "1");
            SessionList.Add("Filter3dBFrequency", "100");
            SessionList.Add("FilterSignalFrequency", "1");
            // "E96", "SingleEnded", "Direct" and "None" are spelled exactly like members of
            // ToleranceType, TopologyType, CouplingType and OutputLoadType.
            SessionList.Add("Tolerance", "E96");
            SessionList.Add("Topology", "SingleEnded");
            SessionList.Add("Terminated", "false");
            SessionList.Add("Coupling", "Direct");
            SessionList.Add("InputTracking", "false");
            SessionList.Add("AutoOffset", "false");
            SessionList.Add("OutputLoad", "None");
        }
        public void SessionLoad ()
        {
        }

        public void SessionSave ()
        {
        }
    }
}
