/*
 * Recomputes a differential amplifier's circuit state whenever one of its settings changes, and
 * publishes the results for the views to display. Most setters store the new value and call
 * Recalculate. Recalculate runs in a fixed order: it derives gain options from the part's type
 * string, resolves source, termination and offset values, snaps resistors to the chosen tolerance
 * series, and samples one sine cycle with clipping. From those samples it derives the readouts,
 * graph data, power, warnings, bandwidth and noise, then sends a Messenger notification. The steps
 * share scratch fields such as Rf, Rg, Rthevenin, Vthevenin, beta and the waveform arrays, so
 * reordering them changes results. AutoAlign repeats the recalculation step by step until clipping
 * just stops.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace DiffAmpCalc.Models
{
    /// <summary>
    /// Derives from MvvmLight's ObservableObject, but only the warning-border properties use its
    /// Set helper to raise PropertyChanged. The other properties either send a
    /// NotificationMessage&lt;Physics&gt; through Messenger.Default or notify no one. Listeners
    /// then tell messages apart by the string the message carries.
    /// </summary>
    public class Physics : ObservableObject
    {
        // NOTE:  Changes to these constants consume more time during the calculation, which affects the peak rates
        private static int WAVEPOINTS = 104;
        /// <summary>
        /// With 104 points, WAVEPEAK1 is 26 and WAVEPEAK2 is 3*104/4-1 = 77. The sine argument is
        /// 2*pi*i/103, so index 26 falls near the positive crest (26/103 of a cycle) and index 77
        /// near the negative crest (77/103). ComputePointVoltages and CalculateGraphLimits read
        /// these two indices as the extremes of every waveform.
        /// </summary>
        private static int WAVEPEAK1 = WAVEPOINTS / 4;
        private static int WAVEPEAK2 = 3 * WAVEPOINTS / 4 - 1;
        // For this code set up to generate the wave, the number of wave points must always be a modulo 4 number.
        // Actual data that is shown to the user is between the WAVEPEAK1 and WAVEPEAK2 index.
        public static int XAXISINTERVAL = WAVEPEAK1;
        /// <summary>
        /// Whole volts added above the ceiling of the maximum and below the floor of the minimum
        /// when graph limits are not forced. For example, a 3.2 V peak gives a top limit of 4 + 1 =
        /// 5.
        /// </summary>
        private static int YAXISBUFFER = 1;
        private static System.Drawing.KnownColor BASEBGCOLOR = System.Drawing.KnownColor.Black;
        /// <summary>
        /// Background colour for a graph whose waveform was clipped. SetPlotGraphData chooses
        /// between this and BASEBGCOLOR from IsInputClipped and IsOutputClipped.
        /// </summary>
        private static System.Drawing.KnownColor CLIPPEDBGCOLOR = System.Drawing.KnownColor.Maroon;

        /// <summary>
        /// The setters called here run while SelectedPart is still null, so each Recalculate they
        /// start returns at once. CheckGuidance tolerates the missing part through its try block
        /// and the null SelectedPartId. The SignalPropertySet objects are created first because
        /// later steps write into their channels. switchParts starts empty, and UpdateSwitchPart
        /// relies on that to seed itself on its first call.
        /// </summary>
        public Physics()
        {
            SourceSignalProperties = new SignalPropertySet("source");
            InputSignalProperties = new SignalPropertySet("input");
            OutputSignalProperties = new SignalPropertySet("output");
            Tolerance = ToleranceType.E96;
            Topology = new TopologyInfo(TopologyType.SingleEnded, CouplingType.Direct, false);
            OutputLoad = OutputLoadType.None;
            PowerConsumption = new PowerConsumption();
            WarningInfoVsMin = "";
            WarningInfoVsMax = "";
            WarningInfoRg = "";
            Guidance = GuidanceType.None;
            ClippingCode = 0;
            switchParts = new System.Collections.Generic.Dictionary<string, string>();
        }

        private OutputLoadType _outputLoad;
        /// <summary>
        /// The setter recalculates even when the same load type is set again, because there is no
        /// equality guard here. ComputePower later chooses rlp, rln and vRef from this value.
        /// </summary>
        public OutputLoadType OutputLoad
        {
            get { return _outputLoad; }
            set
            {
                _outputLoad = value;
                Recalculate("OutputLoad");
            }
        }

        /// <summary>
        /// Set only by the Tolerance setter. It records whether the last assignment actually
        /// changed the series, so the Rg scroll alignment runs only on a real change.
        /// </summary>
        private bool _toleranceChanged;
        private ToleranceType _tolerance;
        public ToleranceType Tolerance
        {
            get
            {
                return _tolerance;
            }
            set
            {
                // The comparison must happen before _tolerance is overwritten; otherwise the flag
                // would always read false.
                _toleranceChanged = (_tolerance != value);
                _tolerance = value;
                // StepSize has to be current before UpdateRgScrollProperties runs, because
                // GetScrollTag and ComputeScrollValue scale by it. For example, switching from E96
                // to E24 changes 1 kΩ from tag 288 to tag 72.
                StepSize = GetStepSize();
                if (_toleranceChanged) UpdateRgScrollProperties(value);
                // The Exact setting hides the Rg scroller, because there are no series steps to
                // scroll through.
                RgScrollVisibility = (value == ToleranceType.Exact) ? "Hidden" : "Visible";
                Recalculate("Tolerance");
            }
        }

        /// <summary>
        /// Re-encodes MidRG as a tag under the new StepSize. For a series tolerance it also snaps
        /// the stored Rg to a series value, writing the field directly so no nested recalculation
        /// starts; the Tolerance setter's own Recalculate then uses the snapped value. Example:
        /// under E96, MidRG 1000 gives tag 288 and stays 1000.
        /// </summary>
        private void UpdateRgScrollProperties(ToleranceType t)
        {
            RgScrollTag = GetScrollTag(MidRG);
            if (t != ToleranceType.Exact)
            {
                // Passing true makes GetScrollValue pick whichever of the tag's value and the next
                // lower step is nearer to the current MidRG.
                _midRG = GetScrollValue(MidRG, RgScrollTag, true);  // Force the alignment of R_G to a standard value
                ReEvaluateRgScrollTag(_midRG, RgScrollTag);     // Allow to pick one lower due to rounding generating a resultant that is further away than the next alternative
            }
        }

        private TopologyInfo _topology;
        /// <summary>
        /// Besides storing the new topology, this setter keeps _negativeVSDC consistent with
        /// whether the Vthevenin factor is currently folded into it, which
        /// _previousNegSourceResStatus records. Guidance and warnings are cleared before the final
        /// Recalculate rebuilds them. The value must not be null, because its fields are read
        /// immediately.
        /// </summary>
        public TopologyInfo Topology
        {
            get { return _topology; }
            set
            {
                _topology = value;
                CheckGuidance();
                ClearWarningFlag();
                // Without termination there is no divider, so the alternate termination is
                // switched off. UpdateNegativeSourceValues then divides out a Vthevenin factor
                // that was applied earlier, if the status says one was.
                if (_topology.Terminated == false)
                {
                    _altTerm = false;
                    UpdateNegativeSourceValues();
                }
                // Alternate termination is cleared for a differential source. If the offset was
                // marked THEVENIZED, the factor is divided out; otherwise dividing by 1.0 leaves
                // it unchanged. Either way the status returns to INIT.
                if (_topology.Topology == TopologyType.Differential)
                {
                    _altTerm = false;
                    if (Topology.Terminated == true)
                    {
                        if (_previousNegSourceResStatus == "THEVENIZED")
                        {
                            _negativeVSDC = _negativeVSDC / Vthevenin;
                            _previousNegSourceResStatus = "INIT";
                        }
                        else
                        {
                            _negativeVSDC = _negativeVSDC / 1.0;
                            _previousNegSourceResStatus = "INIT";
                        }
                    }
                }
                // By this point _altTerm has already been cleared for unterminated and
                // differential sources. So the inner block can only act on a terminated
                // single-ended source with alternate termination on, under AC or pre-termination
                // AC coupling.
                if (_topology.Coupling != CouplingType.Direct)
                {
                    if (Topology.Terminated == true && _altTerm == true)
                    {
                        // Removes the divider factor from the negative offset and resets Vthevenin
                        // to 1 before the alternate termination is dropped.
                        _negativeVSDC = _negativeVSDC / Vthevenin;
                        Vthevenin = 1.0;
                        _previousNegSourceResStatus = "INIT";
                    }
                    _altTerm = false;
                    // For AC-coupled topologies, the negative source resistance is made to match
                    // the positive one.
                    _negativeSourceRes = _positiveSourceRes;
                }

                Recalculate("Topology");
            }
        }

        private PartItem _selectedPart;
        /// <summary>
        /// The value must be non-null, because its PartId is read at once. SelectedPartId is set
        /// before CheckGuidance because the part-id specific guidance checks compare against it.
        /// </summary>
        public PartItem SelectedPart
        {
            get { return _selectedPart; }
            set
            {
                _selectedPart = value;
                SelectedPartId = value.PartId;
                CheckGuidance();
                Recalculate("SelectedPart");
            }
        }

        string _selectedPartId;
        public string SelectedPartId
        {
            get { return _selectedPartId; }
            set { _selectedPartId = value; }
        }

        /// <summary>
        /// Records whether _negativeVSDC currently includes the Vthevenin factor. The values used
        /// are "----" (initial), "INIT", "THEVENIZED" and "UNTHEVENIZED". The Topology setter and
        /// UpdateNegativeSourceValues read it to decide whether to divide that factor out again.
        /// </summary>
        private string _previousNegSourceResStatus = "----";
        public string PreviousNegSourceResStatus
        {
            get { return _previousNegSourceResStatus; }
            set { _previousNegSourceResStatus = value; }
        }

        /// <summary>
        /// "CURR" while AutoOffset is on and "PREV" after it is turned off. UpdateSourceValues
        /// restores OrigPosVSDC and OrigNegVSDC once when it sees "PREV", then clears this back to
        /// "".
        /// </summary>
        private string _previousAutoOffsetState = "";
        public string PreviousAutoOffsetState
        {
            get { return _previousAutoOffsetState; }
            set { _previousAutoOffsetState = value; }
        }

        private bool _inputTracking;
        /// <summary>
        /// Turning tracking on saves the current negative VSPP and VSDC as strings, but only when
        /// no snapshot exists yet, so toggling on twice keeps the first one. UpdateSourceValues
        /// copies the positive values over while tracking is on, and restores and clears the
        /// snapshot once tracking goes off. The notification is sent after Recalculate, so
        /// listeners read the recomputed values.
        /// </summary>
        public bool InputTracking
        {
            get { return _inputTracking; }
            set
            {
                _inputTracking = value;
                if (value == true)
                {
                    _trackingNegativeVSPP = _trackingNegativeVSPP == "" ? NegativeVSPP.ToString() : _trackingNegativeVSPP;
                    _trackingNegativeVSDC = _trackingNegativeVSDC == "" ? NegativeVSDC.ToString() : _trackingNegativeVSDC;
                    IsVsNegativeScrollButtonVisible = false;
                }
                else
                {
                    IsVsNegativeScrollButtonVisible = true;
                }
                Recalculate("InputTracking");
                Messenger.Default.Send(new NotificationMessage<Physics>(this, "InputTracking"));
            }
        }

        private bool _autoOffset;
        public bool AutoOffset
        {
            get { return _autoOffset; }
            set
            {
                _autoOffset = value;
                // Stored before Recalculate so that UpdateSourceValues, running inside it, already
                // sees "PREV" and can restore the saved manual offsets in the same pass.
                _previousAutoOffsetState = value ? "CURR" : "PREV";
                Recalculate("AutoOffset");
                Messenger.Default.Send(new NotificationMessage<Physics>(this, "AutoOffset"));
            }
        }

        /// <summary>
        /// An empty string means no snapshot is held. Otherwise the strings hold NegativeVSPP and
        /// NegativeVSDC as they were when InputTracking was switched on.
        /// </summary>
        private string _trackingNegativeVSPP = "";
        private string _trackingNegativeVSDC = "";
        private bool _enableVDCAndVOCM;
        public bool EnableVDCAndVOCM
        {
            get { return _enableVDCAndVOCM; }
            set { _enableVDCAndVOCM = value; }
        }

        /// <summary>
        /// Written by ComputeVoltageWaveforms on every recalculation. AutoAlign polls it together
        /// with IsOutputClipped to find the largest amplitude that does not clip.
        /// </summary>
        private bool _isInputClipped;
        public bool IsInputClipped
        {
            get { return _isInputClipped; }
            set { _isInputClipped = value; }
        }

        private bool _isOutputClipped;
        public bool IsOutputClipped
        {
            get { return _isOutputClipped; }
            set { _isOutputClipped = value; }
        }

        /// <summary>
        /// Set to 0 when nothing clips, 1 for input clipping only, 2 for output clipping only, and
        /// 3 for both. The value is derived from IsInputClipped and IsOutputClipped inside the
        /// waveform loop.
        /// </summary>
        private int _clippingCode;
        public int ClippingCode
        {
            get { return _clippingCode; }
            set { _clippingCode = value; }
        }

        private bool _circuitIsThevenized;
        public bool CircuitIsThevenized
        {
            get { return _circuitIsThevenized; }
            set { _circuitIsThevenized = value; }
        }

        /// <summary>
        /// The fraction of the source voltage that survives the source resistance and termination
        /// divider; 1 means no division. Several methods rewrite it, and ComputeVoltageWaveforms,
        /// ComputePointVoltages and ComputeActualGain force it to 1 when the topology is not
        /// terminated.
        /// </summary>
        private double Vthevenin = 1;
        /// <summary>
        /// Set by UpdateSourceValues when it has to clamp a VSPP value into range. Recalculate
        /// reports them as SetPositiveVSPPLimit or SetNegativeVSPPLimit, but only when that same
        /// property triggered the pass.
        /// </summary>
        private bool _setPositiveVSPPLimit;
        private bool _setNegativeVSPPLimit;

        /// <summary>
        /// The negative DC offset last entered by hand while both AutoOffset and InputTracking were
        /// off, kept as a three-decimal string. With AltTerm it is stored with Vthevenin divided
        /// out. UpdateSourceValues multiplies the factor back in when it restores the value. An
        /// empty string means nothing is saved.
        /// </summary>
        private string _allOffNegVSDC = "";

        private string _tempPosVSPP = "";
        public string TempPosVSPP
        {
            get { return _tempPosVSPP; }
            set { _tempPosVSPP = value; }
        }

        private string _tempPosVSDC = "";
        public string TempPosVSDC
        {
            get { return _tempPosVSDC; }
            set { _tempPosVSDC = value; }
        }

        private string _tempNegVSPP = "";
        public string TempNegVSPP
        {
            get { return _tempNegVSPP; }
            set { _tempNegVSPP = value; }
        }

        private string _tempNegVSDC = "";
        public string TempNegVSDC
        {
            get { return _tempNegVSDC; }
            set { _tempNegVSDC = value; }
        }

        /// <summary>
        /// UpdateSourceValues refreshes these two strings at the end of each pass while AutoOffset
        /// is off. When AutoOffset is later turned off again, they are parsed back into the offsets
        /// once.
        /// </summary>
        private string _origPosVSDC = "";
        public string OrigPosVSDC
        {
            get { return _origPosVSDC; }
            set { _origPosVSDC = value; }
        }

        private string _origNegVSDC = "";
        public string OrigNegVSDC
        {
            get { return _origNegVSDC; }
            set { _origNegVSDC = value; }
        }

        /// <summary>
        /// These fields are shared scratch state. Rf, Rg, Rthevenin, Vthevenin and Gain are
        /// rewritten by UpdateSourceValues, RinCheck, ComputeVoltageWaveforms, SetBandwidthData and
        /// SetNoiseData, so each of these methods sees whatever the previously run one left behind.
        /// </summary>
        private double Rthevenin;
        private double _gainOption1;
        private double _gainOption2;
        private double Rf;
        private double Rfx;
        private double Rg;
        private double RgInt;
        private double Rgx;
        /// <summary>
        /// beta is the feedback fraction (Rg + Rthevenin) / (Rf + Rg + Rthevenin). betaDC is the
        /// same fraction for the DC path, which differs under AC coupling. Both are written by
        /// ComputeBetaValues through out parameters.
        /// </summary>
        private double beta;
        private double betaDC;
        private double Gain;
        private double vin;
        private bool UseRgx;
        /// <summary>
        /// The source DC offset that would centre the amplifier inputs, computed by
        /// UpdateSourceValues. AutoAlign steps both offsets toward it.
        /// </summary>
        private double vpBest;
        /// <summary>
        /// Each array holds one sine cycle of 104 samples. VinP and VinN are the source values
        /// after the divider, possibly clipped. VinPReal and VinNReal are the unscaled source
        /// values, rebuilt again by SetPlotGraphData. Vp and Vn are the amplifier input pins, VoutP
        /// and VoutN the outputs, and VoutD the differential output trace. The same array instances
        /// are reused on every pass.
        /// </summary>
        double[] VinP = new double[WAVEPOINTS];
        double[] VinN = new double[WAVEPOINTS];
        double[] VinPReal = new double[WAVEPOINTS];
        double[] VinNReal = new double[WAVEPOINTS];
        double[] Vp = new double[WAVEPOINTS];
        double[] Vn = new double[WAVEPOINTS];
        double[] VoutP = new double[WAVEPOINTS];
        double[] VoutN = new double[WAVEPOINTS];
        double[] VoutD = new double[WAVEPOINTS];

        /// <summary>
        /// Warnings are appended by growing these arrays one element at a time with Array.Resize.
        /// ClearWarningFlag replaces both with empty arrays at the start of CheckWarning.
        /// </summary>
        public WarningType[] WarningArray = new WarningType[0];
        public string[] WarningCodeArray = new string[0];

        /// <summary>
        /// Built at the start of each Recalculate by ComputeInternalGainValues. UpdateSourceValues
        /// reads its "Gain3" entry to cap the gain, so it must be filled before
        /// ComputeSourceSettings runs.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> dictInternalGains;

        /// <summary>
        /// Runs the whole model in dependency order, and only once a part is selected. Each step
        /// reads fields written by the steps before it: waveforms need the resistances, readouts
        /// and power need the waveforms, and noise needs the bandwidth. TriggerElement is the name
        /// of the changed setting. UpdateSourceValues branches on it, and it is echoed in the final
        /// notification.
        /// </summary>
        private void Recalculate(string TriggerElement)
        {
            if (SelectedPart != null)
            {
                dictInternalGains = ComputeInternalGainValues();
                // A trigger containing "GainsSelection" leaves InternalGains as it is, so picking
                // an entry from that list does not rebuild the list behind it.
                if (!TriggerElement.Contains("GainsSelection"))
                {
                    InternalGains = GetGainSelectorValues(dictInternalGains, "Gains", ',');
                }
                // This step can also move _positiveSourceRes, the offsets, the supplies, VOCM and
                // _midRG directly through their backing fields. It therefore runs before anything
                // that reads them.
                ComputeSourceSettings(TriggerElement);
                // Snapping the termination and feedback resistors to series values only applies
                // when a tolerance series is chosen; Exact keeps computed values.
                if (Tolerance != ToleranceType.Exact)
                {
                    ComputeFinalResistance();
                }
                CheckGuidance();
                // The waveform step needs Rthevenin, Vthevenin, OutputRF and MidRG as just
                // settled. Later steps read the arrays and clip flags it produces.
                ComputeVoltageWaveforms();
                // This must run before SetPlotGraphData, because SetPlotGraphData rewrites
                // VinPReal and VinNReal without the divider scaling that the readouts need.
                ComputePointVoltages(TriggerElement);
                ComputeActualGain();
                SetPlotGraphData();
                PowerConsumption = ComputePower();
                // CheckWarning clears and rebuilds both warning arrays. Any warning RinCheck added
                // earlier in this pass is dropped unless CheckWarning's own RinCheck calls add it
                // again.
                CheckWarning();
                SetBandwidthData();
                SetNoiseData();

                // Builds the optional flag suffix. For example, clamping PositiveVSPP during
                // auto-align sends "Recalculate, PositiveVSPP, SetPositiveVSPPLimit, AutoAlign". A
                // plain change sends "Recalculate, PositiveVSPP".
                string limitFlags = "";
                if (TriggerElement == "PositiveVSPP" && _setPositiveVSPPLimit)
                {
                    limitFlags = !limitFlags.Equals("") ? limitFlags + ", SetPositiveVSPPLimit" : "SetPositiveVSPPLimit";
                }
                if (TriggerElement == "NegativeVSPP" && _setNegativeVSPPLimit)
                {
                    limitFlags = !limitFlags.Equals("") ? limitFlags + ", SetNegativeVSPPLimit" : "SetNegativeVSPPLimit";
                }
                if (InAutoAlign)
                {
                    limitFlags = !limitFlags.Equals("") ? limitFlags + ", AutoAlign" : "AutoAlign";
                }
                Messenger.Default.Send(new NotificationMessage<Physics>(this, "Recalculate, " + TriggerElement + (!limitFlags.Equals("") ? ", " + limitFlags : "")));
            }
        }

        private double _positiveVSPP;
        /// <summary>
        /// Equal values are ignored, so re-setting a value does not recalculate. UpdateSourceValues
        /// may still clamp the stored value into 0 to 4*(VCC-VEE) during the pass this setter
        /// starts.
        /// </summary>
        public double PositiveVSPP
        {
            get { return _positiveVSPP; }
            set
            {
                if (_positiveVSPP != value)
                {
                    _positiveVSPP = value;
                    Recalculate("PositiveVSPP");
                }
            }
        }

        private double _positiveVSDC;
        public double PositiveVSDC
        {
            get { return _positiveVSDC; }
            set
            {
                if (_positiveVSDC != value)
                {
                    _positiveVSDC = value;
                    // Runs CheckWarning ahead of Recalculate. Recalculate calls CheckWarning again
                    // after the new waveforms exist, and that second call clears and replaces the
                    // result of this one.
                    CheckWarning();
                    Recalculate("PositiveVSDC");
                }
            }
        }

        private double _negativeVSPP;
        public double NegativeVSPP
        {
            get { return _negativeVSPP; }
            set
            {
                if (_negativeVSPP != value)
                {
                    _negativeVSPP = value;
                    Recalculate("NegativeVSPP");
                }
            }
        }

        private double _negativeVSDC;
        /// <summary>
        /// A manual entry while neither AutoOffset nor InputTracking is active is also saved in
        /// _allOffNegVSDC. The value's own Recalculate and later passes can then restore it.
        /// </summary>
        public double NegativeVSDC
        {
            get { return _negativeVSDC; }
            set
            {
                if (_negativeVSDC != value)
                {
                    _negativeVSDC = value;
                    // Need to update the _allOffNegVSDC field, since this represents the true VSDC- value
                    if (AutoOffset == false && InputTracking == false)
                    {
                        // With AltTerm the entered value includes the Vthevenin factor, so it is
                        // divided out before saving. For example, 0.6 with Vthevenin 0.5 is saved
                        // as "1.200".
                        _allOffNegVSDC = AltTerm ? string.Format("{0:#,0.000}", value / Vthevenin) : string.Format("{0:#,0.000}", value);
                    }
                    CheckWarning();
                    Recalculate("NegativeVSDC");
                }
            }
        }

        private double _inputRes;
        /// <summary>
        /// UpdateSourceValues sets this to the amplifier input resistance in parallel with the
        /// termination resistor. ComputeSourceSettings sets it to PositiveSourceRes for terminated
        /// topologies.
        /// </summary>
        public double InputRes
        {
            get { return _inputRes; }
            set { _inputRes = value; }
        }

        /// <summary>
        /// Stores the strings prevRF, prevRG, prevPartId and prevPartType for the last recorded
        /// part. UpdateSwitchPart uses them to carry an Rg value across part changes.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> switchParts;
        /// <summary>
        /// Records the current part's RF, RG, id and type, and in some transitions restores a saved
        /// Rg into _midRG. It writes the field directly, so no recalculation starts from here.
        /// _selectedPart must already be set.
        /// </summary>
        public void UpdateSwitchPart(PartItem partToPush)
        {
            // On the first call nothing is restored, and partToPush is not read.
            if (switchParts.Count == 0)
            {
                // Adding in the initial default part that rested on the form when it was loaded, since the process doesn't update
                // the switchParts during the Constructor function stage of Physics
                switchParts.Add("prevRF", _outputRF.ToString());
                switchParts.Add("prevRG", _midRG.ToString());
                switchParts.Add("prevPartId", _selectedPart.PartId.ToString());
                switchParts.Add("prevPartType", _selectedPart.PartType.ToString());
            }
            else
            {
                string partToPushPartId = partToPush.PartId;

                // Pushing the part that is already recorded refreshes the record. The type test
                // below then compares the previously recorded type with the current one.
                if (partToPushPartId == switchParts["prevPartId"])
                {
                    string switchPartsPrevRG = switchParts["prevRG"];
                    string switchPartsPrevPartType = switchParts["prevPartType"];

                    switchParts["prevRF"] = _outputRF.ToString();
                    switchParts["prevRG"] = _midRG.ToString();
                    switchParts["prevPartId"] = _selectedPart.PartId.ToString();
                    switchParts["prevPartType"] = _selectedPart.PartType.ToString();

                    // The saved Rg comes back only when the recorded type was "1" and the current
                    // type is neither "1" nor "2". For example, moving from "1" to
                    // "1000;500;250;YES" restores the Rg that was recorded alongside type "1".
                    if (switchParts["prevPartType"] != "1" && switchPartsPrevPartType == "1" && switchParts["prevPartType"] != "2")
                    {
                        _midRG = double.Parse(switchPartsPrevRG);
                    }
                    return;
                }
                else
                {
                    // A one-character type such as "1" or "2" only refreshes the record. Longer,
                    // multi-field types fall through and take their Rg from the previous record.
                    if (_selectedPart.PartType.Length == 1) // The current part configuration is loading in fully configured (Rf is set) it's either the INTIAL or a fully configured prior value
                    {
                        switchParts["prevRF"] = _outputRF.ToString();
                        switchParts["prevRG"] = _midRG.ToString();
                        switchParts["prevPartId"] = _selectedPart.PartId.ToString();
                        switchParts["prevPartType"] = _selectedPart.PartType.ToString();
                        return;
                    }
                    // The current part configuration is full routing resistor configuration and potentially multiple values; the real Rg/RgInt value is the previous RG
                    double RgValueToLoad = double.Parse(switchParts["prevRG"]);
                    switchParts["prevRF"] = _outputRF.ToString();
                    switchParts["prevRG"] = _midRG.ToString();
                    switchParts["prevPartId"] = _selectedPart.PartId.ToString();
                    switchParts["prevPartType"] = _selectedPart.PartType.ToString();
                    // Assigned after the record is overwritten, so the Rg that is loaded is the
                    // one saved before this switch. The value stored for the next switch is the Rg
                    // in use before it.
                    _midRG = RgValueToLoad;
                }
            }
        }

        private double _positiveSourceRes;
        /// <summary>
        /// Guarded against equal values. ComputeSourceSettings may lower the backing field without
        /// going through this setter, so the notification is sent after Recalculate to report the
        /// final value.
        /// </summary>
        public double PositiveSourceRes
        {
            get { return _positiveSourceRes; }
            set
            {
                if (_positiveSourceRes != value)
                {
                    _positiveSourceRes = value;
                    Recalculate("PositiveSourceRes");
                    Messenger.Default.Send(new NotificationMessage<Physics>(this, "PositiveSourceRes"));
                }
            }
        }

        private double _negativeSourceRes;
        /// <summary>
        /// Only stores and notifies; changing it does not trigger a recalculation.
        /// UpdateSourceValues and the Topology setter also write the backing field directly.
        /// </summary>
        public double NegativeSourceRes
        {
            get { return _negativeSourceRes; }
            set
            {
                _negativeSourceRes = value;
                Messenger.Default.Send(new NotificationMessage<Physics>(this, "NegativeSourceRes"));
            }
        }

        private double _sourceRTP;
        /// <summary>
        /// The termination resistor on the positive input. 100000000000 (Rsmax) stands for no
        /// termination, and UpdateSourceValues maps zero or negative results to that value as well.
        /// </summary>
        public double SourceRTP
        {
            get { return _sourceRTP; }
            set { _sourceRTP = value; }
        }

        private double _sourceRTN;
        public double SourceRTN
        {
            get { return _sourceRTN; }
            set { _sourceRTN = value; }
        }

        double _midRG;
        public double MidRG
        {
            get { return _midRG; }
            set
            {
                if (_midRG != value)
                {
                    _midRG = value;
                    // The tag is updated before Recalculate so the scroller position matches the
                    // new Rg. Recalculate may still snap _midRG to a series value afterwards.
                    RgScrollTag = GetScrollTag(MidRG);
                    Recalculate("MidRG");
                    Messenger.Default.Send(new NotificationMessage<Physics>(this, "MidRG"));
                }
            }
        }

        private double _outputRF;
        /// <summary>
        /// Only stores and notifies. UpdateSourceValues and ComputeInternalGainValues write
        /// _outputRF directly during a pass, while ComputeFinalResistance writes through this
        /// setter.
        /// </summary>
        public double OutputRF
        {
            get { return _outputRF; }
            set
            {
                _outputRF = value;
                Messenger.Default.Send(new NotificationMessage<Physics>(this, "OutputRF"));
            }
        }

        private bool _altTerm;
        /// <summary>
        /// UpdateNegativeSourceValues must run before Recalculate, because it folds Vthevenin into,
        /// or out of, _negativeVSDC, and the recalculation reads that value.
        /// </summary>
        public bool AltTerm
        {
            get { return _altTerm; }
            set
            {
                _altTerm = value;
                UpdateNegativeSourceValues();
                Recalculate("AltTerm");
            }
        }

        double _outputVCC = 0;
        public double OutputVCC
        {
            get { return _outputVCC; }
            set
            {
                if (_outputVCC != value)
                {
                    _outputVCC = value;
                    Recalculate("OutputVCC");
                }
            }
        }

        double _outputVEE = 0;
        public double OutputVEE
        {
            get { return _outputVEE; }
            set
            {
                if (_outputVEE != value)
                {
                    _outputVEE = value;
                    Recalculate("OutputVEE");
                }
            }
        }

        double _outputVOCM = 0;
        /// <summary>
        /// vRef follows even when the value is unchanged. ComputePower, however, reassigns vRef
        /// from the output load type every time it runs.
        /// </summary>
        public double OutputVOCM
        {
            get { return _outputVOCM; }
            set
            {
                vRef = value;
                if (_outputVOCM != value)
                {
                    _outputVOCM = value;
                    Recalculate("OutputVOCM");
                }
            }
        }

        double _actualGain = 0;
        public double ActualGain
        {
            get { return _actualGain; }
            set { _actualGain = value; }
        }

        double _targetGain = 0;
        /// <summary>
        /// Any new value is stored, but only a positive gain triggers Recalculate. Zero or negative
        /// targets wait until a valid gain arrives.
        /// </summary>
        public double TargetGain
        {
            get { return _targetGain; }
            set
            {
                if (_targetGain != value)
                {
                    _targetGain = value;
                    if (_targetGain > 0)
                    {
                        Recalculate("TargetGain");
                    }
                }
            }
        }

        private string[] _internalGains;
        /// <summary>
        /// Filled from the "Gains" entry of dictInternalGains, split on commas with duplicates
        /// removed. For example, "2.0,4.0,4.0" becomes two entries.
        /// </summary>
        public string[] InternalGains
        {
            get { return _internalGains; }
            set { _internalGains = value; }
        }

        private double _positiveWireSourceVPP;
        /// <summary>
        /// The Wire properties are readouts for the source, middle and output nodes.
        /// ComputePointVoltages rounds them to three decimals: VPP is the swing between the two
        /// crest samples, and VDC is the value at sample 0, where the sine term is zero.
        /// </summary>
        public double PositiveWireSourceVPP
        {
            get { return _positiveWireSourceVPP; }
            set { _positiveWireSourceVPP = value; }
        }
        private double _positiveWireSourceVDC;
        public double PositiveWireSourceVDC
        {
            get { return _positiveWireSourceVDC; }
            set { _positiveWireSourceVDC = value; }
        }

        private double _negativeWireSourceVPP;
        public double NegativeWireSourceVPP
        {
            get { return _negativeWireSourceVPP; }
            set { _negativeWireSourceVPP = value; }
        }
        private double _negativeWireSourceVDC;
        public double NegativeWireSourceVDC
        {
            get { return _negativeWireSourceVDC; }
            set { _negativeWireSourceVDC = value; }
        }

        private double _positiveWireMidVPP;
        public double PositiveWireMidVPP
        {
            get { return _positiveWireMidVPP; }
            set { _positiveWireMidVPP = value; }
        }
        private double _positiveWireMidVDC;
        public double PositiveWireMidVDC
        {
            get { return _positiveWireMidVDC; }
            set { _positiveWireMidVDC = value; }
        }

        private double _negativeWireMidVPP;
        public double NegativeWireMidVPP
        {
            get { return _negativeWireMidVPP; }
            set { _negativeWireMidVPP = value; }
        }
        private double _negativeWireMidVDC;
        public double NegativeWireMidVDC
        {
            get { return _negativeWireMidVDC; }
            set { _negativeWireMidVDC = value; }
        }

        private double _positiveWireOutputVPP;
        public double PositiveWireOutputVPP
        {
            get { return _positiveWireOutputVPP; }
            set { _positiveWireOutputVPP = value; }
        }
        private double _positiveWireOutputVDC;
        public double PositiveWireOutputVDC
        {
            get { return _positiveWireOutputVDC; }
            set { _positiveWireOutputVDC = value; }
        }

        private double _negativeWireOutputVPP;
        public double NegativeWireOutputVPP
        {
            get { return _negativeWireOutputVPP; }
            set { _negativeWireOutputVPP = value; }
        }
        private double _negativeWireOutputVDC;
        public double NegativeWireOutputVDC
        {
            get { return _negativeWireOutputVDC; }
            set { _negativeWireOutputVDC = value; }
        }

        public SignalPropertySet SourceSignalProperties { get; private set; }
        public SignalPropertySet InputSignalProperties { get; private set; }
        public SignalPropertySet OutputSignalProperties { get; private set; }

        /// <summary>
        /// Prepares source-side state before the resistor and waveform work. For terminated
        /// topologies it lowers PositiveSourceRes until RinCheck is no longer negative. It then
        /// chooses which source channels show AC and DC, and hands the detailed work to
        /// UpdateSourceValues.
        /// </summary>
        private void ComputeSourceSettings(string TriggerElement)
        {
            // beta is reset so a value left over from the previous pass cannot reach
            // UpdateSourceValues; the branches that use it assign it afresh.
            beta = 0.0;

            if (SelectedPart != null)
            {
                // Input Range (Vp and Vn with respect to Vee)
                double vdiff = SelectedPart.InputRangeVpVnVee;
                // Input Range (Vp and Vn with respect to Vcc)
                double vdiff2 = SelectedPart.InputRangeVpVnVcc;
                double vmid = (OutputVCC + OutputVEE + vdiff - vdiff2) / 2.0;
            }

            SourceSignalProperties.PlusChannel.ShowVAC = true;
            SourceSignalProperties.PlusChannel.ShowVDC = true;

            double rinCheck = 0;
            if (Topology != null)
            {
                // The loop below drops the source resistance by 1 Ω per step while the check stays
                // negative and the resistance is at least 2. For example, 50 goes to 49, 48 and so
                // on, stopping at the first value that passes, or at 1.
                if (Topology.Terminated)
                {
                    try
                    {
                        rinCheck = RinCheck(MidRG, PositiveSourceRes, TargetGain);
                        if (rinCheck < 0)
                        {
                            // Lowers the source resistance while the check is negative and the
                            // resistance is at least 2. The field is lowered, so each step does
                            // not start a nested recalculation; this one carries the result.
                            // Exceptions from RinCheck are ignored.
                            for (; rinCheck < 0 && PositiveSourceRes >= 2; rinCheck = RinCheck(MidRG, PositiveSourceRes, TargetGain))
                            {
                                _positiveSourceRes = _positiveSourceRes - 1;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // Terminated topologies report the possibly lowered source resistance as the
                    // input resistance. UpdateSourceValues later overwrites InputRes with its own
                    // parallel value.
                    InputRes = PositiveSourceRes;
                }

                // A single-ended source has no negative AC signal to show.
                SourceSignalProperties.MinusChannel.ShowVAC = Topology.Topology == TopologyType.SingleEnded ? false : true;
                // Direct coupling always shows the minus DC value. Both AC couplings show it only
                // for a differential source.
                switch (Topology.Coupling)
                {
                    case CouplingType.Direct:
                        SourceSignalProperties.MinusChannel.ShowVDC = true;
                        break;
                    case CouplingType.AC:
                        SourceSignalProperties.MinusChannel.ShowVDC = Topology.Topology == TopologyType.Differential ? true : false;
                        break;
                    case CouplingType.ACPreTermination:
                        SourceSignalProperties.MinusChannel.ShowVDC = Topology.Topology == TopologyType.Differential ? true : false;
                        break;
                    default:
                        break;
                }
                // The trigger name is passed on because UpdateSourceValues solves for Rg or for
                // gain depending on which setting changed.
                UpdateSourceValues(TriggerElement);
            }
        }

        /// <summary>
        /// Solves the source termination for the current part and topology, writing SourceRTP,
        /// Rthevenin, Vthevenin, OutputRF and the offsets. It requires a selected part and a filled
        /// dictInternalGains. The single-ended paths iterate six times: each pass recomputes the
        /// amplifier input resistance Rs from the current Rthevenin, then the terminator that
        /// brings Rs down to PositiveSourceRes, then the divider and the RF for the target gain.
        /// </summary>
        private void UpdateResistanceAndVoltageValues()
        {
            double Rs = 0;
            double temp1 = 0;
            double temp2 = 0;
            double Rsmax = 100000000000;	// Rs value used if source is high impedance
            double vmid = 0;
            double RgT = 0;

            if (Topology != null)
            {
                // Input Range (Vp and Vn with respect to Vee)
                double vdiff = SelectedPart.InputRangeVpVnVee;
                // Input Range (Vp and Vn with respect to Vcc)
                double vdiff2 = SelectedPart.InputRangeVpVnVcc;
                // The midpoint of the input common-mode range. For example, VCC 5, VEE -5, a 1 V
                // margin at VEE and a 1.5 V margin at VCC give (0 + 1 - 1.5) / 2 = -0.25.
                vmid = (OutputVCC + OutputVEE + vdiff - vdiff2) / 2.0;
                double OutMaxSwing = 0.1;
                double OutMax;
                // A "Gain3" of 0 marks a single-value part type, which only gets the general
                // ceiling of 100. Gain-option parts are capped at Gain3, or at half of it when
                // terminated.
                if (double.Parse(dictInternalGains["Gain3"]) == 0)
                {
                    OutMax = 100;
                }
                else
                {
                    if (Topology.Terminated)
                    {
                        OutMax = double.Parse(dictInternalGains["Gain3"]) / 2;
                    }
                    else
                    {
                        OutMax = double.Parse(dictInternalGains["Gain3"]);
                    }
                }
                // Clamps the target gain into [0.1, OutMax]. For example, 0.05 becomes 0.1, and 8
                // becomes 5 when a terminated part has Gain3 10.
                ActualGain = (TargetGain < OutMaxSwing ? OutMaxSwing : TargetGain > OutMax ? OutMax : TargetGain);

                // For type "2" the load-derived RgT is computed here as in UpdateSourceValues,
                // where it feeds the gain formulas. Without a load, the default is 1E+11.
                if (SelectedPart.PartType == "2")   // The V2 device gain is entirely set by the two termination resistors
                {
                    switch (OutputLoad)
                    {
                        case OutputLoadType.Differential:
                            RgT = OutputRDiff;
                            break;
                        case OutputLoadType.GndReferred:
                            RgT = 2.0 * OutputGroundRLP;
                            break;
                        case OutputLoadType.VReferred:
                            RgT = 2.0 * OutputVRefRLP;
                            break;
                        default:
                            RgT = 1E+11;
                            break;
                    }
                }

                // The initial RF assumes no source divider. Gain-option parts take their fixed RF
                // from the dictionary instead.
                OutputRF = TargetGain * MidRG;
                if (SelectedPart.PartType.Length > 1) OutputRF = double.Parse(dictInternalGains["OutputRF"]);

                if (Topology.Topology == TopologyType.SingleEnded && Topology.Terminated == false)
                {
                    if (SelectedPart.PartType == "1")
                    {
                        // Six passes of fixed-point refinement. Rthevenin starts from the field's
                        // previous value, so repeated recalculations begin near the last solution.
                        for (int loopi = 0; loopi < 6; loopi++)
                        {
                            temp2 = (MidRG) / (MidRG + OutputRF);
                            temp1 = (MidRG + Rthevenin) / (MidRG + Rthevenin + OutputRF);
                            // This is the single-ended input resistance. For example, Rg = Rf =
                            // 1000 with Rthevenin 0 gives temp2 = temp1 = 0.5, so Rs = 1000 * 1 /
                            // 0.5 / 1.5 = 1333.3.
                            Rs = MidRG * (temp2 + temp1) / temp2 / (temp1 + 1);
                            if (Rs > PositiveSourceRes)
                            {
                                // Picks the terminator that, in parallel with Rs, equals the
                                // source resistance. For example, a 50 Ω source with Rs 1333.3
                                // gives 1 / (0.02 - 0.00075) = 51.9. When Rs is not above the
                                // source resistance no such resistor exists, so Rsmax is used.
                                SourceRTP = Math.Round(1.0 / (1.0 / PositiveSourceRes - 1.0 / (Rs + 0.0000000001)), 1);
                            }
                            else
                            {
                                SourceRTP = Rsmax;
                            }
                            // The source as seen by the amplifier after termination. For example,
                            // 51.9 in parallel with 50 gives 25.5 Ω, and the divider factor is
                            // 51.9 / 101.9 = 0.509.
                            Rthevenin = 1.0 / (1.0 / SourceRTP + 1.0 / PositiveSourceRes);
                            Vthevenin = (SourceRTP) / (SourceRTP + PositiveSourceRes);
                            if (SelectedPart.PartType == "1")
                            {
                                // RF is raised to make up for the added resistance and the divider
                                // loss. For example, gain 1 with Rg 1000 gives round(1025.5 /
                                // 0.509) = 2014.
                                OutputRF = Math.Round(TargetGain * (MidRG + Rthevenin) / Vthevenin, 0);
                            }
                        }
                        // With alternate termination, the negative source resistance is set to the
                        // Thevenin resistance, rounded to 0.1 Ω.
                        _negativeSourceRes = (AltTerm == true) ? Math.Round(Rthevenin, 1) : _positiveSourceRes;
                        // The source DC offset that puts the amplifier inputs at vmid, referred
                        // back through Vthevenin.
                        vpBest = ((vmid * (MidRG + Rthevenin + OutputRF) / OutputRF) - ((OutputVOCM) * (MidRG + Rthevenin) / OutputRF)) / Vthevenin;

                        if (AutoOffset == true)
                        {
                            // AutoOffset applies the centring offset to both inputs. The second
                            // assignment to vin is the value that is kept.
                            beta = (MidRG + Rthevenin) / (MidRG + Rthevenin + OutputRF);
                            vin = (vmid / (1.0 - beta) - beta / (1.0 - beta) * OutputVOCM) / Vthevenin;
                            // Apply the correct equation that uses Rth in the voltage equation
                            vin = ((vmid * (MidRG + Rthevenin + OutputRF) / OutputRF) - ((OutputVOCM) * (MidRG + Rthevenin) / OutputRF)) / Vthevenin;

                            // With AltTerm, the negative offset is stored with the Vthevenin
                            // factor included, matching how ComputeVoltageWaveforms reads it.
                            _negativeVSDC = (AltTerm == true) ? (vin * Vthevenin) : (vin);
                            _positiveVSDC = vin;
                        }
                        // This unterminated branch copies the positive offset to the negative one
                        // when AutoOffset is on and tracking is off. The terminated branch below
                        // copies it when tracking is on and AutoOffset is off.
                        if (AutoOffset == true && InputTracking == false)
                        {
                            _negativeVSDC = (AltTerm == true) ? (_positiveVSDC * Vthevenin) : (_positiveVSDC);
                        }
                    }
                }
                if (Topology.Topology == TopologyType.SingleEnded && Topology.Terminated == true)
                {
                    if (SelectedPart.PartType == "2")
                    {
                        #region V2Mode
                        Rs = 5.0 * 1000;
                        // Type "2" uses the fixed 5000 Ω input resistance in place of the iterated
                        // Rs. For example, a 50 Ω source gives SourceRTP = 1 / (0.02 - 0.0002) =
                        // 50.5.
                        SourceRTP = Math.Round(1.0 / (1.0 / PositiveSourceRes - 1.0 / Rs), 1);
                        Rthevenin = 1.0 / (1.0 / SourceRTP + 1.0 / PositiveSourceRes);
                        double RsParallel = 1.0 / (1.0 / Rs + 1.0 / SourceRTP);
                        // RsParallel is 5000 in parallel with 50.5, which is 50.0. The divider is
                        // therefore 50.0 / (50 + 50.0) = 0.5, and Rthevenin is 50.5 in parallel
                        // with 50, which is 25.1.
                        Vthevenin = RsParallel / (PositiveSourceRes + RsParallel);
                        #endregion
                    }
                    else if (SelectedPart.PartType == "1")
                    {
                        #region R1PMode
                        for (int loopi = 0; loopi < 6; loopi++)
                        {
                            temp2 = (MidRG) / (MidRG + OutputRF);
                            temp1 = (MidRG + Rthevenin) / (MidRG + Rthevenin + OutputRF);
                            Rs = MidRG * (temp2 + temp1) / temp2 / (temp1 + 1);
                            if (Rs > PositiveSourceRes)
                            {
                                SourceRTP = Math.Round(1.0 / (1.0 / PositiveSourceRes - 1.0 / (Rs + 0.0000000001)), 1);
                            }
                            else
                            {
                                SourceRTP = Rsmax;
                            }
                            Rthevenin = 1.0 / (1.0 / SourceRTP + 1.0 / PositiveSourceRes);
                            Vthevenin = (SourceRTP) / (SourceRTP + PositiveSourceRes);
                            if (SelectedPart.PartType == "1")
                            {
                                OutputRF = Math.Round(TargetGain * (MidRG + Rthevenin) / Vthevenin, 0);
                            }
                        }
                        _negativeSourceRes = (AltTerm == true) ? Math.Round(Rthevenin, 1) : _positiveSourceRes;
                        vpBest = ((vmid * (MidRG + Rthevenin + OutputRF) / OutputRF) - ((OutputVOCM) * (MidRG + Rthevenin) / OutputRF)) / Vthevenin;

                        if (AutoOffset == true)
                        {
                            beta = (MidRG + Rthevenin) / (MidRG + Rthevenin + OutputRF);
                            vin = (vmid / (1.0 - beta) - beta / (1.0 - beta) * OutputVOCM) / Vthevenin;
                            vin = ((vmid * (MidRG + Rthevenin + OutputRF) / OutputRF) - ((OutputVOCM) * (MidRG + Rthevenin) / OutputRF)) / Vthevenin;

                            _positiveVSDC = vin;
                            _negativeVSDC = (AltTerm == true) ? (vin * Vthevenin) : (vin);
                        }
                        if (InputTracking == true && AutoOffset == false)
                        {
                            _negativeVSDC = (AltTerm == true) ? (_positiveVSDC * Vthevenin) : (_positiveVSDC);
                        }
                        #endregion
                    }
                }
                // Differential sources start from no divider, and only the terminated case below
                // replaces these values.
                if (Topology.Topology == TopologyType.Differential && Topology.Terminated == false)
                {
                    Rthevenin = 0;
                    Vthevenin = 1.0;
                }
                if (Topology.Topology == TopologyType.Differential && Topology.Terminated == true)
                {
                    Rthevenin = 0;
                    Vthevenin = 1.0;
                    if (SelectedPart.PartType == "2")
                    {
                        #region V2Mode
                        Rs = 5.0 * 1000;
                        SourceRTP = Math.Round(1.0 / (1.0 / PositiveSourceRes - 1.0 / Rs), 1);
                        // In this differential type "2" form, Rthevenin combines SourceRTP with
                        // the 5000 Ω input, not with the source. For example, a 50 Ω source gives
                        // about 50.0 Ω and Vthevenin = 50 / 100.5 = 0.4975.
                        Rthevenin = 1.0 / (1.0 / SourceRTP + 1.0 / Rs);
                        Vthevenin = Rthevenin / (SourceRTP + Rthevenin);
                        #endregion
                    }
                    else if (SelectedPart.PartType == "1")
                    {
                        #region R1PMode
                        // The differential R1P case uses MidRG as the input resistance and solves
                        // the terminator in a single pass, without iterating.
                        Rs = MidRG;
                        temp2 = (MidRG + Rthevenin) / (MidRG + Rthevenin + OutputRF);
                        temp1 = temp2;
                        if (Rs > PositiveSourceRes)
                        {
                            SourceRTP = Math.Round(1.0 / (1.0 / PositiveSourceRes - 1.0 / Rs), 1);
                        }
                        else
                        {
                            SourceRTP = Rsmax;
                        }
                        Rthevenin = 1.0 / (1.0 / SourceRTP + 1.0 / PositiveSourceRes);
                        Vthevenin = (SourceRTP) / (SourceRTP + PositiveSourceRes);
                        if (SelectedPart.PartType == "1")
                        {
                            OutputRF = Math.Round(TargetGain * (MidRG + Rthevenin) / Vthevenin, 0);
                        }
                        #endregion
                    }
                }
            }

            // SourceRTP values at or below zero are mapped to Rsmax, the no-termination value, and
            // SourceRTN always mirrors SourceRTP.
            Rs = 1.0 / (1.0 / Rs + 1.0 / SourceRTP);
            if (SourceRTP == Rsmax || SourceRTP <= 0)
            {
                SourceRTP = Rsmax;
            }
            SourceRTN = SourceRTP;
        }

        /// <summary>
        /// Returns the amplifier input resistance minus the source resistance for a given Rg and
        /// gain. A negative result means no positive terminator can bring the input down to the
        /// source value. Zero arguments fall back to MidRG, PositiveSourceRes and TargetGain.
        /// Calling it rewrites the shared fields Rf, Rthevenin and Vthevenin, and an exact zero
        /// adds an R1 warning.
        /// </summary>
        private double RinCheck(double Rg, double RsP, double Gain)
        {
            double rinChk = 0;
            Rf = 0;
            double Rs = 0;
            double Rsmax = 100000000000;    // Rs value used if source is high impedance

            if (RsP == 0)
            {
                RsP = PositiveSourceRes;
            }

            if (Gain == 0)
            {
                Gain = TargetGain;
            }

            if (Rg == 0)
            {
                Rg = MidRG;
            }

            // The search starts with no divider: RF is gain times Rg, and Rthevenin is the raw
            // source resistance.
            Rf = Gain * Rg;
            Rthevenin = RsP;

            // Type "2" has the fixed 5000 Ω input, so for it the check is simply 5000 - RsP.
            if (SelectedPart.PartType == "2")
            {
                Rs = 5.0 * 1000;
            }
            else
            {
                double temp1 = Rg / (Rg + Rf);
                double temp3 = (Rg + Rthevenin) / (Rg + Rthevenin + Rf);
                if (Topology.Topology == TopologyType.SingleEnded && Topology.Terminated)
                {
                    // The first estimate, for example with Rg 1000, RsP 50 and gain 1: temp1 = 0.5
                    // and temp3 = 1050 / 2050 = 0.512. That gives Rs = 1000 * 1.012 / 0.5 / 1.512
                    // = 1338.7.
                    Rs = Rg * (temp1 + temp3) / temp1 / (temp3 + 1);
                }
                else
                {
                    // For topologies other than terminated single-ended, the input resistance is
                    // taken as Rg itself.
                    Rs = Rg;
                }
                // Refinement is skipped when the first estimate already equals the source
                // resistance.
                if (Rs != RsP)
                {
                    for (int loopi = 0; loopi < 6; loopi++)
                    {
                        temp1 = Rg / (Rg + Rf);
                        temp3 = (Rg + Rthevenin) / (Rg + Rthevenin + Rf);
                        if (Topology.Topology == TopologyType.SingleEnded && Topology.Terminated)
                        {
                            Rs = Rg * (temp1 + temp3) / temp1 / (temp3 + 1);
                        }
                        else
                        {
                            Rs = Rg;
                        }
                        if (Rs > RsP)
                        {
                                // Same terminator formula as elsewhere: the resistor whose
                                // parallel combination with Rs equals RsP. When Rs does not exceed
                                // RsP, the no-termination value is used.
                                temp1 = 1.0 / (1.0 / RsP - 1.0 / Rs + 0.0000000001);
                        }
                        else
                        {
                                temp1 = Rsmax;
                        }
                        Rthevenin = 1.0 / (1.0 / temp1 + 1.0 / RsP);
                        Vthevenin = (temp1) / (temp1 + RsP);

                        // RF is re-solved so the divided source still reaches the requested gain,
                        // and the next pass recomputes Rs with it.
                        Rf = Gain * (Rg + Rthevenin) / Vthevenin;
                    }
                }
            }
            // The difference is taken after the last pass. A negative value tells callers the Rg
            // or gain is too small for this source.
            rinChk = Rs - RsP;
            // An exact match adds one R1 entry, and the scan stops a second RsP warning from being
            // appended.
            if (rinChk == 0)
            {
                var alreadyListed = false;
                for (int x = 0; x < WarningArray.Length; x++)
                {
                    if (WarningArray[x] == WarningType.RsP)
                    {
                        alreadyListed = true;
                    }
                }
                if (alreadyListed == false)
                {
                    Array.Resize(ref WarningCodeArray, WarningCodeArray.Length + 1);
                    WarningCodeArray[WarningCodeArray.Length - 1] = "R1";
                    Array.Resize(ref WarningArray, WarningArray.Length + 1);
                    WarningArray[WarningArray.Length - 1] = WarningType.RsP;
                }
            }
            return rinChk;
        }

        /// <summary>
        /// Samples one sine cycle for both source wires, applies input clipping, and computes the
        /// amplifier outputs and output clipping. It then back-computes the input pin voltages from
        /// the clamped outputs through the feedback divider. It reads OutputRF, MidRG, Rthevenin
        /// and Vthevenin as left by the source steps, and sets IsInputClipped, IsOutputClipped and
        /// ClippingCode.
        /// </summary>
        private void ComputeVoltageWaveforms()
        {
            if (SelectedPart != null)
            {
                IsInputClipped = false;
                IsOutputClipped = false;
                // Without termination the divider and Thevenin resistance are forced to neutral
                // values, and these stay in the fields for the later steps.
                Vthevenin = (Topology.Terminated) ? Vthevenin : 1;
                Rthevenin = (Topology.Terminated) ? Rthevenin : 0;

                // AmpP and AmpN are peak amplitudes after the divider, half of the peak-to-peak
                // value. The negative wire carries no AC in single-ended mode.
                double AmpP = (Vthevenin) * PositiveVSPP / 2.0;
                double AmpN = (Topology.Topology == TopologyType.Differential) ? (Vthevenin) * NegativeVSPP / 2.0 : 0.0;
                // Both AC couplings block the source DC, so every offset term is zero for them.
                double OffsetP = (Topology.Coupling == CouplingType.AC || Topology.Coupling == CouplingType.ACPreTermination) ? 0.0 : PositiveVSDC;
                double OffsetPTL = (Topology.Coupling == CouplingType.AC || Topology.Coupling == CouplingType.ACPreTermination) ? 0.0 : OffsetP * Vthevenin;
                double OffsetN = (Topology.Coupling == CouplingType.AC || Topology.Coupling == CouplingType.ACPreTermination) ? 0.0 : NegativeVSDC;
                // With AltTerm, NegativeVSDC already includes Vthevenin, so it is not scaled
                // again.
                double OffsetNTL = (Topology.Coupling == CouplingType.AC || Topology.Coupling == CouplingType.ACPreTermination) ? 0.0 : OffsetN * ((AltTerm == true) ? 1 : (Vthevenin));

                // Output Range (VoutP and VoutN with respect to Vcc)
                double hVoltage = OutputVCC - (SelectedPart != null ? (SelectedPart.OutputRangeVoutPVoutNVcc) : 0);
                // Output Range (VoutP and VoutN with respect to Vee)
                double lVoltage = OutputVEE + (SelectedPart != null ? (SelectedPart.OutputRangeVoutPVoutNVee) : 0);
                // Input Range (Vp and Vn with respect to Vcc and Vee)
                double hVPinLimit = OutputVCC - (SelectedPart != null ? (SelectedPart.InputRangeVpVnVcc) : 0);
                double lVPinLimit = OutputVEE + (SelectedPart != null ? (SelectedPart.InputRangeVpVnVee) : 0);

                // Input Reference Range varies Choice based on Selected Option
                double dInputVocmVcc = (SelectedPart != null) ? SelectedPart.InputRangeVocmVcc : 0;
                double dInputVocmVee = (SelectedPart != null) ? SelectedPart.InputRangeVocmVee : 0;

                // UseRgx is false unless set elsewhere, and in that case the external gain
                // resistor is taken as zero here.
                if (UseRgx == false) { Rgx = 0; }

                // Type "1" uses the continuous RF and MidRG values. Other types use the RF and
                // internal plus external Rg from ComputeInternalGainValues.
                if (SelectedPart.PartType == "1")
                {
                    Rf = OutputRF;
                    Rfx = OutputRF;
                    Rg = MidRG;
                    RgInt = MidRG;
                    Rgx = 0;
                }
                else
                {
                    Rf = Rfx;
                    Rg = RgInt + Rgx;
                }

                // Passing the fields as out arguments writes the class-level beta and betaDC,
                // which later steps and SetNoiseData also read.
                ComputeBetaValues(out beta, out betaDC, Rgx, RgInt, Rfx);

                double VclipPosH = 0;
                double VclipNegH = 0;
                double VclipPosL = 0;
                double VclipNegL = 0;

                // Computes the source values at which the input common mode reaches its limits.
                // The per-sample clamps below cap samples at these values.
                ComputeVoltageLimits(out VclipPosH, out VclipNegH, out VclipPosL, out VclipNegL, OffsetPTL, OffsetNTL, beta, betaDC);

                for (int i = 0; i <= WAVEPOINTS - 1; i++)
                {
                    // The divisor is 103, so sample 0 and sample 103 both have a sine term of
                    // zero. The array spans exactly one cycle, with the ends repeating. VinN is
                    // shifted by pi, which inverts it.
                    VinP[i] = (AmpP) * Math.Sin(2.0 * Math.PI * i / (WAVEPOINTS - 1)) + OffsetPTL;
                    VinN[i] = (AmpN) * Math.Sin(2.0 * Math.PI * i / (WAVEPOINTS - 1) - Math.PI) + OffsetNTL;

                    // Type "2" clips each pin directly against the input range. Under AC coupling,
                    // VOCM is added for the comparison and removed afterwards, so only the
                    // excursion is stored.
                    if (SelectedPart.PartType == "2")
                    {

                        double addVocm = VinP[i];
                        double addVocmN = VinN[i];

                        if (Topology.Coupling == CouplingType.AC || Topology.Coupling == CouplingType.ACPreTermination)
                        {
                            addVocm += OutputVOCM;
                            addVocmN += OutputVOCM;
                        }
                        IsInputClipped = IsInputClipped || (addVocm > hVPinLimit || addVocmN > hVPinLimit || addVocm < lVPinLimit || addVocmN < lVPinLimit);
                        addVocm = (addVocm > hVPinLimit) ? hVPinLimit : (addVocm < lVPinLimit) ? lVPinLimit : addVocm;
                        addVocmN = (addVocmN > hVPinLimit) ? hVPinLimit : (addVocmN < lVPinLimit) ? lVPinLimit : addVocmN;

                        VinP[i] = addVocm;
                        VinN[i] = addVocmN;

                        if (Topology.Coupling == CouplingType.AC || Topology.Coupling == CouplingType.ACPreTermination)
                        {
                            VinP[i] -= OutputVOCM;
                            VinN[i] -= OutputVOCM;
                        }
                    }
                    else
                    {

                        // The right side is the offset sum at which the DC common mode reaches the
                        // upper input limit. For example, beta 0.5, an upper limit of 4 V and
                        // betaDC * VOCM = 1.25 give 11 V. Above that, the whole cycle is capped at
                        // the high clip values.
                        if ((OffsetPTL + OffsetNTL) > (2.0 / (1.0 - beta)) * (hVPinLimit - betaDC * OutputVOCM))
                        {
                            if (VinP[i] > VclipPosH) { VinP[i] = VclipPosH; }
                            if (VinN[i] > VclipNegH) { VinN[i] = VclipNegH; }
                            IsInputClipped = true;
                        }
                        if ((OffsetPTL + OffsetNTL) < (2.0 / (1.0 - beta)) * (lVPinLimit - betaDC * OutputVOCM))
                        {
                            if (VinP[i] < VclipPosL) { VinP[i] = VclipPosL; }
                            if (VinN[i] < VclipNegL) { VinN[i] = VclipNegL; }
                            IsInputClipped = true;
                        }

                        // Clamps a single sample whose common mode, ((1 - beta) / 2) * (VinP +
                        // VinN) + betaDC * VOCM, crosses the limit. When the part's input range
                        // margin is zero, the limit equals the supply rail and this check is
                        // skipped.
                        if (((1.0 - beta) / 2.0) * (VinP[i] + VinN[i]) + betaDC * OutputVOCM > hVPinLimit && hVPinLimit != OutputVCC)
                        {
                            VinP[i] = VclipPosH;
                            VinN[i] = VclipNegH;
                            IsInputClipped = true;
                        }

                        if (((1.0 - beta) / 2.0) * (VinP[i] + VinN[i]) + betaDC * OutputVOCM < lVPinLimit && lVPinLimit != OutputVEE)
                        {
                            VinP[i] = VclipPosL;
                            VinN[i] = VclipNegL;
                            IsInputClipped = true;
                        }
                    }

                    // VinPReal and VinNReal undo the divider on the amplitude, giving VSPP/2, and
                    // carry the raw offset. The switch below and ComputePointVoltages rely on
                    // this.
                    VinPReal[i] = (AmpP) / Vthevenin * Math.Sin(2.0 * Math.PI * i / (WAVEPOINTS - 1)) + OffsetP;
                    VinNReal[i] = (AmpN) / Vthevenin * Math.Sin(2.0 * Math.PI * i / (WAVEPOINTS - 1) - Math.PI) + OffsetN;


                    if (SelectedPart.PartType == "2")
                    {
                        Vp[i] = VinP[i];
                        Vn[i] = VinN[i];
                    }
                    else
                    {
                        // Both pins sit at the common-mode value, because the amplifier drives its
                        // two inputs to the same voltage.
                        Vp[i] = ((1.0 - beta) / 2.0) * (VinP[i] + VinN[i]) + betaDC * OutputVOCM;
                        Vn[i] = ((1.0 - beta) / 2.0) * (VinP[i] + VinN[i]) + betaDC * OutputVOCM;
                    }

                    if (SelectedPart.PartType == "2")
                    {
                        VoutP[i] = (Vp[i] - Vn[i]) / 2 * TargetGain + OutputVOCM;
                        VoutN[i] = -(Vp[i] - Vn[i]) / 2 * TargetGain + OutputVOCM;

                    }
                    else
                    {
                        // Differential gain (1 - beta) / beta, split evenly around VOCM. For
                        // example, beta 0.5 with VinP 1 and VinN -1 gives VoutP = VOCM + 1 and
                        // VoutN = VOCM - 1.
                        VoutP[i] = ((1.0 - beta) / 2.0 / beta * (VinP[i] - VinN[i])) + (OutputVOCM);
                        VoutN[i] = ((VinN[i] * (1.0 - beta) - VinP[i] * (1.0 - beta)) / (beta + beta)) + (OutputVOCM);
                    }

                    // Output clipping is checked against the rails minus the part's output
                    // margins. The flag accumulates over the cycle, and the samples are clamped in
                    // place.
                    IsOutputClipped = IsOutputClipped || (VoutP[i] > hVoltage || VoutN[i] > hVoltage || VoutP[i] < lVoltage || VoutN[i] < lVoltage);
                    VoutP[i] = (VoutP[i] > hVoltage) ? hVoltage : (VoutP[i] < lVoltage) ? lVoltage : VoutP[i];
                    VoutN[i] = (VoutN[i] > hVoltage) ? hVoltage : (VoutN[i] < lVoltage) ? lVoltage : VoutN[i];

                    // Recomputes each pin from the clamped opposite output and the source through
                    // the Rf : (Rg + Rthevenin) divider. This overwrites the common-mode values
                    // set above, so output clipping shows up on the input pins too.
                    switch (SelectedPart.PartType)
                    {
                        case "1":
                            // The pin voltage is the opposite output plus the Rf share of the
                            // difference between the divided source and that output.
                            Vp[i] = VoutN[i] + OutputRF * (VinPReal[i] * Vthevenin - VoutN[i]) / (OutputRF + MidRG + Rthevenin);
                            Vn[i] = VoutP[i] + OutputRF * (VinNReal[i] * Vthevenin - VoutP[i]) / (OutputRF + MidRG + Rthevenin);

                            if (AltTerm == true)
                            {
                                Vn[i] = VoutP[i] + OutputRF * (VinNReal[i] - VoutP[i]) / (OutputRF + MidRG + Rthevenin);
                            }

                            // Under AC coupling only the excursions around VOCM pass the divider,
                            // and the DC part is VOCM times betaDC.
                            if (Topology.Coupling == CouplingType.ACPreTermination || Topology.Coupling == CouplingType.AC)
                            {
                                Vp[i] = VoutN[i] - OutputVOCM + OutputRF * (VinPReal[i] * Vthevenin - (VoutN[i] - OutputVOCM)) / (OutputRF + MidRG + Rthevenin) + OutputVOCM * betaDC;
                                Vn[i] = VoutP[i] - OutputVOCM + OutputRF * (VinNReal[i] * Vthevenin - (VoutP[i] - OutputVOCM)) / (OutputRF + MidRG + Rthevenin) + OutputVOCM * betaDC;

                                if (AltTerm == true)
                                {
                                    Vn[i] = VoutP[i] - OutputVOCM + OutputRF * (VinNReal[i] * Vthevenin - (VoutP[i] - OutputVOCM)) / (OutputRF + MidRG + Rthevenin) + (OutputVOCM) * (MidRG + Rthevenin) / (OutputRF + MidRG + Rthevenin);
                                }
                            }
                            break;
                        case "2":
                            // Type "2" pins follow the divided source directly. AC coupling adds
                            // VOCM to both pins, and the AltTerm line gives the same result as the
                            // line before it.
                            Vp[i] = (VinPReal[i]) * Vthevenin;
                            Vn[i] = (VinNReal[i]) * Vthevenin;

                            if (Topology.Coupling == CouplingType.AC)
                            {
                                Vp[i] = (VinPReal[i]) * Vthevenin + OutputVOCM;
                                Vn[i] = (VinNReal[i]) * Vthevenin + OutputVOCM;
                                if (AltTerm == true)
                                {
                                    Vn[i] = (VinNReal[i]) * Vthevenin + OutputVOCM;
                                }
                            }
                            break;
                        default:
                            // Covers gain-option part types. Under AltTerm, the negative wire is
                            // not scaled by Vthevenin here, because its offset already carries it.
                            Vp[i] = VinPReal[i] * Vthevenin;
                            Vn[i] = VinNReal[i] * ((AltTerm == true) ? 1.0 : Vthevenin);

                            if (Topology.Coupling == CouplingType.AC)
                            {
                                Vp[i] = (VoutN[i]
                                            + (OutputRF + MidRG)
                                            * (VinPReal[i] * Vthevenin - (VoutN[i] - OutputVOCM))
                                            / (OutputRF + MidRG + Rthevenin)
                                        );
                                Vn[i] = (VoutP[i]
                                            + (OutputRF + MidRG)
                                            * (VinNReal[i] * Vthevenin - (VoutP[i] - OutputVOCM))
                                            / (OutputRF + MidRG + Rthevenin)
                                        );

                                if (AltTerm == true)
                                {
                                    Vn[i] = (VoutP[i]
                                                + OutputRF
                                                * (VinNReal[i] - (VoutP[i] - OutputVOCM))
                                                / (OutputRF + MidRG + Rthevenin)
                                            );
                                }
                            }
                            else if (Topology.Coupling == CouplingType.ACPreTermination)
                            {
                                Vp[i] = (VoutN[i]
                                            + (OutputRF + MidRG)
                                            * (VinPReal[i] * Vthevenin - (VoutN[i] - OutputVOCM))
                                            / (OutputRF + MidRG + Rthevenin)
                                            - OutputVOCM + OutputVOCM * SourceRTP
                                        );
                                Vn[i] = (VoutP[i]
                                            + (OutputRF + MidRG)
                                            * (VinNReal[i] * Vthevenin - (VoutP[i] - OutputVOCM))
                                            / (OutputRF + MidRG + Rthevenin)
                                            - OutputVOCM + OutputVOCM * SourceRTP
                                        );

                                if (AltTerm == true)
                                {
                                    Vn[i] = (VoutP[i]
                                                + OutputRF
                                                * (VinNReal[i] * Vthevenin - NegativeVSDC - (VoutP[i] - OutputVOCM))
                                                / (OutputRF + MidRG + Rthevenin)
                                                - OutputVOCM + OutputVOCM * SourceRTP
                                            );
                                }
                            }

                            break;
                    }

                    // Evaluated for every sample. Within the loop both flags can only turn on, so
                    // the value left after the last sample reflects any clipping anywhere in the
                    // cycle.
                    if (IsInputClipped == false && IsOutputClipped == false) ClippingCode = 0;
                    if (IsInputClipped == true) ClippingCode = 1;
                    if (IsOutputClipped == true) ClippingCode = 2;
                    if (IsInputClipped == true && IsOutputClipped == true) ClippingCode = 3;
                }
            }
        }

        /// <summary>
        /// Computes the AC feedback fraction beta and the DC fraction betaDC. For pre-termination
        /// AC coupling, betaDC uses SourceRTP in place of Rthevenin; for AC coupling it is 1;
        /// otherwise it equals beta. The first formula reads the fields Rf and Rg, not the
        /// parameters.
        /// </summary>
        private void ComputeBetaValues(out double beta, out double betaDC, double Rgx, double RgInt, double Rfx)
        {
            // Example: Rg 1000, Rf 2000 and Rthevenin 0 give beta = 1000 / 3000 = 1/3.
            beta = (Rg + Rthevenin) / (Rf + Rg + Rthevenin);
            if (Topology.Coupling == CouplingType.ACPreTermination)
            {
                betaDC = (Rg + SourceRTP) / (Rf + Rg + SourceRTP);
            }
            else if (Topology.Coupling == CouplingType.AC)
            {
                betaDC = 1;
            }
            else
            {
                betaDC = beta;
            }

            // Multi-field gain-option types recompute both fractions from the RgInt, Rgx and Rfx
            // parameters, replacing the values above.
            if (SelectedPart.PartType.Length > 1)
            {
                beta = (Rthevenin + Rgx + RgInt) / (Rthevenin + Rgx + RgInt + Rfx);
                if (Topology.Coupling == CouplingType.ACPreTermination)
                {
                    betaDC = (SourceRTP + Rgx + RgInt) / (SourceRTP + Rgx + RgInt + Rfx);
                }
                else if (Topology.Coupling == CouplingType.AC)
                {
                    betaDC = 1;
                }
                else
                {
                    betaDC = beta;
                }
            }

        }

        /// <summary>
        /// Finds the source-wire values at which the input common mode first reaches the upper and
        /// lower input limits. ComputeVoltageWaveforms uses them as clamp values. When the offsets
        /// alone already exceed a limit, a closed form gives equal values for both wires; otherwise
        /// the sampled cycle is scanned.
        /// </summary>
        private void ComputeVoltageLimits(out double VinPosH, out double VinNegH, out double VinPosL, out double VinNegL, double OffsetP, double OffsetN, double beta, double betaDC)
        {
            // AmpP and AmpN are recomputed the same way as in ComputeVoltageWaveforms. OffsetP and
            // OffsetN arrive already scaled by the divider.
            double AmpP = (Vthevenin) * PositiveVSPP / 2.0;
            double AmpN = (Topology.Topology == TopologyType.Differential) ? (Vthevenin) * NegativeVSPP / 2.0 : 0.0;
            // Input Range (Vp and Vn with respect to Vcc)
            double hVoltage = OutputVCC - (SelectedPart != null ? (SelectedPart.InputRangeVpVnVcc) : 0);
            // Input Range (Vp and Vn with respect to Vee)
            double lVoltage = OutputVEE + (SelectedPart != null ? (SelectedPart.InputRangeVpVnVee) : 0);
            double resultV = OutputVEE;
            double resultV2 = OutputVCC;

            // Each wire takes half the limiting offset sum. For example, an upper limit of 4 V,
            // betaDC * VOCM of 1.25 and beta 0.5 give 2.75 / 0.5 = 5.5 V per wire.
            if (OffsetP + OffsetN >= 2.0 * (hVoltage - betaDC * OutputVOCM) / (1.0 - beta))
            {
                VinPosH = (hVoltage - betaDC * OutputVOCM) / (1.0 - beta);
                VinNegH = VinPosH;
            }
            else
            {
                // Scans forward from sample 0 and stops at the first sample whose common mode
                // reaches the limit. Type "2" uses the plain sum of the two wires.
                int i = 0;
                do
                {
                    VinPosH = (AmpP) * Math.Sin(2.0 * Math.PI * i / (WAVEPOINTS - 1)) + OffsetP;
                    VinNegH = (AmpN) * Math.Sin(2.0 * Math.PI * i / (WAVEPOINTS - 1) - Math.PI) + OffsetN;
                    if (SelectedPart.PartType == "2")
                    {
                        resultV = VinPosH + VinNegH;
                    }
                    else
                    {
                        resultV = ((1.0 - beta) / 2.0) * (VinPosH + VinNegH) + betaDC * OutputVOCM;
                    }
                    if (resultV >= hVoltage)
                    {
                        break;
                    }
                    i++;
                } while (i < WAVEPOINTS - 1);
                // If no sample of the first 103 reaches the limit, the clip values become the VCC
                // rail.
                if (i >= WAVEPOINTS - 1)
                {
                    VinPosH = OutputVCC;
                    VinNegH = OutputVCC;
                }
            }
            resultV2 = OutputVCC;

            // The low side mirrors the high side, using the lower input limit.
            if (OffsetP + OffsetN <= 2.0 * (lVoltage - betaDC * OutputVOCM) / (1.0 - beta))
            {
                VinPosL = (lVoltage - betaDC * OutputVOCM) / (1.0 - beta);
                VinNegL = VinPosL;
            }
            else
            {
                // The backward scan starts at index 104, which is one past the last sample. That
                // is fine because the values are computed from the sine, not read from an array.
                // It stops at the first sample at or below the lower limit; if it reaches index 0,
                // both values become the VEE rail.
                int i = WAVEPOINTS;
                do
                {
                    VinPosL = (AmpP) * Math.Sin(2.0 * Math.PI * i / (WAVEPOINTS - 1)) + OffsetP;
                    VinNegL = (AmpN) * Math.Sin(2.0 * Math.PI * i / (WAVEPOINTS - 1) - Math.PI) + OffsetN;

                    if (SelectedPart.PartType == "2")
                    {
                        resultV2 = VinPosL + VinNegL;
                    }
                    else
                    {
                        resultV2 = ((1.0 - beta) / 2.0) * (VinPosL + VinNegL) + betaDC * OutputVOCM;
                    }

                    if (resultV2 <= lVoltage)
                    {
                        break;
                    }
                    i--;
                } while (i > 0);
                if (i <= 0)
                {
                    VinPosL = OutputVEE;
                    VinNegL = OutputVEE;
                }
            }
        }

        /// <summary>
        /// Derives the readouts from the sampled cycle. VDC values come from sample 0, where the
        /// sine term is zero. VPP values come from the difference between the two crest samples. It
        /// must run after ComputeVoltageWaveforms and before SetPlotGraphData, which overwrites
        /// VinPReal and VinNReal.
        /// </summary>
        private void ComputePointVoltages(string TriggerElement)
        {
            // Generate the output value at the very start of the waveization
            if (SelectedPart != null)
            {
                // Re-applies the no-termination values so these readouts match the waveforms.
                Vthevenin = (Topology.Terminated) ? Vthevenin : 1;
                Rthevenin = (Topology.Terminated) ? Rthevenin : 0;

                // The voltage past the source resistance: the divided source minus the Rthevenin
                // share of the drop toward the opposite output.
                double VinPextremeWF = VinPReal[0] * Vthevenin - Rthevenin / (Rthevenin + Rg + Rf) * (VinPReal[0] * Vthevenin - VoutN[0]);
                if (Topology.Coupling == CouplingType.AC)
                {
                    VinPextremeWF = Vp[0];
                }
                else if (Topology.Coupling == CouplingType.ACPreTermination)
                {
                    // For pre-termination AC coupling, the pin value is scaled by SourceRTP /
                    // (SourceRTP + Rg).
                    VinPextremeWF = (Vp[0]) * (SourceRTP) / (SourceRTP + Rg);
                }

                double VinNextremeWF = VinNReal[0] * Vthevenin - Rthevenin / (Rthevenin + Rg + Rf) * (VinNReal[0] * Vthevenin - VoutP[0]);
                if (Topology.Coupling == CouplingType.AC)
                {
                    VinNextremeWF = Vn[0];
                }
                else if (Topology.Coupling == CouplingType.ACPreTermination)
                {
                    VinNextremeWF = (Vn[0]) * (SourceRTP) / (SourceRTP + Rg);
                }
                if (AltTerm == true)
                {
                    // With AltTerm, the negative source is used without the divider factor,
                    // consistent with how its offset is stored.
                    VinNextremeWF = VinNReal[0] - Rthevenin / (Rthevenin + Rg + Rf) * (VinNReal[0] - VoutP[0]);
                }

                // VinPReal has its positive crest at index 26 and its negative crest at index 77,
                // so this is the divided peak-to-peak value of the positive source.
                double ampInPPL = Vthevenin * (VinPReal[WAVEPEAK1] - VinPReal[WAVEPEAK2]);
                // VoutN has its negative crest at index 26, so VoutN[77] - VoutN[26] is its
                // positive swing.
                double ampOutPPL = VoutN[WAVEPEAK1] * -1.0 + VoutN[WAVEPEAK2];
                double PositiveWireOutputVPPVal = Math.Abs(-1.0 * ampOutPPL + (ampInPPL + ampOutPPL) * Rf / (Rf + Rg + Rthevenin));
                double PositiveWireMidVPPVal = Math.Abs(ampInPPL - (ampInPPL + ampOutPPL) * Rthevenin / (Rf + Rg + Rthevenin));
                double ampInPPN = Vthevenin * (-1.0) * ((VinNReal[WAVEPEAK1] - VinNReal[WAVEPEAK2]));
                double ampOutPPN = VoutP[WAVEPEAK1] - VoutP[WAVEPEAK2];
                double NegativeWireOutputVPPVal = Math.Abs(ampOutPPN - (ampOutPPN + ampInPPN) * Rf / (Rf + Rg + Rthevenin));
                double NegativeWireMidVPPVal = Math.Abs(ampInPPN - (ampOutPPN + ampInPPN) * Rthevenin / (Rf + Rg + Rthevenin));

                // For type "2", the input-side swing is divided by the fixed 5000 Ω input
                // resistance and Rthevenin. The output readout uses that same value.
                if (SelectedPart.PartType == "2")   // For the V2, the readout displays the input voltage of the op amp itself
                {
                    PositiveWireMidVPPVal = ampInPPL * 5000 / (5000 + Rthevenin);   // The input resistance is fixed at 5000
                    NegativeWireMidVPPVal = ampInPPN * 5000 / (5000 + Rthevenin);

                    PositiveWireOutputVPPVal = PositiveWireMidVPPVal;
                    NegativeWireOutputVPPVal = NegativeWireMidVPPVal;
                }

                // PositiveWireOutputVPP takes the VoutP swing, ampOutPPN, and
                // NegativeWireOutputVPP takes the VoutN swing, ampOutPPL.
                PositiveWireOutputVPP = Math.Round(ampOutPPN, 3, MidpointRounding.AwayFromZero);
                NegativeWireOutputVPP = Math.Round(ampOutPPL, 3, MidpointRounding.AwayFromZero);

                PositiveWireMidVPP = Math.Round(PositiveWireOutputVPPVal, 3, MidpointRounding.AwayFromZero);
                NegativeWireMidVPP = Math.Round(NegativeWireOutputVPPVal, 3, MidpointRounding.AwayFromZero);

                // For type "2", the negative source swing is shown only for a terminated
                // single-ended source. Otherwise both the negative source and middle swings read
                // 0.
                if (SelectedPart.PartType == "2")   // Platform specific readout, for the V2, the "Source VPP/VDC" readout should display the input voltage of the op amp itself
                {
                    PositiveWireSourceVPP = PositiveWireMidVPP;
                    if (Topology.Topology == TopologyType.SingleEnded && Topology.Terminated)
                    {
                        NegativeWireSourceVPP = NegativeWireMidVPP;
                    }
                    else
                    {
                        NegativeWireSourceVPP = 0;
                        NegativeWireMidVPP = 0;
                    }
                }
                else
                {
                    PositiveWireSourceVPP = Math.Round(PositiveWireMidVPPVal, 3, MidpointRounding.AwayFromZero);
                    NegativeWireSourceVPP = Math.Round(NegativeWireMidVPPVal, 3, MidpointRounding.AwayFromZero);
                }

                if (SelectedPart.PartType.Length > 1)
                {
                    PositiveWireMidVPP = Math.Round(PositiveWireMidVPPVal, 3, MidpointRounding.AwayFromZero);
                    NegativeWireMidVPP = Math.Round(NegativeWireMidVPPVal, 3, MidpointRounding.AwayFromZero);
                }

                // The DC readouts are sample 0 of each array, rounded to three decimals with
                // midpoints away from zero.
                PositiveWireSourceVDC = Math.Round(VinPextremeWF, 3, MidpointRounding.AwayFromZero);
                NegativeWireSourceVDC = Math.Round(VinNextremeWF, 3, MidpointRounding.AwayFromZero);

                PositiveWireMidVDC = Math.Round(Vp[0], 3, MidpointRounding.AwayFromZero);
                NegativeWireMidVDC = Math.Round(Vn[0], 3, MidpointRounding.AwayFromZero);

                PositiveWireOutputVDC = Math.Round(VoutP[0], 3, MidpointRounding.AwayFromZero);
                NegativeWireOutputVDC = Math.Round(VoutN[0], 3, MidpointRounding.AwayFromZero);

                if (SelectedPart.PartType == "2")   // Platform specific readout, for the V2, the "Source VPP/VDC" readout should display the input voltage of the op amp itself
                {
                    PositiveWireSourceVDC = PositiveWireMidVDC;
                    NegativeWireSourceVDC = NegativeWireMidVDC;
                }

                InputSignalProperties.PlusChannel.ShowVAC = true;
                InputSignalProperties.PlusChannel.ShowVDC = true;
                InputSignalProperties.MinusChannel.ShowVAC = true;
                InputSignalProperties.MinusChannel.ShowVDC = true;
                OutputSignalProperties.PlusChannel.ShowVAC = true;
                OutputSignalProperties.PlusChannel.ShowVDC = true;
                OutputSignalProperties.MinusChannel.ShowVAC = true;
                OutputSignalProperties.MinusChannel.ShowVDC = true;
            }
        }

        /// <summary>
        /// Only type "1" gets its actual gain here: RF over (Rg + Rthevenin), times the divider,
        /// rounded to 3 decimals. For example, 2014 / 1025.5 * 0.509 = 1.000. Other types keep the
        /// value UpdateSourceValues set.
        /// </summary>
        private void ComputeActualGain()
        {
            if (SelectedPart != null)
            {
                Vthevenin = (Topology.Terminated) ? Vthevenin : 1;
                Rthevenin = (Topology.Terminated) ? Rthevenin : 0;
                if (SelectedPart.PartType == "1")
                {
                    ActualGain = Math.Round(OutputRF / (MidRG + Rthevenin) * (Vthevenin), 3, MidpointRounding.AwayFromZero);
                }
            }
        }

        /// <summary>
        /// Fills the three SignalPropertySet objects for the graphs and sets their limits through
        /// CalculateGraphLimits. The channel VDC fields of the input and output graphs carry the
        /// high and low range limits instead of a DC level.
        /// </summary>
        private void SetPlotGraphData()
        {
            if (SelectedPart != null)
            {
                // Output Range (VoutP and VoutN with respect to Vcc)
                double hVoltageO = OutputVCC - (SelectedPart != null ? (SelectedPart.OutputRangeVoutPVoutNVcc) : 0);
                // Output Range (VoutP and VoutN with respect to Vee)
                double lVoltageO = OutputVEE + (SelectedPart != null ? (SelectedPart.OutputRangeVoutPVoutNVee) : 0);
                // Input Range (Vp and Vn with respect to Vcc)
                double hVoltage = OutputVCC - (SelectedPart != null ? (SelectedPart.InputRangeVpVnVcc) : 0);
                // Input Range (Vp and Vn with respect to Vee)
                double lVoltage = OutputVEE + (SelectedPart != null ? (SelectedPart.InputRangeVpVnVee) : 0);
                // Input Reference Range varies Choice based on Selected Option
                double dInputVocmVcc = (SelectedPart != null) ? SelectedPart.InputRangeVocmVcc : 0;
                double dInputVocmVee = (SelectedPart != null) ? SelectedPart.InputRangeVocmVee : 0;

                // The source graph shows the raw, undivided source, and the offsets are used even
                // under AC coupling.
                double AmpPosP = PositiveVSPP / 2;
                double AmpNegP = (Topology.Topology == TopologyType.Differential) ? NegativeVSPP / 2 : 0;
                double OffsetPos = PositiveVSDC;
                double OffsetNeg = NegativeVSDC;

                // Create the Differential Output waveform (x4), and the two input waveforms
                for (int i = 0; i <= WAVEPOINTS - 1; i++)
                {
                    // Overwrites VinPReal and VinNReal. ComputePointVoltages has already read the
                    // earlier values, so these two steps cannot swap places.
                    VinPReal[i] = (AmpPosP) * Math.Sin(2.0 * Math.PI * i / (WAVEPOINTS - 1)) + OffsetPos;
                    VinNReal[i] = (AmpNegP) * Math.Sin(2.0 * Math.PI * i / (WAVEPOINTS - 1) - Math.PI) + OffsetNeg;
                    // The differential trace is drawn around VOCM. For example, VoutP 3 and VoutN
                    // 2 with VOCM 2.5 give 3.5.
                    VoutD[i] = OutputVOCM + (VoutP[i] - VoutN[i]);
                }

                // The arrays are assigned into the channels, and VDC takes sample 0, which is the
                // offset.
                SourceSignalProperties.PlusChannel.VAC = VinPReal;
                SourceSignalProperties.PlusChannel.VDC = VinPReal[0];
                SourceSignalProperties.MinusChannel.VAC = VinNReal;
                SourceSignalProperties.MinusChannel.VDC = VinNReal[0];
                SourceSignalProperties.DifferentialChannel.ShowVAC = false;
                SourceSignalProperties.DifferentialChannel.VDC = 0;
                SourceSignalProperties.DifferentialChannel.ShowVDC = true;
                SourceSignalProperties.Vcc = OutputVCC;
                SourceSignalProperties.ShowVCC = true;
                SourceSignalProperties.Vee = OutputVEE;
                SourceSignalProperties.ShowVEE = true;
                SourceSignalProperties.ShowVOCM = false;
                SourceSignalProperties.ChangeBGColor = BASEBGCOLOR;
                SourceSignalProperties.GraphLabel = "Input Voltages";
                CalculateGraphLimits(SourceSignalProperties, null, null);

                InputSignalProperties.PlusChannel.VAC = Vp;
                InputSignalProperties.PlusChannel.VDC = hVoltage;
                // DC markers show only when PartType is all digits, such as "1" or "2"; a type
                // like "1000;500;250;YES" hides them.
                InputSignalProperties.PlusChannel.ShowVDC = System.Text.RegularExpressions.Regex.IsMatch(SelectedPart.PartType, @"^\d+$");
                InputSignalProperties.MinusChannel.VAC = Vn;
                InputSignalProperties.MinusChannel.VDC = lVoltage;
                InputSignalProperties.MinusChannel.ShowVDC = System.Text.RegularExpressions.Regex.IsMatch(SelectedPart.PartType, @"^\d+$");
                InputSignalProperties.DifferentialChannel.VDC = 0;
                InputSignalProperties.DifferentialChannel.ShowVAC = false;
                InputSignalProperties.DifferentialChannel.ShowVDC = System.Text.RegularExpressions.Regex.IsMatch(SelectedPart.PartType, @"^\d+$");
                InputSignalProperties.Vcc = OutputVCC;
                InputSignalProperties.ShowVCC = true;
                InputSignalProperties.Vee = OutputVEE;
                InputSignalProperties.ShowVEE = true;
                InputSignalProperties.ShowVOCM = false;
                InputSignalProperties.ChangeBGColor = IsInputClipped ? CLIPPEDBGCOLOR : BASEBGCOLOR;
                InputSignalProperties.GraphLabel = "Vp, Vn";
                InputSignalProperties.isInputGraph = true;
                // The input graph's limits are pinned to the supply rails: ceiling of VCC and
                // floor of VEE, with no extra margin.
                CalculateGraphLimits(InputSignalProperties, OutputVCC, OutputVEE);
                OutputSignalProperties.PlusChannel.VAC = VoutP;
                OutputSignalProperties.PlusChannel.VDC = hVoltageO;
                OutputSignalProperties.MinusChannel.VAC = VoutN;
                OutputSignalProperties.MinusChannel.VDC = lVoltageO;
                OutputSignalProperties.DifferentialChannel.VAC = VoutD;
                OutputSignalProperties.DifferentialChannel.ShowVAC = true;
                OutputSignalProperties.DifferentialChannel.ShowVDC = false;
                OutputSignalProperties.ChangeBGColor = IsOutputClipped ? CLIPPEDBGCOLOR : BASEBGCOLOR;
                OutputSignalProperties.Vcc = OutputVCC;
                OutputSignalProperties.ShowVCC = true;
                OutputSignalProperties.Vee = OutputVEE;
                OutputSignalProperties.ShowVEE = true;
                OutputSignalProperties.Vocm = OutputVOCM;
                OutputSignalProperties.ShowVOCM = true;
                OutputSignalProperties.GraphLabel = "VoutP, VoutN, VDiff";
                OutputSignalProperties.isOutputGraph = true;
                CalculateGraphLimits(OutputSignalProperties, null, null);
            }
        }

        /// <summary>
        /// Parses the selected part's type string into gain options. A single field such as "1"
        /// becomes Gain1 with the other gains zero. A multi-field string reads RF, RG1, RG2 and a
        /// parallel flag from the first four fields, and at least four are required. It then
        /// chooses RgInt and Rgx for the target gain, and writes Gain, Rfx, RgInt, Rgx and
        /// _outputRF.
        /// </summary>
        private Dictionary<string, string> ComputeInternalGainValues()
        {
            Dictionary<string, string> returnValue = new Dictionary<string, string>();
            // For example, "1000;500;250;YES" splits into RF 1000, RG1 500, RG2 250 and a parallel
            // flag of "YES".
            string[] gainOptions = SelectedPart.PartType.Split(';');
            if (gainOptions.Length > 1)
            {
                double xRF = double.Parse(gainOptions[0]);
                double xRG1 = double.Parse(gainOptions[1]);
                double xRG2 = double.Parse(gainOptions[2]);
                double xRG3 = Convert.ToDouble(gainOptions[2]);
                // For that example, Gain1 = 2 and Gain2 = 4. With "YES", Gain3 = 1000 * (1/500 +
                // 1/250) = 6 and xRG3 = 166.7; otherwise Gain3 equals Gain2.
                double Gain1 = xRF / xRG1;
                double Gain2 = xRF / xRG2;
                double Gain3 = Gain2;
                if (gainOptions[3].Equals("YES"))
                {
                    xRG3 = 1 / (1 / xRG1 + 1 / xRG2);
                    Gain3 = xRF * (1 / xRG1 + 1 / xRG2);  // The largest gain is for the two gain resistors in parallel
                }

                Gain = TargetGain;  // Recover the Target Gain Value (the gain value that scrolling will return the app toward)
                Rfx = xRF;   // Set the feedback resistor value
                RgInt = 0.0; // Seed the value for the internal gain resistor value to zero
                Rgx = 0.0;   // Seed the value for the external gain resistor value to zero

                // Seeds RgInt from MidRG; the range tests below replace it for the matching case.
                if (SelectedPart.PartType.Length > 1)
                {
                    RgInt = MidRG;
                    Rgx = 0.0;
                }

                // The tests run in sequence, not as else-if, so each test sees Gain as the earlier
                // ones left it. For example, target 3 lies between Gain1 2 and Gain2 4, giving
                // RgInt 250, Rgx = 1000/3 - 250 = 83.3 and Gain 3.
                if (Topology.Terminated == false)
                {
                    if (Gain >= Gain3)               // Gain at or above Gain3
                    {
                        RgInt = xRG3;
                        Rgx = 0.0;
                        Gain = Gain3;
                    }
                    if (Gain < Gain3 && Gain > Gain2)  // Gain between Gain2 and Gain3
                    {
                        RgInt = xRG3;
                        Rgx = xRF / Gain - xRG3;
                        Gain = xRF / (RgInt + Rgx);
                    }
                    if (Gain == Gain2)               // Gain equal to Gain2
                    {
                        RgInt = xRG2;
                        Rgx = 0.0;
                        Gain = Gain2;
                    }
                    if (Gain < Gain2 && Gain > Gain1)  // Gain between Gain1 and Gain2
                    {
                        RgInt = xRG2;
                        Rgx = xRF / Gain - xRG2;
                        Gain = xRF / (RgInt + Rgx);
                    }
                    // Below Gain1, the external resistor makes up the rest. For example, gain 1
                    // gives Rgx = 1000 - 500 = 500.
                    if (Gain <= Gain1)               // Gain at or below Gain1
                    {
                        RgInt = xRG1;
                        Rgx = xRF / Gain - xRG1;
                    }
                }

                // A terminated source halves the available gains, so every threshold is halved and
                // the resistors are solved for twice the requested gain.
                if (Topology.Terminated == true)
                {
                    if (Gain >= (Gain3 / 2))                     // Gain at or above half of Gain3
                    {
                        RgInt = xRG3;
                        Rgx = 0.0;
                        Gain = Gain3 / 2;
                    }
                    if (Gain < (Gain3 / 2) && Gain > (Gain2 / 2))    // Gain between half of Gain2 and half of Gain3
                    {
                        RgInt = xRG3;
                        // For example, terminated target 1.5 gives Rgx = 1000 / 3 - 250 = 83.3,
                        // and Gain = 1000 / 333.3 / 2 = 1.5.
                        Rgx = xRF / (2.0 * Gain) - xRG3;
                        Gain = xRF / (RgInt + Rgx) / 2.0;
                    }
                    if (Gain == (Gain2 / 2.0))                   // Gain equal to half of Gain2
                    {
                        RgInt = xRG2;
                        Rgx = 0.0;
                        Gain = Gain2 / 2.0;
                    }
                    if (Gain < (Gain2 / 2.0) && Gain > (Gain1 / 2.0))    // Gain between half of Gain1 and half of Gain2
                    {
                        RgInt = xRG2;
                        Rgx = xRF / (2.0 * Gain) - xRG2;
                        Gain = xRF / (RgInt + Rgx) / 2.0;
                    }
                    if (Gain <= (Gain1 / 2.0))                   // Gain at or below half of Gain1
                    {
                        RgInt = xRG1;
                        Rgx = xRF / (2.0 * Gain) - xRG1;
                    }
                }

                // The backing field is written so no notification or recalculation starts.
                _outputRF = Rfx;   // Update the Output Resistance Feedback value

                returnValue.Add("Gain1", Gain1.ToString());
                returnValue.Add("Gain2", Gain2.ToString());
                returnValue.Add("Gain3", Gain3.ToString());
                returnValue.Add("xRF", xRF.ToString());                 // The feedback resistor
                returnValue.Add("xRG1", xRG1.ToString());               // The first gain resistor
                returnValue.Add("xRG2", xRG2.ToString());               // The second gain resistor
                returnValue.Add("xRG3", xRG3.ToString());               // The parallel combination, or the second gain resistor
                returnValue.Add("OutputRF", Rfx.ToString());
                returnValue.Add("TargetGain", Gain.ToString());
                returnValue.Add("Parallel", gainOptions[3]);           // YES when the gain resistors are used in parallel

                // The selector list shows the halved gains for a terminated source, each formatted
                // with one decimal.
                if (Topology.Terminated == true)
                {
                    returnValue.Add("Gains", string.Format("{0},{1},{2}", (Gain1 / 2.0).ToString("F1"), (Gain2 / 2.0).ToString("F1"), (Gain3 / 2.0).ToString("F1")));
                }
                else
                {
                    returnValue.Add("Gains", string.Format("{0},{1},{2}", Gain1.ToString("F1"), Gain2.ToString("F1"), Gain3.ToString("F1")));
                }
            }
            else
            {
                // A single-field type keeps its text as Gain1, so "1" gives the list "1,0,0".
                returnValue.Add("Gain1", gainOptions[0]);
                returnValue.Add("Gain2", "0");
                returnValue.Add("Gain3", "0");
                returnValue.Add("xRF", "0");
                returnValue.Add("xRG1", "0");
                returnValue.Add("xRG2", "0");
                returnValue.Add("xRG3", "0");
                returnValue.Add("OutputRF", "0");
                returnValue.Add("TargetGain", "0");
                returnValue.Add("Parallel", "NO");
                returnValue.Add("Gains", gainOptions[0] + "," + "0" + "," + "0");
            }
            // Both options are parsed back from the dictionary strings and exposed for binding.
            GainOption1 = double.Parse(returnValue["Gain1"]);
            GainOption2 = double.Parse(returnValue["Gain2"]);
            return returnValue;
        }

        public double GainOption1
        {
            get { return _gainOption1; }
            set { _gainOption1 = value; }
        }
        public double GainOption2
        {
            get { return _gainOption2; }
            set { _gainOption2 = value; }
        }

        /// <summary>
        /// Computes y-axis limits from the crest samples at WAVEPEAK1 and WAVEPEAK2. Forced limits
        /// are rounded outward without the margin. The horizontal axis is 105 wide with gridlines
        /// every 26 samples. The plus and minus channel arrays must be present.
        /// </summary>
        private void CalculateGraphLimits(SignalPropertySet signalProperties, double? forcedMaximumLimit, double? forcedMinimumLimit)
        {
            // The minus channel is the inverted wave, so its maximum is at WAVEPEAK2 and its
            // minimum at WAVEPEAK1.
            double plusChannelMaximum = signalProperties.PlusChannel.VAC[WAVEPEAK1];
            double plusChannelMinimum = signalProperties.PlusChannel.VAC[WAVEPEAK2];
            double minusChannelMaximum = signalProperties.MinusChannel.VAC[WAVEPEAK1];
            double minusChannelMinimum = signalProperties.MinusChannel.VAC[WAVEPEAK2];
            double diffChannelMaximum = signalProperties.DifferentialChannel.VAC != null
                    ? signalProperties.DifferentialChannel.VAC[WAVEPEAK1] : 0;
            double diffChannelMinimum = signalProperties.DifferentialChannel.VAC != null
                    ? signalProperties.DifferentialChannel.VAC[WAVEPEAK2] : 0;

            if (forcedMaximumLimit != null)
            {
                signalProperties.MaximumGraphLimit = Math.Ceiling(forcedMaximumLimit.Value);
            }
            else
            {
                // The larger of the plus crest and the minus crest, raised further by the
                // differential crest when that channel has data.
                signalProperties.MaximumGraphLimit = (plusChannelMaximum >= minusChannelMinimum)
                        ? plusChannelMaximum : minusChannelMinimum;
                if (signalProperties.DifferentialChannel.VAC != null)
                {
                    signalProperties.MaximumGraphLimit = (signalProperties.MaximumGraphLimit >= diffChannelMaximum)
                            ? signalProperties.MaximumGraphLimit : diffChannelMaximum;
                }
                // Example: a highest crest of 3.2 gives Math.Ceiling(3.2) + 1 = 5.
                signalProperties.MaximumGraphLimit = Math.Ceiling(signalProperties.MaximumGraphLimit) + YAXISBUFFER;
            }

            if (forcedMinimumLimit != null)
            {
                signalProperties.MinimumGraphLimit = Math.Floor(forcedMinimumLimit.Value);
            }
            else
            {
                // Mirrors the maximum: the smaller of the two troughs, lowered by the differential
                // trough when present, then floored and reduced by one.
                signalProperties.MinimumGraphLimit = (plusChannelMinimum >= minusChannelMaximum)
                        ? minusChannelMaximum : plusChannelMinimum;
                if (signalProperties.DifferentialChannel.VAC != null)
                {
                    signalProperties.MinimumGraphLimit = (signalProperties.MinimumGraphLimit >= diffChannelMinimum)
                            ? diffChannelMinimum : signalProperties.MinimumGraphLimit;
                }
                signalProperties.MinimumGraphLimit = Math.Floor(signalProperties.MinimumGraphLimit) - YAXISBUFFER;
            }

            signalProperties.HorizontalInterval = XAXISINTERVAL;
            signalProperties.HorizontalWidth = WAVEPOINTS + 1;

        }

        /// <summary>
        /// Returns null when the key is missing. Otherwise it splits the entry on the delimiter and
        /// drops repeated entries.
        /// </summary>
        private string[] GetGainSelectorValues(Dictionary<string, string> dict, string target = "Gains", char delimiter = ',')
        {
            string[] result = (dict.ContainsKey(target)) ? dict[target].Split(delimiter) : null;
            return result == null ? null : result.Distinct().ToArray();
        }

        private string _warningInfoVsMin;
        public string WarningInfoVsMin
        {
            get { return _warningInfoVsMin; }
            set { _warningInfoVsMin = value; }
        }

        private string _warningInfoVsMax;
        public string WarningInfoVsMax
        {
            get { return _warningInfoVsMax; }
            set { _warningInfoVsMax = value; }
        }

        private string _warningInfoRg;
        public string WarningInfoRg
        {
            get { return _warningInfoRg; }
            set { _warningInfoRg = value; }
        }

        private GuidanceType _guidance;
        public GuidanceType Guidance
        {
            get { return _guidance; }
            set { _guidance = value; }
        }

        /// <summary>
        /// Rebuilds both warning arrays from scratch and fills the WarningInfo strings. The checks
        /// cover supply span, VOCM input range, source offsets, source amplitudes, the
        /// gain-resistor lower limit, the gain limit for terminated sources, and junction
        /// temperature. It overwrites the shared Rg and Gain fields, and its RinCheck calls rewrite
        /// Rf, Rthevenin and Vthevenin.
        /// </summary>
        private void CheckWarning()
        {
            Rg = MidRG;
            double vcc = OutputVCC;
            double vee = OutputVEE;
            double Vocm = Math.Round(OutputVOCM, 3);
            double OffsetP = PositiveVSDC;
            double OffsetN = NegativeVSDC;
            // Offsets may exceed each rail by half the total supply magnitude. For example, VCC 5
            // and VEE -5 give limits of 10 and -10.
            double OUTMAX = vcc + (Math.Abs(vcc) + Math.Abs(vee)) / 2.0;
            double OUTMIN = vee - (Math.Abs(vcc) + Math.Abs(vee)) / 2.0;
            double VinP = PositiveVSPP;
            double VinN = NegativeVSPP;
            // Source peak-to-peak values must stay between 0 and four times the supply span. For
            // example, 10 V of span allows up to 40.
            double VMAX = 4 * (vcc - vee);
            double VMIN = 0;

            // Clearing first means each call reports only what is true now, and warnings from an
            // earlier pass do not pile up.
            ClearWarningFlag();

            if (SelectedPart != null)
            {
                // Supply checks compare the span with the part's limits. WarningInfoVsMax and
                // WarningInfoVsMin hold "span|part id|limit" with two decimals, for example
                // "12.00|…|10.00".
                double Vss = vcc - vee;
                double MaxSVS = SelectedPart.SupplyVsMax;
                double MinSVS = SelectedPart.SupplyVsMin;
                double VIPmaxcm = SelectedPart.InputRangeVocmVcc;
                double VIPmincm = SelectedPart.InputRangeVocmVee;
                // VOCM is compared, after rounding to three decimals, with the rails minus the
                // part's VOCM input margins. The code array gets "H" or "L" and the warning array
                // a single Vocm entry.
                double INPUTMAX = Math.Round(vcc - VIPmaxcm, 3);
                double INPUTMIN = Math.Round(vee + VIPmincm, 3);

                // The second RinCheck below tests this actual gain rather than the target.
                Gain = ActualGain;

                // Supply voltage range
                if (Vss > MaxSVS)
                {
                    Array.Resize(ref WarningCodeArray, WarningCodeArray.Length + 1);
                    WarningCodeArray[WarningCodeArray.Length - 1] = "H";
                    WarningInfoVsMax = Vss.ToString("N2") + "|" + SelectedPart.PartId + "|" + MaxSVS.ToString("N2");
                    Array.Resize(ref WarningArray, WarningArray.Length + 1);
                    WarningArray[WarningArray.Length - 1] = WarningType.VsMax;
                }
                if (Vss < MinSVS)
                {
                    Array.Resize(ref WarningCodeArray, WarningCodeArray.Length + 1);
                    WarningCodeArray[WarningCodeArray.Length - 1] = "L";
                    WarningInfoVsMin = Vss.ToString("N2") + "|" + SelectedPart.PartId + "|" + MinSVS.ToString("N2");
                    Array.Resize(ref WarningArray, WarningArray.Length + 1);
                    WarningArray[WarningArray.Length - 1] = WarningType.VsMin;
                }
                // Vocm input range
                if (Vocm > INPUTMAX || Vocm < INPUTMIN)
                {
                    if (Vocm > INPUTMAX)
                    {
                        Array.Resize(ref WarningCodeArray, WarningCodeArray.Length + 1);
                        WarningCodeArray[WarningCodeArray.Length - 1] = "H";
                    }
                    if (Vocm < INPUTMIN)
                    {
                        Array.Resize(ref WarningCodeArray, WarningCodeArray.Length + 1);
                        WarningCodeArray[WarningCodeArray.Length - 1] = "L";
                    }
                    Array.Resize(ref WarningArray, WarningArray.Length + 1);
                    WarningArray[WarningArray.Length - 1] = WarningType.Vocm;
                }
                // Positive source offset
                if (OffsetP > OUTMAX || OffsetP < OUTMIN)
                {
                    // Each side of a range adds its own "H" or "L" code, while the warning array
                    // gets one entry per offset.
                    if (OffsetP > OUTMAX)
                    {
                        Array.Resize(ref WarningCodeArray, WarningCodeArray.Length + 1);
                        WarningCodeArray[WarningCodeArray.Length - 1] = "H";
                    }
                    if (OffsetP < OUTMIN)
                    {
                        Array.Resize(ref WarningCodeArray, WarningCodeArray.Length + 1);
                        WarningCodeArray[WarningCodeArray.Length - 1] = "L";
                    }
                    Array.Resize(ref WarningArray, WarningArray.Length + 1);
                    WarningArray[WarningArray.Length - 1] = WarningType.OffsetP;
                }
                // Negative source offset
                if (OffsetN > OUTMAX || OffsetN < OUTMIN)
                {
                    if (OffsetN > OUTMAX)
                    {
                        Array.Resize(ref WarningCodeArray, WarningCodeArray.Length + 1);
                        WarningCodeArray[WarningCodeArray.Length - 1] = "H";
                    }
                    if (OffsetN < OUTMIN)
                    {
                        Array.Resize(ref WarningCodeArray, WarningCodeArray.Length + 1);
                        WarningCodeArray[WarningCodeArray.Length - 1] = "L";
                    }
                    Array.Resize(ref WarningArray, WarningArray.Length + 1);
                    WarningArray[WarningArray.Length - 1] = WarningType.OffsetN;
                }
                // Source amplitude -> 0 to 4 (Vcc - Vee)
                if (VinP > VMAX || VinP < VMIN)
                {
                    if (VinP > VMAX)
                    {
                        Array.Resize(ref WarningCodeArray, WarningCodeArray.Length + 1);
                        WarningCodeArray[WarningCodeArray.Length - 1] = "H";
                    }
                    if (VinP < VMIN)
                    {
                        Array.Resize(ref WarningCodeArray, WarningCodeArray.Length + 1);
                        WarningCodeArray[WarningCodeArray.Length - 1] = "L";
                    }
                    Array.Resize(ref WarningArray, WarningArray.Length + 1);
                    WarningArray[WarningArray.Length - 1] = WarningType.AmpP;
                }

                // The negative amplitude check mirrors the positive one.
                if (VinN > VMAX || VinN < VMIN)
                {
                    if (VinN > VMAX)
                    {
                        Array.Resize(ref WarningCodeArray, WarningCodeArray.Length + 1);
                        WarningCodeArray[WarningCodeArray.Length - 1] = "H";
                    }
                    if (VinN < VMIN)
                    {
                        Array.Resize(ref WarningCodeArray, WarningCodeArray.Length + 1);
                        WarningCodeArray[WarningCodeArray.Length - 1] = "L";
                    }
                    Array.Resize(ref WarningArray, WarningArray.Length + 1);
                    WarningArray[WarningArray.Length - 1] = WarningType.AmpN;
                }

                // Gain resistor lower limit for terminated sources
                if ((Topology.Topology == TopologyType.SingleEnded && Topology.Terminated == true) || (Topology.Topology == TopologyType.Differential && Topology.Terminated == true))
                {
                    // Finds the smallest Rg that the terminated source allows. RinCheck(Rg, 0, 0)
                    // uses the current source resistance and target gain.
                    double temp1 = 0;
                    temp1 = RinCheck(Rg, 0, 0);
                    // A type "2" part has a fixed input resistance that Rg does not change, so
                    // there is no Rg lower limit to find.
                    if (temp1 < 0 && SelectedPart.PartType != "2")
                    {
                        // Raises Rg in 0.01 Ω steps until the check passes, so a gap of 30 Ω takes
                        // 3000 RinCheck calls. WarningInfoRg holds the last Rg tried, with two
                        // decimals.
                        while (temp1 < 0)
                        {
                            Rg = Rg + .01;
                            temp1 = RinCheck(Rg, 0, 0);
                            WarningInfoRg = Rg.ToString("N2");
                        }
                        Array.Resize(ref WarningCodeArray, WarningCodeArray.Length + 1);
                        WarningCodeArray[WarningCodeArray.Length - 1] = "Too Low";
                        Array.Resize(ref WarningArray, WarningArray.Length + 1);
                        WarningArray[WarningArray.Length - 1] = WarningType.RgText;
                    }
                }

                if ((Topology.Topology == TopologyType.SingleEnded && Topology.Terminated == true) || (Topology.Topology == TopologyType.Differential && Topology.Terminated == true))
                {
                    double temp1 = 0;
                    // Passing 0 as Rg makes RinCheck use MidRG, testing the actual gain with the
                    // present Rg.
                    temp1 = RinCheck(0, 0, Gain);
                    if (temp1 < 0)
                    {
                        Array.Resize(ref WarningCodeArray, WarningCodeArray.Length + 1);
                        WarningCodeArray[WarningCodeArray.Length - 1] = "None";
                        Array.Resize(ref WarningArray, WarningArray.Length + 1);
                        WarningArray[WarningArray.Length - 1] = WarningType.Gain;
                    }
                }

                // Runs last, so the power warning is added only after the other warnings are in
                // place.
                CheckPowerDissipation();
            }
        }

        /// <summary>
        /// Estimates the junction temperature as PowerTotal / 1000 times the part's ThetaJa plus
        /// ambient. Above 150 it raises the power border and adds one Power warning. For example,
        /// 500 with ThetaJa 100 at 25 gives 75, so no warning.
        /// </summary>
        private void CheckPowerDissipation()
        {
            if (SelectedPart != null)
            {
                // The temperature border is set from the ambient value alone, at 150 or above.
                WarningBorderTemp = (AmbientTemperature >= 150);
                double junctionTemp = (PowerTotal / 1000 * SelectedPart.ThetaJa) + AmbientTemperature;
                if (junctionTemp > 150)
                {
                    var alreadyListed = false;
                    WarningBorderPower = true;
                    // The scan keeps a second Power entry from being appended when this runs more
                    // than once between clears.
                    for (int x = 0; x < WarningArray.Length; x++)
                    {
                        if (WarningArray[x] == WarningType.Power)
                        {
                            alreadyListed = true;
                        }
                    }
                    if (alreadyListed == false)
                    {
                        Array.Resize(ref WarningCodeArray, WarningCodeArray.Length + 1);
                        WarningCodeArray[WarningCodeArray.Length - 1] = "None";
                        Array.Resize(ref WarningArray, WarningArray.Length + 1);
                        WarningArray[WarningArray.Length - 1] = WarningType.Power;
                    }
                }
                else
                {
                    for (int x = 0; x < WarningArray.Length; x++)
                    {
                        if (WarningArray[x] == WarningType.Power)
                        {
                            WarningArray = new WarningType[0];
                        }
                    }
                    WarningBorderPower = false;
                }
            }
        }

        /// <summary>
        /// Chooses one GuidanceType from RF, Rg and the part. Later checks overwrite earlier ones,
        /// so the last matching check wins: Rf above 5000 on a numeric part type outranks the
        /// minimum-gain check, which outranks the part-id specific checks.
        /// </summary>
        private void CheckGuidance()
        {
            Rf = OutputRF;
            Rg = MidRG;
            double tempZS = SourceRTP;
            double tempZSn = SourceRTN;
            string tempZSs = SourceRTP.ToString();
            string tempZSsn = SourceRTN.ToString();

            ClearGuidanceFlag();
            double temp;
            bool isNumericPartType;
            // With no part selected, reading PartType throws. The catch turns that into a
            // non-numeric type, so the Topology setter can run from the constructor.
            try
            {
                isNumericPartType = double.TryParse(SelectedPart.PartType, out temp);
            }
            catch
            {
                isNumericPartType = false;
            }

            if (Topology.Topology == TopologyType.SingleEnded && Topology.Terminated)
            {
                tempZS = tempZS * PositiveSourceRes / (tempZS + PositiveSourceRes);
            }
            if (Topology.Topology == TopologyType.Differential)
            {
                bool terminationStatus = Topology.Terminated;
            }
            if ((Topology.Topology == TopologyType.SingleEnded || Topology.Topology == TopologyType.Differential) && Topology.Terminated == false)
            {
                tempZS = 0;
            }

            // The part-id checks compare SelectedPartId with fixed ids and test RF alone or RF +
            // Rg against fixed bounds.
            if (this.SelectedPartId == "AD8137" && Rf + Rg < 2000)
            {
                Guidance = GuidanceType.AD8137;
            }

            if (this.SelectedPartId == "ADA4927" && Rf < 249)
            {
                Guidance = GuidanceType.ADA4927A;
            }

            if (this.SelectedPartId == "ADA4927" && Rf > 700)
            {
                Guidance = GuidanceType.ADA4927B;
            }

            // With MidRG 0 the ratio is infinite, or NaN when RF is also 0, and the comparison
            // with MinGain is then false.
            if (this.SelectedPartId != null && Rf / Rg < this.SelectedPart.MinGain)
            {
                Guidance = GuidanceType.MinimumGain;
            }

            // The numeric-type test limits this guidance to single-value part types such as "1" or
            // "2".
            if (Rf > 5000 & isNumericPartType)
            {
                Guidance = GuidanceType.General;
            }
        }

        /// <summary>
        /// Called from CheckWarning and from the Topology setter, so a topology change also starts
        /// with an empty warning list.
        /// </summary>
        private void ClearWarningFlag()
        {
            WarningInfoVsMin = "";
            WarningInfoVsMax = "";
            WarningInfoRg = "";
            //Resetting the warning array everytime. Warning array is used as a flag to determine if any warnings trigger the popup
            WarningArray = new WarningType[0];
            WarningCodeArray = new string[0];
        }

        private void ClearGuidanceFlag()
        {
            Guidance = GuidanceType.None;
        }

        /// <summary>
        /// The load resistor setters recompute power only when their load type is active, without a
        /// full recalculation. ComputePower reassigns rlp, rln and vRef from the properties anyway.
        /// </summary>
        public double OutputVRefRLP
        {
            get { return _outputVRefRLP; }
            set
            {
                _outputVRefRLP = value;
                if (OutputLoad == OutputLoadType.VReferred)
                {
                    rlp = value;
                    PowerConsumption = ComputePower();
                }
            }
        }

        public double OutputVRefRLN
        {
            get { return _outputVRefRLN; }
            set
            {
                _outputVRefRLN = value;
                if (OutputLoad == OutputLoadType.VReferred)
                {
                    rln = value;
                    PowerConsumption = ComputePower();
                }
            }
        }

        public double OutputRDiff
        {
            get { return _outputRDiff; }
            set
            {
                _outputRDiff = value;
                if (OutputLoad == OutputLoadType.Differential)
                {
                    // A differential load is split evenly, so 200 Ω gives 100 Ω per side.
                    rlp = value / 2;
                    rln = value / 2;
                    PowerConsumption = ComputePower();
                }
            }
        }

        public double OutputGroundRLP
        {
            get { return _outputGroundRLP; }
            set
            {
                _outputGroundRLP = value;
                if (OutputLoad == OutputLoadType.GndReferred)
                {
                    rlp = value;
                    PowerConsumption = ComputePower();
                }
            }
        }

        public double OutputGroundRLN
        {
            get { return _outputGroundRLN; }
            set
            {
                _outputGroundRLN = value;
                if (OutputLoad == OutputLoadType.GndReferred)
                {
                    rln = value;
                    PowerConsumption = ComputePower();
                }
            }
        }

        public double OutputVRef
        {
            get { return _outputVRef; }
            set
            {
                _outputVRef = value;
                if (OutputLoad == OutputLoadType.VReferred)
                {
                    vRef = value;
                    PowerConsumption = ComputePower();
                }
            }
        }

        double _outputVRefRLP;
        double _outputVRefRLN;
        double _outputRDiff;
        double _outputGroundRLP;
        double _outputGroundRLN;
        double _outputVRef;
        double rlp;
        double rln;
        double vRef;

        PowerConsumption _powerConsumption;
        /// <summary>
        /// Sends its notification only when a part is selected, so the constructor's assignment
        /// sends nothing.
        /// </summary>
        public PowerConsumption PowerConsumption
        {
            get { return _powerConsumption; }
            set
            {
                _powerConsumption = value;
                if (SelectedPart != null)
                {
                    Messenger.Default.Send(new NotificationMessage<Physics>(this, "PowerConsumption"));
                }
            }
        }

        /// <summary>
        /// Chooses load resistances and a reference for the output load type and passes them to
        /// PowerConsumption.Compute. It also passes RF, the supply current divided by 1000, both
        /// rails and the current Vp, Vn, VoutP and VoutN arrays. When called outside Recalculate,
        /// it uses the arrays from the last pass.
        /// </summary>
        private PowerConsumption ComputePower()
        {
            DumpInputConfiguration();
            DumpCircuitConfiguration();
            DumpWaveInformation();

            double RFeedback = OutputRF;
            if (SelectedPart == null)
            {
                return new PowerConsumption();
            }

            // No load is modelled as 100 GΩ per side referred to VOCM. A differential load is
            // split in half and also referred to VOCM. A ground-referred load uses 0 V, and a
            // voltage-referred load uses OutputVRef.
            switch (OutputLoad)
            {
                case OutputLoadType.None:
                    rlp = 100.0E+9;
                    rln = 100.0E+9;
                    vRef = OutputVOCM;
                    break;
                case OutputLoadType.Differential:
                    rlp = OutputRDiff / 2;
                    rln = OutputRDiff / 2;
                    vRef = OutputVOCM;
                    break;
                case OutputLoadType.GndReferred:
                    rlp = OutputGroundRLP;
                    rln = OutputGroundRLN;
                    vRef = 0;
                    break;
                case OutputLoadType.VReferred:
                    rlp = OutputVRefRLP;
                    rln = OutputVRefRLN;
                    vRef = OutputVRef;
                    break;
            }

            // Need this to fix the power calculations for the V2
            RFeedback = SelectedPart.PartType == "2" ? 100E9 : RFeedback;

            PowerConsumption returnValue = PowerConsumption.Compute(
                        rlp, rln, vRef,
                        RFeedback, SelectedPart.SupplyIs / 1000,
                        OutputVCC, OutputVEE,
                        Vp, Vn, VoutP, VoutN
                    );
            DumpPowerConsumption(returnValue);
            return returnValue;
        }

        private double _pTotal;
        /// <summary>
        /// Each assignment re-runs the junction temperature check with the new total.
        /// </summary>
        public double PowerTotal
        {
            get { return _pTotal; }
            set
            {
                _pTotal = value;
                CheckPowerDissipation();
            }
        }
        private bool _warningBorderPower;
        /// <summary>
        /// MvvmLight's Set stores the value and raises PropertyChanged only when the value actually
        /// changes.
        /// </summary>
        public bool WarningBorderPower
        {
            set { Set<bool>(() => WarningBorderPower, ref _warningBorderPower, value); }
            get { return _warningBorderPower; }
        }
        private bool _warningBorderTemp;
        public bool WarningBorderTemp
        {
            set { Set<bool>(() => WarningBorderTemp, ref _warningBorderTemp, value); }
            get { return _warningBorderTemp; }
        }

        private double _inputNoise;
        /// <summary>
        /// Changing the input noise re-runs only the bandwidth and noise steps, not the waveforms.
        /// </summary>
        public double InputNoise
        {
            get { return _inputNoise; }
            set
            {
                _inputNoise = value;
                SetBandwidthData();
                SetNoiseData();
                Messenger.Default.Send(new NotificationMessage<Physics>(this, "Recalculate, InputNoise"));
            }
        }

        /// <summary>
        /// Computes Max3dBBandwidth as the lower of GBW / (Gain + 1) and the slew rate over 2 pi.
        /// Gain uses the load-derived formula for type "2", and RF over Rg plus the source side for
        /// other types. Filter3dBFrequency is then capped at the new maximum. It overwrites the
        /// shared Rf, Rg and Gain fields.
        /// </summary>
        private void SetBandwidthData()
        {
            double SourceResP = 0;
            double SourceResN = 0;
            double RgT = 0;
            double nRS = 100000000000;

            Rf = OutputRF;
            Rg = MidRG;
            Gain = TargetGain;

            if (SelectedPart != null)
            {
                // Validate the bandwidth constants of the part
                if (!SelectedPart.BwConstantsMult.Equals("N/A")) { Convert.ToDouble(SelectedPart.BwConstantsMult); }
                if (!SelectedPart.BwConstantsExp.Equals("N/A")) { Convert.ToDouble(SelectedPart.BwConstantsExp); }

                // The bandwidth constants are converted only to check them: a value that is
                // neither "N/A" nor numeric throws here.
                if (SelectedPart.PartType == "2")
                {
                    switch (OutputLoad)
                    {
                        case OutputLoadType.Differential:
                            RgT = OutputRDiff;
                            break;
                        case OutputLoadType.GndReferred:
                            RgT = 2.0 * OutputGroundRLP;
                            break;
                        case OutputLoadType.VReferred:
                            RgT = 2.0 * OutputVRefRLP;
                            break;
                        default:
                            RgT = 1E+11;
                            break;
                    }
                }

                if (SelectedPart.PartType == "1")
                {
                    Rf = _outputRF;
                    Rg = _midRG;
                }
                else
                {
                    Rf = Rfx;
                    Rg = RgInt + Rgx;
                }

                SourceResN = (SourceRTN.ToString().Equals("Hi-Z")) ? nRS : SourceRTN;
                SourceResP = (SourceRTP.ToString().Equals("Hi-Z")) ? nRS : SourceRTP;
                // A terminated source adds the terminator in parallel with the source resistance;
                // differential sources use that value on both sides. Without termination both are
                // zero.
                if (Topology.Terminated)
                {
                    SourceResP = SourceResP * PositiveSourceRes / (SourceResP + PositiveSourceRes);
                    if (Topology.Topology == TopologyType.Differential) { SourceResN = SourceResP; }
                }
                else
                {
                    SourceResP = SourceResN = 0;
                }

                // These assignments decide the Rf and Rg used for the gain: RF and MidRG, or Rfx
                // and Rgx + RgInt for multi-field part types.
                Rg = _midRG;
                Rf = _outputRF;
                if (SelectedPart.PartType.Length > 1)  // For the gain options, utilize the Rgx and RgInt values
                {
                    Rg = Rgx + RgInt;
                    Rf = Rfx;
                }

                if (SelectedPart.PartType.Equals("2"))
                {
                    Gain = 4.7 * (150 * RgT / (150 + RgT)) / (Rg + 35.5);
                }
                else
                {
                    // For example, RF 2000, Rg 1000 and a source side of 0 give Gain 2, so GBW 400
                    // yields 400 / 3 = 133.3.
                    Gain = Rf / (Rg + SourceResN);
                }

                double gainBandwidth = SelectedPart.GBW / (Gain + 1);
                double slewBandwidth = SelectedPart.SSSpeedVperus / (2 * Math.PI);
                // For example, a slew value of 1000 gives 159.2, and the smaller of 133.3 and
                // 159.2 sets the maximum to 133.3.
                Max3dBBandwidth = Math.Min(gainBandwidth, slewBandwidth);
                // The backing field is lowered directly, so no setter, recalculation or message
                // runs from here.
                if (_filter3dBFrequency > _max3dBBandwidth)
                {
                    _filter3dBFrequency = _max3dBBandwidth;
                }
            }
        }

        /// <summary>
        /// Boltzmann's constant in J/K and the offset from Celsius to kelvin, used in the 4kTR
        /// thermal noise terms.
        /// </summary>
        const double BOLTZMANN = 1.38E-23;
        const double KELVIN = 273.15;

        private bool _enableTerminationResistors;
        public bool EnableTerminationResistors
        {
            get { return _enableTerminationResistors; }
            set { _enableTerminationResistors = value; }
        }

        private bool _includeTerminationResistors = true;
        /// <summary>
        /// SetNoiseData adds the termination resistors only when this flag and
        /// EnableTerminationResistors are both true.
        /// </summary>
        public bool IncludeTerminationResistors
        {
            get { return _includeTerminationResistors; }
            set
            {
                _includeTerminationResistors = value;
                SetBandwidthData();
                SetNoiseData();
                Messenger.Default.Send(new NotificationMessage<Physics>(this, "Recalculate, EnableTerminatorResistors"));
            }
        }

        private string _gainResistorsLabel = "Gain Resistors:";
        public string GainResistorsLabel
        {
            get { return _gainResistorsLabel; }
            set { _gainResistorsLabel = value; }
        }

        private double _ambientTemperature = 25;
        /// <summary>
        /// Re-runs bandwidth, noise, warnings and power, but not the waveforms. A temperature
        /// change therefore cannot alter clipping.
        /// </summary>
        public double AmbientTemperature
        {
            get { return _ambientTemperature; }
            set
            {
                _ambientTemperature = value;
                SetBandwidthData();
                SetNoiseData();
                CheckWarning();
                PowerConsumption = ComputePower();
                Messenger.Default.Send(new NotificationMessage<Physics>(this, "Recalculate, AmbientTemperature"));
            }
        }

        private double _voltageNoise;
        public double VoltageNoise
        {
            get { return _voltageNoise; }
            set { _voltageNoise = value; }
        }

        private double _currentNoiseMinus;
        public double CurrentNoiseMinus
        {
            get { return _currentNoiseMinus; }
            set { _currentNoiseMinus = value; }
        }

        private double _currentNoisePlus;
        public double CurrentNoisePlus
        {
            get { return _currentNoisePlus; }
            set { _currentNoisePlus = value; }
        }

        private double _gainResistorsNoise;
        public double GainResistorsNoise
        {
            get { return _gainResistorsNoise; }
            set { _gainResistorsNoise = value; }
        }

        private double _feedbackResistorsNoise;
        public double FeedbackResistorsNoise
        {
            get { return _feedbackResistorsNoise; }
            set { _feedbackResistorsNoise = value; }
        }

        private double _vocmNoise;
        public double VocmNoise
        {
            get { return _vocmNoise; }
            set { _vocmNoise = value; }
        }

        private double _max3dBBandwidth = 1;
        public double Max3dBBandwidth
        {
            get { return _max3dBBandwidth; }
            set { _max3dBBandwidth = value; }
        }

        private double _differentialOutputSwing = 1;
        public double DifferentialOutputSwing
        {
            get { return _differentialOutputSwing; }
            set { _differentialOutputSwing = value; }
        }

        private double _differentialOutputNoiseDensity = 1;
        public double DifferentialOutputNoiseDensity
        {
            get { return _differentialOutputNoiseDensity; }
            set { _differentialOutputNoiseDensity = value; }
        }

        private double _rmsDifferentialOutputNoise = 1;
        public double RmsDifferentialOutputNoise
        {
            get { return _rmsDifferentialOutputNoise; }
            set { _rmsDifferentialOutputNoise = value; }
        }

        private double _SNR = 1;
        public double SNR
        {
            get { return _SNR; }
            set { _SNR = value; }
        }

        private string _HD2_HD3 = "1.0";
        public string HD2_HD3
        {
            get { return _HD2_HD3; }
            set { _HD2_HD3 = value; }
        }

        private string _THD_SNDR = "1.0";
        public string THD_SNDR
        {
            get { return _THD_SNDR; }
            set { _THD_SNDR = value; }
        }

        private string _ENOB = "1.0";
        public string ENOB
        {
            get { return _ENOB; }
            set { _ENOB = value; }
        }

        private string _SFDR = "1.0";
        public string SFDR
        {
            get { return _SFDR; }
            set { _SFDR = value; }
        }

        public System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, double>> PieSlices = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, double>>();

        private bool _filterEnabled;
        /// <summary>
        /// The filter setters re-run bandwidth and noise only, and several of them send the
        /// AmbientTemperature message string.
        /// </summary>
        public bool FilterEnabled
        {
            get { return _filterEnabled; }
            set
            {
                _filterEnabled = value;
                SetBandwidthData();
                SetNoiseData();
                Messenger.Default.Send(new NotificationMessage<Physics>(this, "Recalculate, AmbientTemperature"));
            }
        }

        private int _filterPoles = 1;
        public int FilterPoles
        {
            get { return _filterPoles; }
            set
            {
                // Clamped to 1 through 6, so 9 becomes 6 and 0 becomes 1.
                _filterPoles = value > 6 ? 6 : (value < 1 ? 1 : value);
                SetBandwidthData();
                SetNoiseData();
                Messenger.Default.Send(new NotificationMessage<Physics>(this, "Recalculate, FilterPoles"));
            }
        }

        private double _filter3dBFrequency = 100;
        public double Filter3dBFrequency
        {
            get { return _filter3dBFrequency; }
            set
            {
                // Clamped between 0.02 and the current Max3dBBandwidth, which is the value from
                // the last SetBandwidthData run.
                _filter3dBFrequency = value > Max3dBBandwidth ? Max3dBBandwidth : (value < .02 ? .02 : value);
                SetBandwidthData();
                SetNoiseData();
                Messenger.Default.Send(new NotificationMessage<Physics>(this, "Recalculate, AmbientTemperature"));
            }
        }

        private double _filterSignalFrequency = 1;
        public double FilterSignalFrequency
        {
            get { return _filterSignalFrequency; }
            set
            {
                // Values below 0.01 become 0.01. SetNoiseData may still cap the stored value at
                // 0.9 of the usable bandwidth.
                _filterSignalFrequency = value < .01 ? .01 : value;
                SetBandwidthData();
                SetNoiseData();
                Messenger.Default.Send(new NotificationMessage<Physics>(this, "Recalculate, AmbientTemperature"));
            }
        }

        private bool _warningBorderFilter3dBFrequency;
        public bool WarningBorderFilter3dBFrequency
        {
            set { Set<bool>(() => WarningBorderFilter3dBFrequency, ref _warningBorderFilter3dBFrequency, value); }
            get { return _warningBorderFilter3dBFrequency; }
        }
        private bool _warningBorderFilterSignalFrequency;
        public bool WarningBorderFilterSignalFrequency
        {
            set { Set<bool>(() => WarningBorderFilterSignalFrequency, ref _warningBorderFilterSignalFrequency, value); }
            get { return _warningBorderFilterSignalFrequency; }
        }

        /// <summary>
        /// Computes output noise terms, rms noise, SNR and distortion figures for display, plus the
        /// pie chart data. It reads Rthevenin and Vthevenin as the steps before it left them,
        /// including CheckWarning's RinCheck calls, and Max3dBBandwidth from SetBandwidthData. It
        /// overwrites Rf, Rfx, Rg, RgInt, Rgx and Gain.
        /// </summary>
        private void SetNoiseData()
        {
            double nRS = 100000000000;
            double SourceResP = 0;
            double SourceResN = 0;

            if (SelectedPart != null)
            {
                // Type "2" labels this row "Termination Resistors:"; all other types use "Gain
                // Resistors:".
                GainResistorsLabel = string.Equals(SelectedPart.PartType, "2") ? "Termination Resistors:" : "Gain Resistors:";

                // Rfx, RgInt and Rgx are reset from RF and MidRG here, replacing the values
                // ComputeInternalGainValues set.
                Rf = OutputRF;
                Rfx = OutputRF;
                Rg = MidRG;
                RgInt = MidRG;
                Rgx = 0;
                Gain = TargetGain;
                double waveGainPos = 0;
                Rf = (SelectedPart.PartType.Equals("1")) ? Rf : Rfx;
                // The noise model uses a fixed 100 Ω feedback for type "2".
                Rf = (SelectedPart.PartType.Equals("2")) ? 100 : Rf;

                if (UseRgx == false) { Rgx = 0; }
                Rg = (SelectedPart.PartType.Equals("1")) ? MidRG : (RgInt + Rgx);

                // Source swings after the divider; a single-ended source contributes no negative
                // swing.
                double VsP = Vthevenin * PositiveVSPP;
                double VsN = (Topology.Topology == TopologyType.SingleEnded) ? 0 : Vthevenin * NegativeVSPP;
                double beta = ((Rg) + Rthevenin) / ((Rg) + Rthevenin + Rf);
                if (SelectedPart.PartType.Equals("2"))
                {
                    Gain = TargetGain / Vthevenin;
                    waveGainPos = (VsP + VsN) * Gain;
                    DifferentialOutputSwing = waveGainPos;
                }
                else
                {
                    // For example, beta 0.5 with a 2 V positive swing and no negative swing gives
                    // 2 * 0.5 / 0.5 = 2 V of differential output swing.
                    waveGainPos = (VsP * (1.0 - beta) + VsN * (1.0 - beta)) / beta;
                    DifferentialOutputSwing = waveGainPos;
                }

                // z is 1 only when the termination resistors are both enabled and included.
                int z = (EnableTerminationResistors && IncludeTerminationResistors == true) ? 1 : 0;

                SourceResN = (SourceRTN.ToString().Equals("Hi-Z")) ? nRS : SourceRTN;
                SourceResP = (SourceRTP.ToString().Equals("Hi-Z")) ? nRS : SourceRTP;
                if (Topology.Terminated)
                {
                    SourceResP = SourceResP * PositiveSourceRes / (SourceResP + PositiveSourceRes);
                    if (Topology.Topology == TopologyType.Differential) { SourceResN = SourceResP; }
                }
                else
                {
                    SourceResP = SourceResN = 0;
                }

                // Gain resistor values seen by each input, including the termination resistors when selected
                double RgP = (SelectedPart.PartType.Equals("2")) ? 0 : MidRG;
                double RgN = RgP;
                // The negative side adds the source side in parallel with the source resistance.
                // When that side is zero, 1/0 is infinite and the added term becomes 0.
                if (z == 1) { RgP += SourceResP; RgN += 1 / (1 / SourceResN + 1 / PositiveSourceRes); }
                // Per-side feedback fractions. For example, Rg 1000 and Rf 1000 give 0.5, which is
                // also the cap applied below.
                double temp1 = (SelectedPart.PartType.Equals("2")) ? 0 : RgP / (Rf + RgP);
                double temp2 = (SelectedPart.PartType.Equals("2")) ? 0 : RgN / (Rf + RgN);

                // This gain formula depends on Rg and is raised to at least 1. It affects only the
                // type "2" fraction and voltage noise below.
                Gain = 4.7 * (150 * Rg / (150 + Rg)) / (Rg + 35.5);
                double Gain_Bandwidth = (Max3dBBandwidth < 1) ? 1 : Max3dBBandwidth;
                // The output share of the input-referred noise, scaled by the actual gain.
                double NoiseVnOutP = InputNoise * ActualGain;

                // Each fraction is capped at 0.5. Type "2" then uses 0 and 1/Gain instead.
                temp1 = (temp1 > 0.5) ? 0.5 : temp1;
                temp2 = (temp2 > 0.5) ? 0.5 : temp2;
                Gain = (Gain < 1) ? 1 : Gain;
                if (SelectedPart.PartType.Equals("2"))
                {
                    temp1 = 0;
                    temp2 = 1 / Gain;
                }

                double NoiseVnIn = 0;
                double NoiseVnCm = 0;
                double NoiseInP = 0;
                double NoiseInN = 0;
                double betaV2 = 0;
                double NoiseRg = 0;
                double NoiseRgP = 0;
                double NoiseRgN = 0;
                double NoiseRf = 0;
                double NoiseRfP = 0;
                double NoiseRfN = 0;
                double thermal = 0;

                // Voltage Noise Density
                if (SelectedPart.PartType.Equals("2")) // Added for V2
                {
                    NoiseVnIn = Gain * (8.53 * Math.Pow(Gain, -0.668) - .0005 * Gain_Bandwidth);
                }
                else
                {
                    // NoiseV is parsed with the invariant culture and scaled by 2 / (temp1 +
                    // temp2). For example, 4.0 with both fractions at 0.5 gives 8.0. With MidRG 0
                    // and no termination added, both fractions are 0 and the result is infinite.
                    NoiseVnIn = Double.Parse(SelectedPart.NoiseV, CultureInfo.InvariantCulture) * 2 / (temp1 + temp2);
                }

                // Vocm Noise Density
                if (SelectedPart.NoiseVocm.Equals("N/A"))
                {
                    NoiseVnCm = 0;
                }
                else
                {
                    // VOCM noise scales with the imbalance temp1 - temp2, so matched fractions
                    // give zero.
                    NoiseVnCm = Double.Parse(SelectedPart.NoiseVocm, CultureInfo.InvariantCulture) * 2 * (temp1 - temp2) / (temp1 + temp2);
                }

                // Current Noise Density Non-Inverting
                if (SelectedPart.NoiseI.Equals("N/A"))
                {
                    NoiseInP = 0;
                }
                else
                {
                    // For example, NoiseI 2, RgP 1000 and both fractions 0.5 give 2 * 2 * 1000 *
                    // 0.5 / 1 / 1000 = 2.
                    NoiseInP = Double.Parse(SelectedPart.NoiseI, CultureInfo.InvariantCulture) * 2 * RgP * (1 - temp1) / (temp1 + temp2) / 1000.0;
                }

                // Current Noise Density Inverting
                if (SelectedPart.NoiseI.Equals("N/A"))
                {
                    NoiseInN = 0;
                }
                else
                {
                    NoiseInN = Double.Parse(SelectedPart.NoiseI, CultureInfo.InvariantCulture) * 2 * RgN * (1 - temp2) / (temp1 + temp2) / 1000.0;
                }

                //Resistor Noise Gain
                if (SelectedPart.PartType.Equals("2")) // Added for V2
                {
                    // Thermal noise 4kTR for the resistor. For example, 1000 Ω at 25 °C gives
                    // about 1.65e-17, whose square root is 4.06e-9. Multiplying by 1e9 gives 4.06.
                    thermal = 4.0 * BOLTZMANN * (KELVIN + AmbientTemperature) * RgP;
                    // betaV2 stays 0, so the type "2" terms are 2 * sqrt(4kTR) * 1e9.
                    NoiseRgP = 2.0 * Math.Sqrt(thermal) * 1.0 / (1 + betaV2) * (Math.Pow(10.0, 9.0));
                } else
                {
                    thermal = 4.0 * BOLTZMANN * (KELVIN + AmbientTemperature) * RgP;
                    NoiseRgP = 2.0 * Math.Sqrt(thermal) * (1 - temp1) / (temp1 + temp2) * (Math.Pow(10.0, 9.0));
                }

                if (SelectedPart.PartType.Equals("2")) // Added for V2
                {
                    thermal = 4.0 * BOLTZMANN * (KELVIN + AmbientTemperature) * RgN;
                    NoiseRgN = 2.0 * Math.Sqrt(thermal) * 1.0 / (1 + betaV2) * (Math.Pow(10.0, 9.0));
                } else
                {
                    thermal = 4.0 * BOLTZMANN * (KELVIN + AmbientTemperature) * RgN;
                    NoiseRgN = 2.0 * Math.Sqrt(thermal) * (1.0 - temp2) / (temp1 + temp2) * (Math.Pow(10.0, 9.0));
                }
                // The gain-resistor total is the root-sum-square of the two sides.
                NoiseRg = Math.Sqrt(NoiseRgP * NoiseRgP + NoiseRgN * NoiseRgN);

                //Resistor Noise Feedback
                if (SelectedPart.PartType.Equals("2")) // Added for V2
                {
                    NoiseRf = 0;
                }
                else
                {
                    // Feedback resistor noise is weighted by each side's share of the fractions.
                    // Type "2" leaves both parts at zero.
                    thermal = 4.0 * BOLTZMANN * (KELVIN + AmbientTemperature) * Rf;
                    NoiseRfP = 2.0 * temp1 / (temp1 + temp2) * Math.Sqrt(thermal) * (Math.Pow(10.0, 9.0));
                }

                if (SelectedPart.PartType.Equals("2")) // Added for V2
                {
                    NoiseRf = 0;
                }
                else
                {
                    thermal = 4.0 * BOLTZMANN * (KELVIN + AmbientTemperature) * Rf;
                    NoiseRfN = 2.0 * temp2 / (temp1 + temp2) * Math.Sqrt(thermal) * (Math.Pow(10.0, 9.0));
                }
                NoiseRf = Math.Sqrt(NoiseRfP * NoiseRfP + NoiseRfN * NoiseRfN);

                VoltageNoise = NoiseVnIn;
                CurrentNoiseMinus = NoiseInN;
                CurrentNoisePlus = NoiseInP;
                GainResistorsNoise = NoiseRg;
                FeedbackResistorsNoise = NoiseRf;
                VocmNoise = NoiseVnCm;

                // Root-sum-square of all nine contributions, each computed above with its own
                // weighting.
                DifferentialOutputNoiseDensity = Math.Sqrt(NoiseVnOutP * NoiseVnOutP + NoiseVnIn * NoiseVnIn + NoiseInP * NoiseInP + NoiseInN * NoiseInN + NoiseRgP * NoiseRgP +
                                NoiseRgN * NoiseRgN + NoiseRfP * NoiseRfP + NoiseRfN * NoiseRfN + NoiseVnCm * NoiseVnCm);

                double BWVref = 0;
                double BWCleanVref = 0;
                // The noise bandwidth comes from the filter corner times a factor chosen by pole
                // count. The larger factor applies when the corner differs from the amplifier's
                // maximum bandwidth. Six poles use 1.01, and an unlisted count uses 1.
                if (FilterEnabled)
                {
                    BWVref = 0;
                    BWCleanVref = Filter3dBFrequency;

                    switch (FilterPoles.ToString())
                    {
                        case "1":
                            if (BWCleanVref != Max3dBBandwidth) { BWVref = 1.57; } else { BWVref = 1.11; }
                            break;
                        case "2":
                            if (BWCleanVref != Max3dBBandwidth) { BWVref = 1.11; } else { BWVref = 1.05; }
                            break;
                        case "3":
                            if (BWCleanVref != Max3dBBandwidth) { BWVref = 1.05; } else { BWVref = 1.03; }
                            break;
                        case "4":
                            if (BWCleanVref != Max3dBBandwidth) { BWVref = 1.03; } else { BWVref = 1.02; }
                            break;
                        case "5":
                            if (BWCleanVref != Max3dBBandwidth) { BWVref = 1.02; } else { BWVref = 1.01; }
                            break;
                        case "6":
                            BWVref = 1.01;
                            break;
                        default:
                            BWVref = 1;
                            break;
                    }
                    BWCleanVref *= BWVref;
                }
                else
                {
                    // Without a filter, the noise bandwidth is pi/2 times the maximum bandwidth.
                    // For example, 100 gives 157.1.
                    BWCleanVref = Math.PI / 2.0 * Max3dBBandwidth;
                }

                // The rms noise is the density times the square root of the bandwidth. For
                // example, 10 and 157.1 give 125.3.
                RmsDifferentialOutputNoise = Math.Sqrt((NoiseVnOutP * NoiseVnOutP + NoiseVnIn * NoiseVnIn + NoiseInP * NoiseInP + NoiseInN * NoiseInN + NoiseRgP * NoiseRgP +
                                NoiseRgN * NoiseRgN + NoiseRfP * NoiseRfP + NoiseRfN * NoiseRfN + NoiseVnCm * NoiseVnCm)) * Math.Sqrt(BWCleanVref);

                // A zero or negative swing gives SNR 0, which then forces the distortion figures
                // to "N/A".
                if (waveGainPos <= 0) { SNR = 0; }
                if (waveGainPos > 0 && Max3dBBandwidth > 0 && RmsDifferentialOutputNoise > 0)
                {
                    // The swing divided by 2 root 2 is the sine's rms value, compared with the
                    // noise divided by 1e6. For example, swing 2 and rms noise 125.3 give 0.7071 /
                    // 1.253e-4, which is 75.0 dB.
                    SNR = 20.0 * Math.Log(waveGainPos / (2 * Math.Sqrt(2)) / (RmsDifferentialOutputNoise / (Math.Pow(10.0, 6.0)))) / Math.Log(10.0);
                }

                // CALCULATE HARMONIC DISTORTION
                double A2 = SelectedPart.Hd2ConstantA;
                double B2 = SelectedPart.Hd2ConstantB;
                double M2 = SelectedPart.Hd2ConstantM;
                double A3 = SelectedPart.Hd3ConstantA;
                double B3 = SelectedPart.Hd3ConstantB;
                double M3 = SelectedPart.Hd3ConstantM;

                // Any distortion constant equal to -1, a zero A2, or a non-positive SNR shows all
                // four figures as "N/A".
                if (A2.Equals(-1) || B2.Equals(-1) || M2.Equals(-1) || A3.Equals(-1) || B3.Equals(-1) || M3.Equals(-1) || SNR <= 0 || A2.Equals(0))
                {
                    THD_SNDR = SFDR = ENOB = HD2_HD3 = "N/A";
                }
                else
                {
                    if (Max3dBBandwidth < 0) { THD_SNDR = SFDR = ENOB = HD2_HD3 = "N/A"; } else
                    {
                        // The signal frequency is capped at 0.9 of the filter corner, or of the
                        // maximum bandwidth without a filter, through the backing field.
                        if (FilterEnabled && FilterSignalFrequency > .9 * Filter3dBFrequency) { _filterSignalFrequency = .9 * _filter3dBFrequency; }
                        if (FilterEnabled == false && FilterSignalFrequency > .9 * Max3dBBandwidth) { _filterSignalFrequency = .9 * _max3dBBandwidth; }

                        double freq = FilterSignalFrequency;

                        // Filter attenuation at the 2nd and 3rd harmonic is -10 * poles * log10(1
                        // + (k f / fc)^2). For example, 1 pole, f 10 and fc 100 give -0.17 dB at
                        // 2f.
                        double Filter23dB2N = FilterEnabled ? -10 * FilterPoles * Math.Log10(1.0 + 2.0 * freq / Filter3dBFrequency * (2.0 * freq / Filter3dBFrequency)) : 0;
                        double Filter23dB3N = FilterEnabled ? -10 * FilterPoles * Math.Log10(1.0 + 3.0 * freq / Filter3dBFrequency * (3.0 * freq / Filter3dBFrequency)) : 0;
                        // Harmonic level in dB: filter loss minus A, plus 20 * log10(1 + (f /
                        // B)^(M / 20)). For example, A2 80 with f equal to B2 gives -80 + 6.02 =
                        // -73.98.
                        double HD2N = Filter23dB2N - A2 - 20.0 * Math.Log(1.0 / (1.0 + Math.Pow(freq / B2, (M2 / 20.0)))) / Math.Log(10.0);
                        double HD3N = Filter23dB3N - A3 - 20.0 * Math.Log(1.0 / (1.0 + Math.Pow(freq / B3, (M3 / 20.0)))) / Math.Log(10.0);

                        // THD adds the two harmonic powers. For example, -74 and -80 dB give 10 *
                        // log10(3.98e-8 + 1e-8) = -73.0 dB.
                        double THD_SNDRN = 10.0 * Math.Log((Math.Pow(10.0, (HD2N / 10.0)) + Math.Pow(10.0, (HD3N / 10.0)))) / Math.Log(10.0);
                        // SNDR adds the noise power to the harmonics. For example, SNR 75 with
                        // those harmonics gives -10 * log10(8.14e-8) = 70.9 dB.
                        double SNDRN = -10.0 * Math.Log(Math.Pow(10.0, (SNR * -1.0 / 10.0)) + Math.Pow(10.0, (HD2N / 10.0)) + Math.Pow(10.0, (HD3N / 10.0))) / Math.Log(10.0);

                        // The usual conversion from SNDR to effective bits. For example, 70.9 dB
                        // gives 11.5 bits.
                        double ENOBN = (SNDRN - 1.76) / 6.02;
                        double THD_SNDRNO = SNDRN;

                        // Each figure is formatted as a whole number of dB with group separators,
                        // harmonics first: for example "74/80".
                        HD2_HD3 = String.Format("{0:#,0}", HD2N * -1.0) + "/" + String.Format("{0:#,0}", HD3N * -1.0);
                        THD_SNDR = String.Format("{0:#,0}", THD_SNDRN * -1.0) + "/" + String.Format("{0:#,0}", THD_SNDRNO);
                        ENOB = String.Format("{0:#,0.0}", ENOBN);
                        double SFDR2and3 = (HD2N < HD3N) ? HD3N : HD2N;
                        // SFDR is the signal rms level in dB minus the stronger harmonic. For
                        // example, swing 2 gives -3.01, and minus -74 that is 71.
                        double SFDRN = 20.0 * Math.Log10(waveGainPos / 2.0 / Math.Sqrt(2)) - SFDR2and3;
                        SFDR = String.Format("{0:#,0}", SFDRN);
                        // Gain is restored to the target only on this path; on the "N/A" paths the
                        // field keeps the noise model's value.
                        Gain = TargetGain;
                    }
                }

                // The pie chart receives the aggregated resistor terms rather than the per-side
                // parts.
                SetPieChartData(NoiseVnIn, NoiseInN, NoiseInP, NoiseRg, NoiseRf, NoiseVnCm);
            }
        }

        /// <summary>
        /// Rebuilds the six slices in a fixed order. Each value is squared so the slices compare
        /// noise powers.
        /// </summary>
        private void SetPieChartData(double NoiseVnIn, double NoiseInInN, double NoiseInInP, double NoiseRg, double NoiseRf, double NoiseVnCm)
        {
            if (PieSlices.Count > 0)
                PieSlices.Clear();
            PieSlices.Add(new KeyValuePair<string, double>("Voltage Noise", NoiseVnIn * NoiseVnIn));
            PieSlices.Add(new KeyValuePair<string, double>("Current Noise [-]", NoiseInInN * NoiseInInN));
            PieSlices.Add(new KeyValuePair<string, double>("Current Noise [+]", NoiseInInP * NoiseInInP));
            PieSlices.Add(new KeyValuePair<string, double>("Gain Resistor Noise", NoiseRg * NoiseRg));
            PieSlices.Add(new KeyValuePair<string, double>("Feedback Resistor Noise", NoiseRf * NoiseRf));
            PieSlices.Add(new KeyValuePair<string, double>("VOCM Noise", NoiseVnCm * NoiseVnCm));
        }

        private string _rgScrollVisibility;
        public string RgScrollVisibility
        {
            get { return _rgScrollVisibility; }
            set
            {
                _rgScrollVisibility = value;
                Messenger.Default.Send(new NotificationMessage<Physics>(this, "RgScrollVisibility"));
            }
        }

        private bool _isVsNegativeScrollButtonVisible = false;
        public bool IsVsNegativeScrollButtonVisible
        {
            get { return _isVsNegativeScrollButtonVisible; }
            set
            {
                _isVsNegativeScrollButtonVisible = value;
                Messenger.Default.Send(new NotificationMessage<Physics>(this, "IsVsNegativeScrollButtonVisible"));
            }
        }

        private int _rgScrollTag;
        /// <summary>
        /// Each assignment sends a message, even when the tag is unchanged.
        /// </summary>
        public int RgScrollTag
        {
            get { return _rgScrollTag; }
            set
            {
                _rgScrollTag = value;
                Messenger.Default.Send(new NotificationMessage<Physics>(this, "RgScrollTag"));
            }
        }

        private int _stepSize;
        /// <summary>
        /// StepSize is the number of scroll steps per decade for the current series, set from
        /// GetStepSize by the Tolerance setter.
        /// </summary>
        public int StepSize
        {
            get { return _stepSize; }
            set
            {
                _stepSize = value;
                Messenger.Default.Send(new NotificationMessage<Physics>(this, "StepSize"));
            }
        }

        /// <summary>
        /// E-series tolerances map to their names' step counts. T2SF and anything else, Exact
        /// included, use 16.
        /// </summary>
        private int GetStepSize()
        {
            switch (Tolerance)
            {
                case ToleranceType.T2SF:
                    return 16;
                case ToleranceType.E192:
                    return 192;
                case ToleranceType.E96:
                    return 96;
                case ToleranceType.E48:
                    return 48;
                case ToleranceType.E24:
                    return 24;
                default:
                    return 16;
            }
        }

        /// <summary>
        /// Encodes a resistance as StepSize * log10(R) on a scale where each decade adds StepSize.
        /// Example: with E96, 1 kΩ maps to 288. With Exact, this returns the mantissa truncated to an
        /// integer.
        /// </summary>
        public int GetScrollTag(double resistance)       // Computed to return an integer value
        {
            double tempRes = resistance;
            // tempTag starts at -6 and the value is scaled up by 1e6. Each loop pass then divides
            // by 10 and raises the tag until the mantissa lies in [1, 10). For example, 4700 ends
            // with mantissa 4.7 and tag 3. A resistance of zero or less skips the loop.
            int tempTag = -6;

            //Extract the exponential factor and apply to the tag
            if (tempRes > 0) { tempRes /= Math.Pow(10, tempTag); do { tempTag++; tempRes /= 10.0; } while (!(tempRes < 10.0 && tempRes >= 1.0)); }

            // Under a series tolerance, 4700 with E96 gives (int)(96 * 0.672 + 0.5) + 288 = 353. A
            // mantissa below 0.1, which includes any resistance of zero or less, gives 0.
            if (Tolerance != ToleranceType.Exact)
            {
                if (tempRes >= 0.1)
                {
                    return (int)(StepSize * Math.Log(tempRes) / Math.Log(10.0) + 0.5) + StepSize * tempTag;
                }
                return 0;
            }
            return (int)(tempRes);
        }

        /// <summary>
        /// Returns the series value at the tag, or when isToleranceChanged is true, whichever of
        /// that and the next lower step is nearer to origResistance. Ties keep the tag's value. For
        /// example, under E96, 1000 compares 1000 (tag 288) with 976 (tag 287) and keeps 1000.
        /// </summary>
        public double GetScrollValue(double origResistance, int tag, bool isToleranceChanged)
        {
            double lowerMatch = ComputeScrollValue(tag);
            double upperMatch = ComputeScrollValue(tag - 1);

            if (!isToleranceChanged) return lowerMatch;		// Kick out any smartness corrections, always hit the lowerMatch value

            // The names are the reverse of the values: lowerMatch is the tag's own value and
            // upperMatch the step below it.
            double lowerDistance = Math.Abs(lowerMatch - origResistance);
            double upperDistance = Math.Abs(upperMatch - origResistance);

            if (lowerDistance > upperDistance) return upperMatch;
            else return lowerMatch;
        }

        // computeScrollValue is a dumb service that returns an iteration proximity difference with respect to +/- 1 tag
        // BEING VERY CAREFUL WITH THIS MODULE, DO NOT PUT WORK ARROUND CODE, TEST THOROUGHLY AND UNDERSTAND CAUSES AND EFFECTS OF CHANGES
        public double ComputeScrollValue(int tag)
        {
            // Turns a tag back into a resistance: tag / StepSize is the decade, and 10^(remainder
            // / StepSize) is the mantissa, rounded to two decimals. For example, E96 tag 287 gives
            // 10^2 * 9.76 = 976. Negative tags truncate toward zero and keep a negative remainder,
            // so tag -1 gives 0.98.
            int exponent = tag / StepSize;
            double tempDbl = Math.Floor(100.0 * Math.Pow(10.0, Convert.ToDouble(tag) % Convert.ToDouble(StepSize) / Convert.ToDouble(StepSize)) + 0.5) / 100.0;
            // E24 rounds the mantissa to one decimal. For example, tag 76 gives 10^(4/24) = 1.47,
            // which rounds to 1.5, so the value is 1500.
            if (StepSize == 24) { tempDbl = Math.Floor(10.0 * Math.Pow(10.0, Convert.ToDouble(tag) % Convert.ToDouble(StepSize) / Convert.ToDouble(StepSize)) + 0.5) / 10.0; }
            // The adjustments nudge E24 mantissas to listed values. Remainder 11 gives 2.9, which
            // becomes 3.0; remainder 22 gives 8.3, which becomes 8.2.
            if (StepSize == 24 && tempDbl > 2.4 && tempDbl < 5.1) { tempDbl = tempDbl + 0.1; }               //Catch for 0.5 tolerance in the selection
            if (StepSize == 24 && tempDbl == 8.3) { tempDbl = 8.2; }                                         //Catch for rounding error
            return tempDbl * Math.Pow(10.0, exponent);
        }

        /// <summary>
        /// Moves RgScrollTag one step down when the value at tag - 1 is strictly nearer to
        /// origResistance. It assigns through the property, so a message is sent.
        /// </summary>
        private void ReEvaluateRgScrollTag(double origResistance, int tag)
        {
            //Ensure the round off calculation generates the best match
            double temp2 = ComputeScrollValue(tag);
            double temp1 = ComputeScrollValue(tag - 1);
            double dist2 = Math.Abs(temp2 - origResistance);
            double dist1 = Math.Abs(temp1 - origResistance);
            // Ties leave the tag where it is.
            if (dist2 > dist1) RgScrollTag = tag - 1;
        }

        /// <summary>
        /// Snaps both terminators and RF to their nearest series values. It runs only under a
        /// series tolerance. OutputRF is assigned through its setter, so a message is sent.
        /// </summary>
        private void ComputeFinalResistance()
        {
            SourceRTN = GetScrollValue(SourceRTN, GetScrollTag(SourceRTN), true);
            SourceRTP = GetScrollValue(SourceRTP, GetScrollTag(SourceRTP), true);
            OutputRF = GetScrollValue(OutputRF, GetScrollTag(OutputRF), true);
        }

        /// <summary>
        /// Reads the topology inside a try that swallows any exception, including a null Topology;
        /// nothing is stored or returned.
        /// </summary>
        private void DumpInputConfiguration()
        {
            try
            {
                TopologyType topology = this.Topology.Topology;
            }
            catch (Exception)
            {
            }
        }

        private void DumpCircuitConfiguration()
        {
            try
            {
                bool terminated = Topology.Terminated;
            }
            catch (Exception)
            {
            }
        }

        private void DumpWaveInformation()
        {
            try
            {
                for (int i = 0; i <= WAVEPOINTS - 1; i++)
                {
                }
            }
            catch (Exception)
            {
            }
        }

        private void DumpPowerConsumption(PowerConsumption power)
        {
        }
        /// <summary>
        /// Resolves the source side for the current part, topology and trigger. It keeps supplies
        /// and VOCM in range during auto-align, clamps source amplitudes, snaps and solves Rg, RF,
        /// the terminator and the divider, and sets offsets for AutoOffset, tracking or restored
        /// manual values. It writes backing fields directly, so no setter re-enters Recalculate.
        /// </summary>
        private void UpdateSourceValues(string TriggerElement)
        {
            // A few internal functions
            double Rs = 0;
            double temp1 = 0;
            double temp2 = 0;
            double Rsmax = 100000000000;    // Rs value used if source is high impedance
            double vmid = 0;
            double RgT = 0;
            // vin is a shared field, so it is reset for this pass.
            vin = 0;

            if (SelectedPart != null)
            {
                // Input Range (Vp and Vn with respect to Vee)
                double vdiff = SelectedPart.InputRangeVpVnVee;
                // Input Range (Vp and Vn with respect to Vcc)
                double vdiff2 = SelectedPart.InputRangeVpVnVcc;
                // Input Reference Range varies Choice based on Selected Option
                double vdiffcm = SelectedPart.InputRangeVocmVee;
                double vdiffcm2 = SelectedPart.InputRangeVocmVcc;

                // These locals shadow the output arrays and hold the part's output range margins:
                // VoutP is the VEE-side margin and VoutN the VCC-side margin.
                double VoutP = SelectedPart.OutputRangeVoutPVoutNVee;
                double VoutN = SelectedPart.OutputRangeVoutPVoutNVcc;
                double VMaxHot = SelectedPart.SupplyVsMax;
                double VMinHot = SelectedPart.SupplyVsMin;

                if (SelectedPart.PartType == "1") { Rg = MidRG; }

                // During auto-align, the supply span is kept within the part's limits by moving
                // the rail that was not just edited. For example, a 12 V maximum with VCC set to
                // 10 moves VEE to -2.
                if (InAutoAlign == true)
                {
                    double actionAutoAlign = 0.0;
                    if (VMaxHot < (_outputVCC - _outputVEE))
                    {
                        if (TriggerElement == "OutputVCC") { _outputVEE = _outputVCC - VMaxHot; actionAutoAlign = 1.0; }
                        else if (TriggerElement == "OutputVEE") { _outputVCC = _outputVEE + VMaxHot; actionAutoAlign = 1.0; }
                    }
                    if (VMinHot > (_outputVCC - _outputVEE))
                    {
                        if (TriggerElement == "OutputVCC") { _outputVEE = _outputVCC - VMinHot; actionAutoAlign = 2.0; }
                        else if (TriggerElement == "OutputVEE") { _outputVCC = _outputVEE + VMinHot; actionAutoAlign = 2.0; }
                    }
                    // actionAutoAlign is a local code. It is 1 for a span that was too wide and 2
                    // for one that was too narrow, multiplied by 10 for each offset moved to
                    // mid-supply.
                    if (actionAutoAlign > 0.0)
                    {
                        if (_positiveVSDC > _outputVCC || _positiveVSDC < _outputVEE)
                        {
                            _positiveVSDC = _outputVEE + (_outputVCC - _outputVEE) / 2;
                            actionAutoAlign = actionAutoAlign * 10.0;
                        }
                    }
                    if (actionAutoAlign > 0.0)
                    {
                        if (_negativeVSDC > _outputVCC || _negativeVSDC < _outputVEE)
                        {
                            _negativeVSDC = _outputVEE + (_outputVCC - _outputVEE) / 2;
                            actionAutoAlign = actionAutoAlign * 10.0;
                        }
                    }
                    // VOCM is re-centred inside its input range when it falls outside. For
                    // example, rails of ±5 with 1 V margins on both sides give 0.
                    if (_outputVOCM > (_outputVCC - vdiffcm2) || _outputVOCM < (_outputVEE + vdiffcm))
                    {
                        _outputVOCM = (_outputVEE + _outputVCC - vdiffcm2 + vdiffcm) / 2.0;
                        actionAutoAlign = actionAutoAlign * 100.0 + 4.0;
                    }
                }

                // Source amplitudes are clamped to 0 through 4 * (VCC - VEE), for example 40 for a
                // 10 V span. The flags tell Recalculate to report the clamp.
                double MaximumInputWidthV2 = 4 * (_outputVCC - _outputVEE);
                double MaximumInputOffsetV2 = 0;

                _setPositiveVSPPLimit = false;
                if (_positiveVSPP > MaximumInputWidthV2) { _positiveVSPP = MaximumInputWidthV2; _setPositiveVSPPLimit = true; }
                else if (_positiveVSPP < MaximumInputOffsetV2) { _positiveVSPP = MaximumInputOffsetV2; _setPositiveVSPPLimit = true; }

                _setNegativeVSPPLimit = false;
                if (_negativeVSPP > MaximumInputWidthV2) { _negativeVSPP = MaximumInputWidthV2; _setNegativeVSPPLimit = true; }
                else if (_negativeVSPP < MaximumInputOffsetV2) { _negativeVSPP = MaximumInputOffsetV2; _setNegativeVSPPLimit = true; }

                // Midpoint of the input common-mode range, which the centring offsets aim at.
                vmid = (_outputVCC + _outputVEE + vdiff - vdiff2) / 2.0;

                if (((_outputVCC - _outputVEE) >= VMinHot) && ((_outputVCC - _outputVEE) <= VMaxHot))
                {
                    // AutoOffset centres VOCM in the output swing. For example, rails of ±5 with
                    // margins of 1.2 at VCC and 1.0 at VEE give -0.1. VOCM is then clamped to its
                    // input range, but only while the supply span is valid.
                    if (AutoOffset) _outputVOCM = (OutputVCC - VoutN + OutputVEE + VoutP) / 2.0;
                    if (OutputVOCM > OutputVCC - vdiffcm2) _outputVOCM = OutputVCC - vdiffcm2;
                    else if (OutputVOCM < OutputVEE + vdiffcm) _outputVOCM = OutputVEE + vdiffcm;
                }

                Gain = TargetGain;

                double OutMaxSwing = 0.1;
                double OutMax;
                if (double.Parse(dictInternalGains["Gain3"]) == 0)
                {
                    OutMax = 100;
                }
                else
                {
                    if (Topology.Terminated)
                    {
                        OutMax = double.Parse(dictInternalGains["Gain3"]) / 2;
                    }
                    else
                    {
                        OutMax = double.Parse(dictInternalGains["Gain3"]);
                    }
                }
                // The same gain clamp as the waveform step: at least 0.1, and at most the part's
                // gain ceiling.
                Gain = (Gain < OutMaxSwing ? OutMaxSwing : Gain > OutMax ? OutMax : Gain);

                // Rgx is zeroed when UseRgx is false, as in the waveform step.
                if (UseRgx == false) { Rgx = 0; }
                // When a tolerance series is active, Rg is snapped to the nearest series value.
                // The Exact setting keeps the raw value.
                Rg = (Tolerance != ToleranceType.Exact) ? GetScrollValue(_midRG, GetScrollTag(_midRG), true) : _midRG;      //Perform user round off, but only if correction is due
                // Multi-field types use RgInt, plus Rgx when it is positive. A negative Rgx leaves
                // the snapped MidRG in Rg.
                if (SelectedPart.PartType.Length > 1)  // For the gain options, utilize the Rgx and RgInt values
                {
                    if (Rgx == 0) { Rg = RgInt; }
                    if (Rgx > 0) { Rg = Rgx + RgInt; }
                }
                // For types other than "1", the derived Rg becomes MidRG.
                if (SelectedPart.PartType != "1") { _midRG = Rg; }

                if (SelectedPart.PartType == "2")   // The V2 device gain is entirely set by the two termination resistors
                {
                    switch (OutputLoad)
                    {
                        case OutputLoadType.Differential:
                            RgT = OutputRDiff;
                            break;
                        case OutputLoadType.GndReferred:
                            RgT = 2.0 * OutputGroundRLP;
                            break;
                        case OutputLoadType.VReferred:
                            RgT = 2.0 * OutputVRefRLP;
                            break;
                        default:
                            RgT = 1E+11;
                            break;
                    }
                }
                // RF before any termination correction: the clamped gain times Rg. For example,
                // gain 2 and Rg 1000 give 2000, stored in the backing field.
                Rf = Gain * Rg;
                _outputRF = Rf;

                // MidRG is snapped again so the stored value matches the series even when Rg came
                // from another path.
                if (Tolerance != ToleranceType.Exact) { _midRG = GetScrollValue(_midRG, GetScrollTag(_midRG), true); }  //Perform user round off, but only if correction is due

                // Multi-field types keep their fixed RF for the rest of the solve.
                if (SelectedPart.PartType.Length > 1) { Rf = Rfx; }

                switch (Topology.Topology)
                {
                    case TopologyType.SingleEnded:
                        if (Topology.Terminated == false)
                        {
                            // An unterminated single-ended source has no divider, and the
                            // terminator is marked absent with Rsmax.
                            Vthevenin = 1.0;
                            Rthevenin = 0;
                            SourceRTP = Rsmax;

                            if (SelectedPart.PartType == "1" || SelectedPart.PartType.Length > 1)
                            {
                                // Closed-form input resistance. For example, Rg = Rf = 1000 gives
                                // 1000 / 0.75 = 1333.3.
                                Rs = Rg / (1.0 - Rf / (2.0 * (Rf + Rg)));
                                temp2 = ((Rg) / (Rg + Rf));
                                temp1 = temp2;
                                if (AutoOffset)
                                {
                                    // The centring offset is (vmid - VOCM * beta) / (1 - beta)
                                    // with beta = Rg / (Rg + Rf). For example, vmid 0, VOCM 2.5
                                    // and beta 0.5 give -2.5. Both wires receive it.
                                    vin = (vmid - (OutputVOCM * temp2)) / (1.0 - temp2);
                                    _negativeVSDC = vin;
                                    _positiveVSDC = vin;
                                }
                                else if (OrigPosVSDC != "" && OrigNegVSDC != "" && PreviousAutoOffsetState == "PREV")
                                {
                                    // The offsets saved while AutoOffset was off are restored
                                    // once, and the state is cleared so later passes leave them
                                    // alone.
                                    _positiveVSDC = double.Parse(OrigPosVSDC);
                                    _negativeVSDC = double.Parse(OrigNegVSDC);
                                    PreviousAutoOffsetState = "";
                                }
                                // vpBest is computed even without AutoOffset, because AutoAlign
                                // steps toward it.
                                vpBest = (vmid - (OutputVOCM * temp2)) / (1.0 - temp2);
                            }

                            if (SelectedPart.PartType == "2")
                            {
                                // Type "2" derives the gain from the load-based RgT and Rg, with
                                // the input fixed at 5000 Ω.
                                Rs = 5.0 * 1000;
                                // The gain at Rg 0. With no load, RgT 1E+11 gives 352.5 / 35.5 =
                                // 9.93.
                                double MAXGAIN = ((2.35 * (150 * RgT / (150 + RgT))) / 35.5);

                                // A gain change solves for Rg and snaps it to the tag's own series
                                // value, then recomputes the gain that value gives. For example,
                                // with no load, target 5 gives Rg 35.0, snapped to 34.8 under E96,
                                // and a gain of 352.5 / 70.3 = 5.01.
                                if (TriggerElement == "TargetGain")
                                {
                                    Rg = ((2.35 * (150 * RgT / (150 + RgT))) / _targetGain) - 35.5;
                                    // An Rg below 1 only sets the scroll tag to 1; Rg keeps the
                                    // computed value.
                                    if (Rg < 1) { RgScrollTag = 1; }
                                    else
                                    {
                                        RgScrollTag = GetScrollTag(Rg);
                                        Rg = GetScrollValue(Rg, GetScrollTag(Rg), false);

                                    }
                                    _targetGain = (2.35 * (150 * RgT / (150 + RgT)) / (Rg + 35.5));
                                }
                                else if (TriggerElement == "MidRG")
                                {
                                    // An Rg change computes the gain from Rg, capped at MAXGAIN,
                                    // then snaps Rg to the nearest series value.
                                    _targetGain = (2.35 * (150 * RgT / (150 + RgT)) / (Rg + 35.5));
                                    if (_targetGain > MAXGAIN) _targetGain = MAXGAIN;
                                    if (Rg > 0) Rg = GetScrollValue(Rg, GetScrollTag(Rg), true);
                                    else Rg = 0;
                                }
                                else
                                {
                                    // Other triggers re-derive Rg from the target. Values from
                                    // 0.99 to 1 become 1, values below 0.99 become 0, and larger
                                    // values are snapped. If the recomputed gain exceeds the
                                    // maximum, Rg drops to 0.
                                    Rg = ((2.35 * (150 * RgT / (150 + RgT))) / _targetGain) - 35.5;
                                    if (Rg > .99 && Rg < 1) { Rg = 1; RgScrollTag = 1; }
                                    else if (Rg < .99) { Rg = 0; RgScrollTag = 0; }
                                    else Rg = GetScrollValue(Rg, GetScrollTag(Rg), true);
                                    _targetGain = (2.35 * (150 * RgT / (150 + RgT)) / (Rg + 35.5));
                                    if (_targetGain > MAXGAIN) { _targetGain = MAXGAIN; Rg = 0; RgScrollTag = 0; }
                                }

                                // Type "2" centres both offsets at vmid directly, with no feedback
                                // correction.
                                if (AutoOffset)
                                {
                                    vin = vmid;
                                    _negativeVSDC = vin;
                                    _positiveVSDC = vin;
                                }
                                else if (OrigPosVSDC != "" && OrigNegVSDC != "" && PreviousAutoOffsetState == "PREV")
                                {
                                    _positiveVSDC = double.Parse(OrigPosVSDC);
                                    _negativeVSDC = double.Parse(OrigNegVSDC);
                                    PreviousAutoOffsetState = "";
                                }

                                vpBest = vmid;
                            }

                            // While tracking is on, the negative wire copies the positive
                            // amplitude and offset. When tracking is off, a held snapshot is
                            // restored once and then cleared.
                            if (InputTracking)
                            {
                                _negativeVSPP = _positiveVSPP;
                                _negativeVSDC = _positiveVSDC;
                            }
                            else if (_trackingNegativeVSPP != "" && _trackingNegativeVSDC != "")
                            {
                                _negativeVSPP = double.Parse(_trackingNegativeVSPP);
                                _negativeVSDC = double.Parse(_trackingNegativeVSDC);
                                _trackingNegativeVSPP = "";
                                _trackingNegativeVSDC = "";
                            }
                        }
                        if (Topology.Terminated == true)
                        {
                            // RgT is determined from the output load; the Rg default scrolling is first pass determined for a 2.35 or 4.7 reference from 150.
                            // When the value is then divided to achieve the target gain, an acceptable Rg value is then updated.
                            // If the Rg value is <1, Rg = 0 and the gain is computed appropriately.
                            // Inputs are then derived from these settings.

                            if (SelectedPart.PartType == "1" || SelectedPart.PartType.Length > 1)
                            {
                                #region R1PMode
                                int z = (IncludeTerminationResistors == true) ? 1 : 0;

                                // The six-pass terminator solve uses the local Rg and Rf and
                                // starts from the Rthevenin field's previous value. For example,
                                // Rg = Rf = 1000 with a 50 Ω source gives Rs 1333.3, terminator
                                // 51.9, Rthevenin 25.5 and Vthevenin 0.509. RF then becomes 2014
                                // for gain 1 on type "1", and the next pass uses it.
                                for (int loopi = 0; loopi < 6; loopi++)
                                {
                                    temp2 = Rg / (Rg + Rf);
                                    temp1 = (Rg + Rthevenin) / (Rg + Rthevenin + Rf);
                                    Rs = Rg * (temp2 + temp1) / temp2 / (temp1 + 1);
                                    if (Rs > PositiveSourceRes)
                                    {
                                        SourceRTP = Math.Round(1.0 / (1.0 / PositiveSourceRes - 1.0 / (Rs + 0.0000000001)), 1);
                                    }
                                    else
                                    {
                                        SourceRTP = Rsmax;
                                    }
                                    Rthevenin = 1.0 / (1.0 / SourceRTP + 1.0 / PositiveSourceRes);
                                    Vthevenin = (SourceRTP) / (SourceRTP + PositiveSourceRes);
                                    if (SelectedPart.PartType == "1")
                                    {
                                        Rf = Math.Round(TargetGain * (Rg + Rthevenin) / Vthevenin, 0);
                                    }
                                }
                                _negativeSourceRes = (AltTerm == true) ? Math.Round(Rthevenin, 1) : _positiveSourceRes;
                                // The centring offset is referred back through Vthevenin, so the
                                // source is set higher to make up for the divider.
                                vpBest = ((vmid * (Rg + Rthevenin + Rf) / Rf) - ((OutputVOCM) * (Rg + Rthevenin) / Rf)) / Vthevenin;

                                if (AutoOffset == true)
                                {
                                    beta = (Rg + Rthevenin) / (Rg + Rthevenin + Rf);
                                    vin = (vmid / (1.0 - beta) - beta / (1.0 - beta) * OutputVOCM) / Vthevenin;
                                    vin = ((vmid * (Rg + Rthevenin + Rf) / Rf) - ((OutputVOCM) * (Rg + Rthevenin) / Rf)) / Vthevenin;

                                    _positiveVSDC = vin;
                                    _negativeVSDC = (AltTerm == true) ? (vin * Vthevenin) : (vin);
                                }
                                else if (OrigPosVSDC != "" && OrigNegVSDC != "" && PreviousAutoOffsetState == "PREV")
                                {
                                    _positiveVSDC = double.Parse(OrigPosVSDC);
                                    _negativeVSDC = double.Parse(OrigNegVSDC);
                                    PreviousAutoOffsetState = "";
                                }

                                if (InputTracking == true)
                                {
                                    // With tracking and no AutoOffset, the negative offset follows
                                    // the positive one, scaled by Vthevenin under AltTerm.
                                    if (AutoOffset == false) _negativeVSDC = (AltTerm == true) ? (_positiveVSDC * Vthevenin) : (_positiveVSDC);
                                }
                                else
                                {
                                    if (_trackingNegativeVSPP != "" && _trackingNegativeVSDC != "")
                                    {
                                        _negativeVSPP = double.Parse(_trackingNegativeVSPP);
                                        _negativeVSDC = double.Parse(_trackingNegativeVSDC);
                                        _trackingNegativeVSPP = "";
                                        _trackingNegativeVSDC = "";
                                    }
                                    // A manual negative offset saved by the NegativeVSDC setter is
                                    // restored. Under AltTerm the divider factor divided out when
                                    // saving is multiplied back in.
                                    if (AutoOffset == false && _allOffNegVSDC != "")
                                    {
                                        if (AltTerm == true)
                                        {
                                            _negativeVSDC = double.Parse(_allOffNegVSDC) * Vthevenin;
                                        }
                                        else
                                        {
                                            _negativeVSDC = double.Parse(_allOffNegVSDC);
                                        }
                                    }
                                }
                                #endregion
                            }

                            if (SelectedPart.PartType == "2")
                            {
                                #region V2Mode
                                // For terminated type "2", the terminator is snapped to its tag's
                                // own series value. That snapped value then feeds the divider.
                                Rs = 5.0 * 1000;
                                double MAXGAIN = ((2.35 * (150 * RgT / (150 + RgT))) / 35.5);
                                SourceRTP = Math.Round(1.0 / (1.0 / PositiveSourceRes - 1.0 / (Rs + 0.0000000001)), 1);
                                SourceRTP = GetScrollValue(SourceRTP, GetScrollTag(SourceRTP), false);

                                Rthevenin = 1.0 / (1.0 / SourceRTP + 1.0 / PositiveSourceRes);
                                double RsParallel = 1.0 / (1.0 / Rs + 1.0 / SourceRTP);
                                Vthevenin = RsParallel / (PositiveSourceRes + RsParallel);

                                // At this point the thevenized Rg value is calculated, and becomes the rule-set for the following settings when target gain is the trigger
                                if (TriggerElement == "TargetGain")
                                {
                                    // The target is divided by Vthevenin before solving for Rg.
                                    // For example, Vthevenin 0.5 and target 2.5 solve for 5,
                                    // giving Rg 34.8 and a final gain of 0.5 * 5.01 = 2.51.
                                    Rg = ((2.35 * (150 * RgT / (150 + RgT))) / (_targetGain / Vthevenin)) - 35.5;
                                    if (Rg < 1) { RgScrollTag = 1; }
                                    else
                                    {
                                        RgScrollTag = GetScrollTag(Rg);
                                        Rg = GetScrollValue(Rg, GetScrollTag(Rg), false);
                                    }
                                    _targetGain = Vthevenin * 4.7 / 2.0 * (150 * RgT / (150 + RgT)) / (Rg + 35.5);
                                }
                                else if (TriggerElement == "MidRG")
                                {
                                    _targetGain = Vthevenin * 4.7 / 2.0 * (150 * RgT / (150 + RgT)) / (Rg + 35.5);
                                    if (_targetGain / Vthevenin > MAXGAIN) _targetGain = MAXGAIN * Vthevenin;
                                    if (Rg > 0) Rg = GetScrollValue(Rg, GetScrollTag(Rg), true);
                                    else Rg = 0;
                                }
                                else
                                {
                                    // The target is first divided by Vthevenin, and the final gain
                                    // multiplies it back in. The cap also applies to the undivided
                                    // value.
                                    _targetGain = _targetGain / Vthevenin;
                                    Rg = ((2.35 * (150 * RgT / (150 + RgT))) / (_targetGain / 1)) - 35.5;
                                    if (Rg > .99 && Rg < 1) { Rg = 1; RgScrollTag = 1; }
                                    else if (Rg < .99) { Rg = 0; RgScrollTag = 0; }
                                    else Rg = GetScrollValue(Rg, GetScrollTag(Rg), true);
                                    _targetGain = Vthevenin * 4.7 / 2.0 * (150 * RgT / (150 + RgT)) / (Rg + 35.5);
                                    if (_targetGain / Vthevenin > MAXGAIN) { _targetGain = MAXGAIN * Vthevenin; Rg = 0; RgScrollTag = 0; }
                                }

                                // Under AltTerm the negative source resistance equals Rthevenin
                                // without rounding, unlike the type "1" path.
                                _negativeSourceRes = (AltTerm == true) ? Rthevenin : _positiveSourceRes;
                                vpBest = vmid / Vthevenin;

                                if (AutoOffset == true)
                                {
                                    vin = vmid / Vthevenin;
                                    _positiveVSDC = (vin);
                                    _negativeVSDC = _positiveVSDC;
                                    if (AltTerm == true) _negativeVSDC = _positiveVSDC * Vthevenin;
                                }
                                else if (OrigPosVSDC != "" && OrigNegVSDC != "" && PreviousAutoOffsetState == "PREV")
                                {
                                    _positiveVSDC = double.Parse(OrigPosVSDC);
                                    _negativeVSDC = double.Parse(OrigNegVSDC);
                                    PreviousAutoOffsetState = "";
                                }
                                #endregion
                            }
                        }

                        break;
                    case TopologyType.Differential:
                        if (Topology.Terminated == false)
                        {
                            // An unterminated differential source has no divider, and its input
                            // resistance is taken as Rg.
                            Vthevenin = 1.0;
                            Rthevenin = 0;
                            SourceRTP = Rsmax;
                            Rs = Rg;
                            temp2 = ((Rg) / (Rg + Rf));
                            temp1 = temp2;

                            if (SelectedPart.PartType == "1" || SelectedPart.PartType.Length > 1)
                            {
                                Rs = Rg;
                                if (AutoOffset)
                                {
                                    // This is algebraically the same centring offset as the
                                    // single-ended case: (vmid - beta * VOCM) / (1 - beta).
                                    vin = vmid / (1.0 - temp2) - temp2 / (1.0 - temp2) * OutputVOCM;
                                    _negativeVSDC = vin;
                                    _positiveVSDC = _negativeVSDC;
                                }
                                else if (OrigPosVSDC != "" && OrigNegVSDC != "" && PreviousAutoOffsetState == "PREV")
                                {
                                    _positiveVSDC = double.Parse(OrigPosVSDC);
                                    _negativeVSDC = double.Parse(OrigNegVSDC);
                                    PreviousAutoOffsetState = "";
                                }
                                vpBest = vmid / (1.0 - temp2) - temp2 / (1.0 - temp2) * OutputVOCM;
                            }

                            if (SelectedPart.PartType == "2")
                            {
                                Rs = 5.0 * 1000;
                                // The differential type "2" formulas use 4.7 in place of 2.35, so
                                // with no load the maximum gain is 705 / 35.5 = 19.86.
                                double MAXGAIN = ((4.7 * (150 * RgT / (150 + RgT))) / 35.5);

                                if (TriggerElement == "TargetGain")
                                {
                                    Rg = ((4.7 * (150 * RgT / (150 + RgT))) / _targetGain) - 35.5;
                                    if (Rg < 1) { RgScrollTag = 1; }
                                    else
                                    {
                                        RgScrollTag = GetScrollTag(Rg);
                                        Rg = GetScrollValue(Rg, GetScrollTag(Rg), false);

                                    }
                                    _targetGain = (4.7 * (150 * RgT / (150 + RgT)) / (Rg + 35.5));
                                }
                                else if (TriggerElement == "MidRG")
                                {
                                    _targetGain = (4.7 * (150 * RgT / (150 + RgT)) / (Rg + 35.5));
                                    if (_targetGain / Vthevenin > MAXGAIN) _targetGain = MAXGAIN * Vthevenin;
                                    if (Rg > 0) Rg = GetScrollValue(Rg, GetScrollTag(Rg), true);
                                    else Rg = 0;
                                }
                                else
                                {
                                    Rg = ((4.7 * (150 * RgT / (150 + RgT))) / _targetGain) - 35.5;
                                    if (Rg > .99 && Rg < 1) { Rg = 1; RgScrollTag = 1; }
                                    else if (Rg < .99) { Rg = 0; RgScrollTag = 0; }
                                    else Rg = GetScrollValue(Rg, GetScrollTag(Rg), true);
                                    _targetGain = (4.7 * (150 * RgT / (150 + RgT)) / (Rg + 35.5));
                                    if (_targetGain > MAXGAIN) { _targetGain = MAXGAIN; Rg = 0; RgScrollTag = 0; }
                                }

                                if (AutoOffset == true)
                                {
                                    vin = vmid;
                                    _negativeVSDC = vin;
                                    _positiveVSDC = vin;
                                }
                                else if (OrigPosVSDC != "" && OrigNegVSDC != "" && PreviousAutoOffsetState == "PREV")
                                {
                                    _positiveVSDC = double.Parse(OrigPosVSDC);
                                    _negativeVSDC = double.Parse(OrigNegVSDC);
                                    PreviousAutoOffsetState = "";
                                }

                                temp1 = 0;
                                temp2 = Math.Floor(10 * 0.5 + 0.5) / 10;
                                vpBest = vmid;
                            }

                            // The same tracking rules as single-ended. In addition, a saved manual
                            // negative offset is restored when AutoOffset is off, and the negative
                            // offset follows the positive one when AutoOffset is on.
                            if (InputTracking == true)
                            {
                                _negativeVSPP = _positiveVSPP;
                                _negativeVSDC = _positiveVSDC;
                            }
                            else
                            {
                                if (_trackingNegativeVSPP != "" && _trackingNegativeVSDC != "")
                                {
                                    _negativeVSPP = double.Parse(_trackingNegativeVSPP);
                                    _negativeVSDC = double.Parse(_trackingNegativeVSDC);
                                    _trackingNegativeVSPP = "";
                                    _trackingNegativeVSDC = "";
                                }
                                if (AutoOffset == false && _allOffNegVSDC != "")
                                {
                                    _negativeVSDC = double.Parse(_allOffNegVSDC);
                                }
                                if (AutoOffset == true)
                                {
                                    _negativeVSDC = _positiveVSDC;
                                }
                            }
                        }

                        if (Topology.Terminated == true)
                        {
                            // The differential terminator is solved in one pass from neutral
                            // starting values, with the input taken as Rg. For example, Rg 1000
                            // and a 50 Ω source give a terminator of 52.6, Rthevenin 25.6 and
                            // Vthevenin 0.513.
                            Rthevenin = 0;
                            Vthevenin = 1.0;
                            SourceRTP = Rsmax;

                            if (SelectedPart.PartType == "1" || SelectedPart.PartType.Length > 1)
                            {
                                #region R1PMode
                                Rs = Rg;
                                temp2 = (Rg + Rthevenin) / (Rg + Rthevenin + Rf);
                                temp1 = temp2;
                                if (Rs > PositiveSourceRes)
                                {
                                    SourceRTP = Math.Round(1.0 / (1.0 / PositiveSourceRes - 1.0 / Rs), 1);
                                }
                                else
                                {
                                    SourceRTP = Rsmax;
                                }
                                Rthevenin = 1.0 / (1.0 / SourceRTP + 1.0 / PositiveSourceRes);
                                Vthevenin = (SourceRTP) / (SourceRTP + PositiveSourceRes);
                                if (SelectedPart.PartType == "1")
                                {
                                    Rf = Math.Round(TargetGain * (Rg + Rthevenin) / Vthevenin, 0);
                                }

                                // idx is the feedback fraction with the Thevenin resistance
                                // included. vpBest uses it and refers the result back through
                                // Vthevenin.
                                double idx = (Rg + Rthevenin) / (Rg + Rthevenin + Rf);
                                vpBest = (vmid / (1.0 - idx) - idx / (1.0 - idx) * OutputVOCM) / Vthevenin;

                                if (AutoOffset == true)
                                {
                                    temp2 = ((Rg + Rthevenin) / (Rg + Rthevenin + Rf));
                                    temp1 = temp2;
                                    vin = (vmid / (1.0 - temp2) - temp2 / (1.0 - temp2) * (OutputVOCM));
                                    // Both offsets become the centring value divided by Vthevenin.
                                    _negativeVSDC = (vin / Vthevenin);
                                    _positiveVSDC = _negativeVSDC;
                                }
                                else if (OrigPosVSDC != "" && OrigNegVSDC != "" && PreviousAutoOffsetState == "PREV")
                                {
                                    _positiveVSDC = double.Parse(OrigPosVSDC);
                                    _negativeVSDC = double.Parse(OrigNegVSDC);
                                    PreviousAutoOffsetState = "";
                                }
                                #endregion
                            }

                            if (SelectedPart.PartType == "2")
                            {
                                #region V2Mode
                                Rs = 5.0 * 1000;
                                double MAXGAIN = ((4.7 * (150 * RgT / (150 + RgT))) / 35.5);
                                SourceRTP = Math.Round(1.0 / (1.0 / PositiveSourceRes - 1.0 / (Rs + 0.0000000001)), 1);
                                SourceRTP = GetScrollValue(SourceRTP, GetScrollTag(SourceRTP), false);

                                // The differential type "2" path combines the terminator with the
                                // 5000 Ω input, matching UpdateResistanceAndVoltageValues. For
                                // example, a 50 Ω source gives Vthevenin 0.4975.
                                Rthevenin = 1.0 / (1.0 / SourceRTP + 1.0 / Rs);
                                Vthevenin = Rthevenin / (SourceRTP + Rthevenin);

                                if (TriggerElement == "TargetGain")
                                {
                                    Rg = ((4.7 * (150 * RgT / (150 + RgT))) / (_targetGain / Vthevenin)) - 35.5;
                                    if (Rg < 1) { RgScrollTag = 1; }
                                    else
                                    {
                                        RgScrollTag = GetScrollTag(Rg);
                                        Rg = GetScrollValue(Rg, GetScrollTag(Rg), false);
                                    }
                                    _targetGain = (Vthevenin * 4.7 * (150 * RgT / (150 + RgT)) / (Rg + 35.5));
                                }
                                else if (TriggerElement == "MidRG")
                                {
                                    _targetGain = (Vthevenin * 4.7 * (150 * RgT / (150 + RgT)) / (Rg + 35.5));
                                    if (_targetGain / Vthevenin > MAXGAIN) _targetGain = MAXGAIN * Vthevenin;
                                    if (Rg > 0) Rg = GetScrollValue(Rg, GetScrollTag(Rg), true);
                                    else Rg = 0;
                                }
                                else
                                {
                                    Rg = ((4.7 * (150 * RgT / (150 + RgT))) / (_targetGain / Vthevenin)) - 35.5;
                                    if (Rg > .99 && Rg < 1) { Rg = 1; RgScrollTag = 1; }
                                    else if (Rg < .99) { Rg = 0; RgScrollTag = 0; }
                                    else Rg = GetScrollValue(Rg, GetScrollTag(Rg), true);
                                    _targetGain = (Vthevenin * 4.7 * (150 * RgT / (150 + RgT)) / (Rg + 35.5));
                                    if (_targetGain / Vthevenin > MAXGAIN) { _targetGain = MAXGAIN * Vthevenin; Rg = 0; RgScrollTag = 0; }
                                }

                                if (AutoOffset == true)
                                {
                                    vin = vmid / Vthevenin;
                                    _negativeVSDC = (vin);
                                    _positiveVSDC = _negativeVSDC;
                                }
                                else if (OrigPosVSDC != "" && OrigNegVSDC != "" && PreviousAutoOffsetState == "PREV")
                                {
                                    _positiveVSDC = double.Parse(OrigPosVSDC);
                                    _negativeVSDC = double.Parse(OrigNegVSDC);
                                    PreviousAutoOffsetState = "";
                                }
                                vpBest = vmid / Vthevenin;
                                #endregion
                            }

                            // The same tracking and restore rules as the unterminated differential
                            // case.
                            if (InputTracking == true)
                            {
                                _negativeVSPP = _positiveVSPP;
                                _negativeVSDC = _positiveVSDC;
                            }
                            else
                            {
                                if (_trackingNegativeVSPP != "" && _trackingNegativeVSDC != "")
                                {
                                    _negativeVSPP = double.Parse(_trackingNegativeVSPP);
                                    _negativeVSDC = double.Parse(_trackingNegativeVSDC);
                                    _trackingNegativeVSPP = "";
                                    _trackingNegativeVSDC = "";
                                }
                                if (AutoOffset == false && _allOffNegVSDC != "")
                                {
                                    _negativeVSDC = double.Parse(_allOffNegVSDC);
                                }
                                if (AutoOffset == true)
                                {
                                    _negativeVSDC = _positiveVSDC;
                                }
                            }
                        }
                        break;
                }

                // Manual offsets are saved each pass as default-format strings, so turning
                // AutoOffset off later can bring them back.
                if (AutoOffset == false)
                {
                    if (OrigPosVSDC.Equals(PositiveVSDC.ToString()) == false) OrigPosVSDC = PositiveVSDC.ToString();
                    if (OrigNegVSDC.Equals(NegativeVSDC.ToString()) == false) OrigNegVSDC = NegativeVSDC.ToString();
                }

                // The reported input resistance is Rs in parallel with the terminator. For
                // example, 1333.3 and 51.9 give 49.96. With no terminator (Rsmax), the result is
                // Rs itself.
                Rs = 1.0 / (1.0 / Rs + 1.0 / SourceRTP);
                InputRes = Rs;

                // A terminator of zero or less is mapped to the no-termination value, and
                // SourceRTN mirrors SourceRTP.
                if (SourceRTP == Rsmax || SourceRTP <= 0)
                {
                    SourceRTP = Rsmax;
                }
                SourceRTN = SourceRTP;

                if (SelectedPart.PartType != "1") { _midRG = Rg; }
                // The actual gain per type: type "1" is RF / (Rg + Rthevenin) * Vthevenin, type
                // "2" keeps the solved target, and other types use the external plus internal Rg.
                switch (SelectedPart.PartType)
                {
                    case "1":
                        _actualGain = Rf / (Rg + Rthevenin) * Vthevenin;
                        _outputRF = Rf;
                        break;
                    case "2":
                        _actualGain = _targetGain;
                        break;
                    default:
                        _actualGain = Rfx / (Rgx + RgInt + Rthevenin) * Vthevenin;
                        break;
                }

                // For type "2", RF is stored as the clamped gain times the final Rg.
                if (SelectedPart.PartType == "2") { _outputRF = Gain * Rg; }
            }
        }

        /// <summary>
        /// Folds the divider factor into, or out of, the negative offset for single-ended sources
        /// as termination and AltTerm change, recording the state in _previousNegSourceResStatus.
        /// For example, with Vthevenin 0.5, -1 V becomes -0.5 when AltTerm goes on. When it goes
        /// off, the status is not INIT, so -0.5 / 0.5 restores -1 and the status becomes
        /// UNTHEVENIZED.
        /// </summary>
        private void UpdateNegativeSourceValues()
        {
            if (SelectedPart != null)
            {
                if (Topology.Topology.Equals(TopologyType.SingleEnded))
                {
                    // Terminated with AltTerm: the factor is multiplied in and the status becomes
                    // THEVENIZED.
                    if (Topology.Terminated.Equals(true) && _altTerm.Equals(true))
                    {
                        _negativeVSDC *= Vthevenin;
                        _previousNegSourceResStatus = "THEVENIZED";
                    }
                }
                if (Topology.Topology.Equals(TopologyType.SingleEnded))
                {
                    if (Topology.Terminated.Equals(true) && _altTerm.Equals(false))
                    {
                        // Terminated without AltTerm: an INIT offset is left as it is; any other
                        // status divides the factor out.
                        if (_previousNegSourceResStatus == "INIT")
                        {
                            _negativeVSDC /= 1.0;
                            _previousNegSourceResStatus = "INIT";
                        }
                        else
                        {
                            _negativeVSDC /= Vthevenin;
                            _previousNegSourceResStatus = "UNTHEVENIZED";
                        }
                    }
                }
                if (Topology.Topology.Equals(TopologyType.SingleEnded))
                {
                    if (Topology.Terminated.Equals(false))
                    {
                        // Unterminated: a THEVENIZED offset has the factor divided out, and every
                        // path ends at INIT.
                        if (_previousNegSourceResStatus == "THEVENIZED")
                        {
                            _negativeVSDC /= Vthevenin;
                        }
                        else
                        {
                            _negativeVSDC /= 1.0;
                        }
                        _previousNegSourceResStatus = "INIT";
                    }
                }
            }
        }

        private bool _doAltNCommand;
        /// <summary>
        /// Only stores the flag and notifies listeners.
        /// </summary>
        public bool DoAltNCommand
        {
            get { return _doAltNCommand; }
            set
            {
                _doAltNCommand = value;
                Messenger.Default.Send(new NotificationMessage<Physics>(this, "DoAltNCommand"));
            }
        }

        private bool _inAutoAlign;
        /// <summary>
        /// True for the whole AutoAlign run. UpdateSourceValues then enforces the supply span and
        /// VOCM range, and Recalculate adds the AutoAlign flag to its message.
        /// </summary>
        public bool InAutoAlign
        {
            get { return _inAutoAlign; }
            set { _inAutoAlign = value; }
        }

        /// <summary>
        /// Searches for settings that just avoid clipping. Each step awaits a short delay so the UI
        /// can update, then recalculates. It first fixes input clipping under pre-termination AC,
        /// then re-centres VOCM and the DC offsets, then grows and shrinks the amplitude until
        /// clipping just stops. It is async void, so the caller cannot await it; the "AlignDone"
        /// message marks the end.
        /// </summary>
        public async void AutoAlign()
        { 
            // Set first so every recalculation during the run uses the auto-align supply and VOCM
            // rules.
            InAutoAlign = true;
            int z = 0;
            double VinMin = OutputVEE + (SelectedPart != null ? (SelectedPart.InputRangeVpVnVee) : 0);
            double vocm = OutputVOCM;
            // The positive pin at the negative crest, read once before any change.
            double VStartUp = Vp[WAVEPEAK2];
            double stepCount = 0;

            // While the captured value lies below the input minimum, VEE is lowered by 0.1 through
            // its setter, which recalculates each step. Because the reading is not refreshed, the
            // loop ends once the minimum has dropped to it. A non-zero z then skips the centring
            // phase.
            if (Topology.Coupling == CouplingType.ACPreTermination && VStartUp < VinMin)    // addition of ac clipping functionality to trigger the minimums appropriately
            {
                z = 1;
                while (VStartUp < VinMin)
                {
                    OutputVEE -= 0.1;
                    z++;
                    VinMin = OutputVEE + (SelectedPart != null ? (SelectedPart.InputRangeVpVnVee) : 0);
                    await System.Threading.Tasks.Task.Delay(5);
                }
            }

            stepCount = 0;
            int n = 0;
            double AmpP = PositiveVSPP;
            double AmpN = Topology.Topology == TopologyType.Differential ? NegativeVSPP : 0;
            // Centring runs only when something clips.
            if (IsInputClipped || IsOutputClipped)
            {
                if (AmpP > 0 || AmpN >= 0)
                {
                    if (z == 0)
                    {
                        // v1 is the middle of the output swing, and VOCM moves toward it in up to
                        // 20 equal steps. For example, VOCM 2.5 toward 0 gives a difference of
                        // -2.5 and a step count of 2.5. That becomes two steps of -1.25.
                        double v1 = (OutputVCC + OutputVEE - (SelectedPart != null ? (SelectedPart.OutputRangeVoutPVoutNVcc) : 0) + (SelectedPart != null ? (SelectedPart.OutputRangeVoutPVoutNVee) : 0)) / 2;
                        double vdelta = v1 - vocm;
                        stepCount = (vdelta / 20) < .1 ? Math.Abs(v1 - vocm) : 20;
                        n = stepCount < 1 ? 1 : stepCount > 20 ? 20 : (int)stepCount;
                        vdelta /= n;
                        for (int loopi = 1; loopi <= n; loopi++)
                        {
                            _outputVOCM = _outputVOCM + vdelta;
                            await Task.Delay(1);
                            Recalculate("AutoAlign");
                        }

                        // Under direct coupling, both offsets move toward vpBest in steps of about
                        // 0.1, at most 200. For example, a distance of 1.05 gives 10 steps of
                        // 0.105.
                        if (Topology.Coupling == CouplingType.Direct)
                        {
                            double vp = PositiveVSDC;
                            double vn = NegativeVSDC;
                            double vpdelta = vpBest - vp;
                            double vndelta = vpBest - vn;
                            vdelta = Math.Abs(vpdelta) >= Math.Abs(vndelta) ? Math.Abs(vpdelta) : Math.Abs(vndelta);
                            stepCount = (vdelta) < .1 ? 1 : Math.Min((int)(vdelta / .1), 200);
                            vpdelta /= stepCount;
                            vndelta /= stepCount;
                            n = stepCount < 1 ? 1 : stepCount > 200 ? 200 : (int)stepCount;
                            for (int loopi = 1; loopi <= n; loopi++)
                            {
                                await Task.Delay(1);
                                // Each pass applies the current values before adding the step, so
                                // the first recalculation uses the starting offsets. A manual
                                // negative offset is recorded as it moves.
                                _positiveVSDC = vp;
                                _negativeVSDC = vn;
                                if ((AutoOffset == false && InputTracking == false)) { _allOffNegVSDC = vn.ToString(); }
                                Recalculate("AutoAlign");
                                vp += vpdelta;
                                vn += vndelta;
                                // An offset outside the same bounds CheckWarning uses advances the
                                // counter an extra step, which ends the loop sooner.
                                if (vp > OutputVCC + (Math.Abs(OutputVCC) + Math.Abs(OutputVEE)) / 2.0
                                    || vp < OutputVEE - (Math.Abs(OutputVCC) + Math.Abs(OutputVEE)) / 2.0) loopi++;
                                if (vn > OutputVCC + (Math.Abs(OutputVCC) + Math.Abs(OutputVEE)) / 2.0
                                    || vn < OutputVEE - (Math.Abs(OutputVCC) + Math.Abs(OutputVEE)) / 2.0) loopi++;
                            }
                        }
                    }
                }
            }

            //handle small limit error
            z = 0;
            // Amplitudes start at 0.01 when zero. A single-ended source keeps AmpN at 0, so
            // multiplying never changes it.
            AmpP = (AmpP <= 0) ? .01 : AmpP;
            AmpN = Topology.Topology == TopologyType.Differential ? ((AmpN <= 0) ? .01 : AmpN) : 0;
            // Grows the amplitude by 5% per pass until something clips, the amplitude passes 1.9
            // times the supply span, or 200 passes run. For example, a 10 V span stops at 19.
            do
            {
                z++;
                AmpP *= 1.05;
                AmpN *= 1.05;
                _positiveVSPP = AmpP;
                if (Topology.Topology == TopologyType.Differential) { _negativeVSPP = AmpN; }
                await Task.Delay(1);
                Recalculate("AutoAlign");
            } while (!IsInputClipped && !IsOutputClipped && AmpP <= 1.9 * (OutputVCC - OutputVEE) && AmpN <= 1.9 * (OutputVCC - OutputVEE) && z < 200);
            // The growth pass count is kept so the later loops share one overall pass budget.
            int risePasses = z;     //safety value to exit

            z = 0;
            AmpN = Topology.Topology == TopologyType.Differential ? AmpN : 0;
            // Shrinks by 5% per pass until nothing clips or both amplitudes reach 0.01, within 250
            // passes counted together with the growth passes.
            do
            {
                z++;
                AmpP *= .95;
                AmpN *= .95;
                _positiveVSPP = AmpP;
                if (Topology.Topology == TopologyType.Differential) { _negativeVSPP = AmpN; }
                await Task.Delay(1);
                Recalculate("AutoAlign");
                if ((!IsInputClipped && !IsOutputClipped) || (AmpP <= .01 && AmpN <= .01)) break;
            } while ((z + risePasses) < 250);

            //if one pass limited error, go up a bit
            AmpN = Topology.Topology == TopologyType.Differential ? AmpN : 0;
            // Grows by 1% per pass and breaks once it clips or exceeds the limit. If both
            // amplitudes are at most 0.01, it keeps going until the combined count reaches 300.
            while (true)
            {
                z++;
                AmpP *= 1.01;
                AmpN *= 1.01;
                _positiveVSPP = AmpP;
                if (Topology.Topology == TopologyType.Differential) { _negativeVSPP = AmpN; }
                await Task.Delay(1);
                Recalculate("AutoAlign");
                if (!(!IsInputClipped && !IsOutputClipped && AmpP <= 1.9 * (OutputVCC - OutputVEE) && AmpN <= 1.9 * (OutputVCC - OutputVEE)) && (!(AmpP <= .01 && AmpN <= .01) || (z + risePasses) >= 300)) break;
            }

            //back down a little to eliminate weird limiting
            z = 0;
            AmpN = Topology.Topology == TopologyType.Differential ? AmpN : 0;
            // Backs off by 0.5% per pass, with a 5 ms delay, until clipping stops or the 250-pass
            // budget is used.
            do
            {
                z++;
                AmpP *= .995;
                AmpN *= .995;
                _positiveVSPP = AmpP;
                if (Topology.Topology == TopologyType.Differential) { _negativeVSPP = AmpN; }
                await Task.Delay(5);
                Recalculate("AutoAlign");
                if (((!IsInputClipped && !IsOutputClipped) || (AmpP < .05 && AmpN < 0))) break;
            } while ((z + risePasses < 250));

            // Listeners are told the search finished before the flag clears, so they still see
            // InAutoAlign as true when the message arrives.
            Messenger.Default.Send(new NotificationMessage<Physics>(this, "AlignDone"));
            InAutoAlign = false;
        }

        private string _partsGainValue;
        /// <summary>
        /// Used as the trigger name when SpecialPartsSelectedValue changes. A name containing
        /// "GainsSelection" keeps the gain list, and it must not be null while a part is selected.
        /// </summary>
        public string PartsGainValue
        {
            get { return _partsGainValue; }
            set
            {
                _partsGainValue = value;
            }
        }

        private string _specialPartsSelectedValue;
        /// <summary>
        /// The value must parse as a number, or double.Parse throws. It is written to both gain
        /// backing fields, which skips the TargetGain setter's positive-gain guard, then the
        /// recalculation runs.
        /// </summary>
        public string SpecialPartsSelectedValue
        {
            get { return _specialPartsSelectedValue; }
            set
            {
                _specialPartsSelectedValue = value;
                _actualGain = double.Parse(value);
                _targetGain = double.Parse(value);
                Recalculate(PartsGainValue);
            }
        }

        private int _specialPartsSelectedIndex = -1;
        public int SpecialPartsSelectedIndex
        {
            get { return _specialPartsSelectedIndex; }
            set
            {
                _specialPartsSelectedIndex = value;
            }
        }
    }
}
