/*
 * Binds the amplifier canvas's text boxes, step buttons, warning borders and visibility flags to
 * one shared Physics model taken from the service locator. User edits flow from the property
 * setters into Physics as parsed numbers. Physics then broadcasts a NotificationMessage<Physics>,
 * and the handler registered in the constructor adjusts which controls are enabled. For
 * "Recalculate", "GainsSelection" or "AlignDone" notifications the handler also calls
 * SetOutputsFromPhysics, which writes formatted results back while UpdateFromPhysics is true, so
 * the setters that check that flag do not feed those values back into Physics. Step commands
 * record the stepped field in stepElement, TextboxNameOnblur reformats or restores typed text, and
 * the session methods gather and restore string dictionaries across this and other view models
 * through ISessionService.
 */
using DiffAmpCalc.Models;
using DiffAmpCalc.Services;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace DiffAmpCalc.ViewModel
{
    /// <summary>
    /// ViewModelBase's Set helper stores a value and raises PropertyChanged only when the new value
    /// differs, and it returns whether it did; many setters below use that return to skip pushing
    /// unchanged text into Physics.
    /// </summary>
    public class CanvasViewModel : ViewModelBase, ISessionContributor
    {
        /// <summary>
        /// The circuit model that every setter writes to and SetOutputsFromPhysics reads from; the
        /// same instance is shared with the other view models through the service locator.
        /// </summary>
        private Physics _physics;
        private FilterViewModel _filter;
        private NoiseViewModel _noise;
        private GraphViewModel _graph;
        private PartsList _partsList;
        private ISessionService _sessionService;

        /// <summary>
        /// Name of the field a step command is changing, or empty. While it is non-empty,
        /// SetOutputsFromPhysics rewrites the source and VOCM boxes from Physics even when the
        /// notification names them, and the refresh clears it again at its end.
        /// </summary>
        string stepElement = "";
        /// <summary>
        /// True until the first SetOutputsFromPhysics call finishes; during that call every input
        /// box and the temperature and filter boxes are written from Physics once.
        /// </summary>
        private bool firstLoad = true;
        /// <summary>
        /// Set true at the start of SetOutputsFromPhysics and false near its end. Setters that test
        /// it skip writing to Physics, so values just read from Physics are not parsed and written
        /// straight back.
        /// </summary>
        private bool UpdateFromPhysics;
        /// <summary>
        /// Set by the TargetGain setter when the user types a gain for a part of type "2"; while it
        /// is true, refreshes leave TargetGain as typed. Editing MidRG clears it again.
        /// </summary>
        private bool retainLocalGainValue = false;
        private Session _session;

        /// <summary>
        /// Backing text of the input boxes exactly as shown to the user. Some hold values with a
        /// unit prefix that double.TryParse rejects, so each setter parses its own copy and the
        /// refresh compares numerically before overwriting.
        /// </summary>
        private string _outputRF;
        private string _midRG;
        private string _rgTolerance;
        private string _outputVCC;
        private string _outputVEE;
        private string _outputVOCM;
        private string _outputGroundRLP;
        private string _outputGroundRLN;
        private string _outputRDiff;
        private string _outputVRefRLP;
        private string _outputVRefRLN;
        private string _outputVRef;
        private string _actualGain;
        private string _targetGain;
        private string _positiveVSPP;
        private string _positiveVSDC;
        private string _negativeVSPP;
        private string _negativeVSDC;
        private string _inputNoise;
        private string _inputRes;
        private string _positiveSourceRes;
        private string _negativeSourceRes;
        private string _ambientTemperature;
        private string _filter3dBFrequency;
        private string _filterSignalFrequency;
        private string _sourceRTP;
        private string _sourceRTN;
        private string _graphHeight = "";
        private string _graphPosition = "";

        private Visibility _vrefloadviz;
        private Visibility _gndrefloadviz;
        private Visibility _diffloadviz;
        private Visibility _termviz;
        private Visibility _untermviz;
        private Visibility _dcplviz;
        private Visibility _accviz;
        private Visibility _acc2viz;
        private Visibility _singsrcviz;
        private Visibility _diffsrcviz;

        private string _selectedPartId;

        /// <summary>
        /// Wire voltages start as "0.000" so the canvas shows numbers before Physics has produced
        /// any.
        /// </summary>
        private string _positiveWireSourceVPP = "0.000";
        private string _positiveWireSourceVDC = "0.000";
        private string _positiveWireMidVPP = "0.000";
        private string _positiveWireMidVDC = "0.000";
        private string _positiveWireOutputVPP = "0.000";
        private string _positiveWireOutputVDC = "0.000";
        private string _negativeWireSourceVPP = "0.000";
        private string _negativeWireSourceVDC = "0.000";
        private string _negativeWireMidVPP = "0.000";
        private string _negativeWireMidVDC = "0.000";
        private string _negativeWireOutputVPP = "0.000";
        private string _negativeWireOutputVDC = "0.000";

        private Boolean _inputTracking;
        private Boolean _autoOffset;
        private Boolean _enableVDCAndVOCM;
        private Boolean _enableNegativeVsDC;
        private Boolean _enableNegativeVsPP;

        private Visibility _showWiresHideResistors;
        private Visibility _showSmallWiresHideResistors;
        private Visibility _showWiresHideResistorsGain1;
        private Visibility _showWiresHideResistorsGain2;
        private Visibility _showGainDisplay1;
        private Visibility _showGainDisplay2;
        private Visibility _showResistorsHideWires;
        private Visibility _showADA4960;

		/// <summary>
		/// Default captions for the session panel; the constructor reassigns the same strings.
		/// </summary>
		private string _sessionLSDButtonText = "Save";
        private string _sessionLSDText = "Save Session as FileName";
        private string _saveAsFileName = "";
        private string _gainOption1;
        private string _gainOption2;

        private Boolean _warningBorderNoise;
        private Boolean _warningBorderVRef;
        private Boolean _warningBorderRDiff;
        private Boolean _warningBorderRLP;
        private Boolean _warningBorderRLN;
        private Boolean _warningBorderVcc;
        private Boolean _warningBorderVee;
        private Boolean _warningBorderVocm;
        private Boolean _warningBorderOffsetP;
        private Boolean _warningBorderOffsetN;
        private Boolean _warningBorderAmpP;
        private Boolean _warningBorderAmpN;
        private Boolean _warningBorderRsP;
        private Boolean _warningBorderRgText;
        private Boolean _warningBorderGain;

        private Visibility _showInputIsClippedText;
        private Visibility _hideMidWireACVoltages; 
        private Visibility _showOutputIsClippedText;
        private Visibility _hideOutputACVoltages;
        private Visibility _showGainsSelector;
        private Visibility _showGainsInput;

        private string[] _loadGains;
        
        /// <summary>
        /// Replaced by Physics's array on every refresh; SetWarningBorder scans it to light the
        /// input borders.
        /// </summary>
        public WarningType[] WarningArray = new WarningType[] {};

        private int _selectedGainIndex;

        private string _tempPosVSPP = "";
        private string _tempPosVSDC = "";
        private string _tempNegVSPP = "";
        private string _tempNegVSDC = "";

        private string _textboxNameOnblur;

        /// <summary>
        /// These defaults match the position SetOutputsFromPhysics gives the RG box for parts not
        /// of type "2".
        /// </summary>
        private double _rgBoundingBoxLeft = 71;
        private double _rgBoundingBoxTop = 46;

        private Visibility _scrollButtonVisibility;
        private Visibility _sessionVisibility = Visibility.Hidden;
        private Visibility _rgScrollVisibility;
        private Boolean _rgScrollEnabled;
        private Visibility _vsdcScrollButtonVisibility;
        private Visibility _sessionLSDButtonVisibility = Visibility.Hidden;
        private Visibility _sessionCancelButtonVisibility = Visibility.Hidden;

        private Visibility _showAltRGs = Visibility.Hidden;
        private string _altMidRG1 = "";
        private string _altMidRG2 = "";
        private string _altMidRG3 = "";

        /// <summary>
        /// Scroll tags are index positions on Physics's resistor value scale; RgScrollTag is copied
        /// from Physics on every notification.
        /// </summary>
        private int _rgScrollTag;
        private int _rInScrollTag;
        private int _rTpScrollTag;
        private int _rTnScrollTag;
        private int _rfScrollTag;

        /// <summary>
        /// Both mirror Physics and are updated on each notification; the tolerance decides whether
        /// the RG step buttons are shown and enabled.
        /// </summary>
        private int _stepSize;
        public ToleranceType _tolerance;

        private string _keyPressed;

        /// <summary>
        /// Each command wraps one of the private step methods further down; the buttons bound to
        /// them take their step size from the modifier keys through GetPressedKeyValue.
        /// </summary>
        public RelayCommand RgUpCommand { get; private set; }

        public RelayCommand RgDownCommand { get; private set; }

        public RelayCommand RsUpCommand { get; private set; }

        public RelayCommand RsDownCommand { get; private set; }

        public RelayCommand PosVsppUpCommand { get; private set; }

        public RelayCommand PosVsppDownCommand { get; private set; }

        public RelayCommand NegVsppUpCommand { get; private set; }
        
        public RelayCommand NegVsppDownCommand { get; private set; }

        public RelayCommand PosVsdcUpCommand { get; private set; }

        public RelayCommand PosVsdcDownCommand { get; private set; }

        public RelayCommand NegVsdcUpCommand { get; private set; }

        public RelayCommand NegVsdcDownCommand { get; private set; }

        public RelayCommand OutputVccUpCommand { get; private set; }
        
        public RelayCommand OutputVccDownCommand { get; private set; }

        public RelayCommand OutputVeeUpCommand { get; private set; }

        public RelayCommand OutputVeeDownCommand { get; private set; }

        public RelayCommand OutputVocmUpCommand { get; private set; }

        public RelayCommand OutputVocmDownCommand { get; private set; }

        public RelayCommand TargetGainUpCommand { get; private set; }

        public RelayCommand TargetGainDownCommand { get; private set; }

        private Visibility _sessionViewStackPanel1Visibility;
        private Visibility _sessionViewStackPanel2Visibility;
        private Visibility _sessionViewStackPanel3Visibility;
        private List<string> _sessionNameListBox;
        private Visibility _negativeVSPPScrollVisibility;
        private Visibility _negativeVSDCScrollVisibility;
        private Visibility _positiveVSDCScrollVisibility;
        private Visibility _vocmScrollVisibility;
        private Visibility _rtnBlockVisibility;
        private Visibility _rgVisibility;
        private Visibility _rgToleranceVisibility;
        private Boolean _altTerm;
        private Visibility _btnNegativeSourceResVisibility;
        private String _btnNegativeSourceResText = "Thev OFF";
        private Boolean _warningBorderFilter3dBFrequency;
        private Boolean _warningBorderFilterSignalFrequency;

        /// <summary>
        /// Order matters here. Services are resolved first, because the setters called for the
        /// defaults write into Physics (UpdateFromPhysics is still false) and
        /// TerminationResistanceToggle reads Physics's topology. Commands and session state follow,
        /// then real values are read back from Physics, and the message handler is registered last.
        /// </summary>
        public CanvasViewModel() 
        {
            _physics = ServiceLocator.Current.GetInstance<Physics>();
            _filter = ServiceLocator.Current.GetInstance<FilterViewModel>();
            _noise = ServiceLocator.Current.GetInstance<NoiseViewModel>();
            _partsList = ServiceLocator.Current.GetInstance<PartsList>();
            _sessionService = ServiceLocator.Current.GetInstance<ISessionService>();
            _graph = ServiceLocator.Current.GetInstance<GraphViewModel>();
            _session = ServiceLocator.Current.GetInstance<Session>();

            // These three graphs are built from Physics's signal property sets; the locator's
            // GraphViewModel supplies only the shared height and position.
            SourceGraph = new GraphViewModel(_physics.SourceSignalProperties);
            InputGraph = new GraphViewModel(_physics.InputSignalProperties);
            OutputGraph = new GraphViewModel(_physics.OutputSignalProperties);

            GraphHeight = _graph.GraphHeight;
            GraphPosition = _graph.GraphPosition;     
	        
            stepElement = "";

            // Each default goes through its public setter, so every parsable value is also written
            // into Physics; for example "5.00" sets Physics.OutputVCC to 5.
            OutputVOCM = "0.000";
            OutputVCC = "5.00";
            OutputVEE = "-5.00";

            // Called with false, so the negative source resistor starts un-Thevenized.
            // TerminatedVisibility has not been assigned yet, so its default, Visibility.Visible,
            // is what the RTN block receives on the non-Thevenized paths.
            TerminationResistanceToggle(false);

            // Outside design mode the branch below replaces these four with Physics's own values.
            PositiveVSPP = "5.000";
            PositiveVSDC = "2.500";
            NegativeVSPP = "5.000";
            NegativeVSDC = "2.500";

            PositiveSourceRes = "50.0";
            NegativeSourceRes = "50.0";
            // The MidRG setter parses 348, clears retainLocalGainValue, writes 348 into Physics
            // and fills RGTolerance from Physics's MidRG.
            MidRG = "348";

            OutputRF = "348";
            TargetGain = "1.000";
            OutputVRef = "1.00";
            OutputVRefRLN = "25.0";
            OutputVRefRLP = "25.0";
            OutputRDiff = "30.0";
            OutputGroundRLP = "25.0";
            OutputGroundRLN = "25.0";
            InputNoise = "0.00";

            // Must come after TargetGain. For parts that use the gain text box, the SelectedPartId
            // setter parses TargetGain with double.Parse, which throws on null.
            SelectedPartId = "AD8132";

            RgUpCommand = new RelayCommand(RgStepUp);
            RgDownCommand = new RelayCommand(RgStepDown);
            RsUpCommand = new RelayCommand(RsStepUp);
            RsDownCommand = new RelayCommand(RsStepDown);
            PosVsppUpCommand = new RelayCommand(PositiveVsPpUp);
            PosVsppDownCommand = new RelayCommand(PositiveVsPpDown);
            NegVsppUpCommand = new RelayCommand(NegativeVsPpUp);
            NegVsppDownCommand = new RelayCommand(NegativeVsPpDown);
            PosVsdcUpCommand = new RelayCommand(PositiveVsDCUp);
            PosVsdcDownCommand = new RelayCommand(PositiveVsDCDown);
            OutputVccUpCommand = new RelayCommand(OutputVCCUp);
            OutputVccDownCommand = new RelayCommand(OutputVCCDown);
            OutputVeeUpCommand = new RelayCommand(OutputVEEUp);
            OutputVeeDownCommand = new RelayCommand(OutputVEEDown);
            OutputVocmUpCommand = new RelayCommand(OutputVOCMUp);
            OutputVocmDownCommand = new RelayCommand(OutputVOCMDown);
            NegVsdcUpCommand = new RelayCommand(NegativeVsDCUp);
            NegVsdcDownCommand = new RelayCommand(NegativeVsDCDown);

            TargetGainUpCommand = new RelayCommand(TargetGainUp);
            TargetGainDownCommand = new RelayCommand(TargetGainDown);	
            
            SessionVisibility = Visibility.Hidden;

            SessionViewStackPanel1Visibility = Visibility.Visible;
            SessionViewStackPanel2Visibility = Visibility.Visible;
            SessionViewStackPanel3Visibility = Visibility.Visible;
            SessionCancelButtonVisibility = Visibility.Visible;
            SessionLSDButtonVisibility = Visibility.Visible;

            SessionLSDButtonText = "Save";
            SessionLSDText = "Save Session as FileName";			

            // Names of the stored sessions reported by the session service; the list is refreshed
            // after every session action.
            SessionNameListBox = _sessionService.Enumerate("AutoSave");

            // The designer gets placeholder 9.999 voltages and a terminated, AC-coupled
            // differential source with a VRef-referred load, without reading Physics.
            if (IsInDesignMode)
            {
                var topology = new TopologyInfo(TopologyType.Differential,
                    CouplingType.AC,
                    true);
				PositiveWireSourceVPP = "9.999";
                PositiveWireSourceVDC = "9.999";
                NegativeWireSourceVPP = "9.999";
                NegativeWireSourceVDC = "9.999";

                PositiveVSPP = "9.999";
                PositiveVSDC = "9.999";
                NegativeVSPP = "9.999";
                NegativeVSDC = "9.999";

                UpdateLoadModel(OutputLoadType.VReferred);
                UpdateTopologyModel(topology);
            }
            else
            {
                // The boxes take Physics's values, which need not equal the defaults written
                // above. The empty element name then lets SetOutputsFromPhysics rewrite every
                // input box.
                PositiveVSPP = _physics.PositiveVSPP.ToString();
                PositiveVSDC = _physics.PositiveVSDC.ToString();
                NegativeVSPP = _physics.NegativeVSPP.ToString();
                NegativeVSDC = _physics.NegativeVSDC.ToString();
                SetOutputsFromPhysics("");
            }
            // The handler runs for every Physics notification and reads the shared _physics field
            // rather than the message content. Any topology other than SingleEnded or Differential
            // leaves the scroll and enable flags as they were.
            Messenger.Default.Register<NotificationMessage<Physics>>(
                this, message =>
                {
                    switch (_physics.Topology.Topology)
                    {
                        case TopologyType.SingleEnded:
							EnableNegativeVsPP = false;

                            // With auto offset on, VOCM and positive VSDC are set by Physics, so
                            // their step buttons are hidden. In single-ended mode the negative
                            // VSPP buttons are hidden whatever AutoOffset is.
                            VOCMScrollVisibility = (_physics.AutoOffset) ? Visibility.Hidden : Visibility.Visible;
                            PositiveVSDCScrollVisibility = (_physics.AutoOffset) ? Visibility.Hidden : Visibility.Visible;
                            NegativeVSPPScrollVisibility = (_physics.AutoOffset) ? Visibility.Hidden : Visibility.Hidden;
							// The negative VSDC buttons show only when neither auto offset nor
							// input tracking sets that value.
							NegativeVSDCScrollVisibility = (_physics.AutoOffset == false && _physics.InputTracking == false) ? Visibility.Visible : Visibility.Hidden;
							// Input tracking without auto offset locks the negative VSDC box.
							// Otherwise the box follows EnableVDCAndVOCM, which the last refresh
							// set to the inverse of AutoOffset.
							if (_physics.AutoOffset == false && _physics.InputTracking == true)
                            {
								EnableNegativeVsDC = false;
                            }
			                else 
                            {
								EnableNegativeVsDC = EnableVDCAndVOCM;
                            }

                            break;
                        // The four branches below cover every pair of AutoOffset and
                        // InputTracking. Auto offset hides the positive and negative VSDC buttons,
                        // input tracking disables and hides the negative VSPP controls, and with
                        // both off everything is editable.
                        case TopologyType.Differential:
							// VOCM buttons hide only when both modes are on. For refreshing
							// notifications, SetOutputsFromPhysics later replaces this with a rule
							// based on AutoOffset alone.
							VOCMScrollVisibility = (_physics.AutoOffset && _physics.InputTracking) ? Visibility.Hidden : Visibility.Visible;
							if (_physics.AutoOffset == false && _physics.InputTracking == false)
                            {
				                EnableNegativeVsPP = true;
                                PositiveVSDCScrollVisibility = Visibility.Visible;
                                NegativeVSPPScrollVisibility = Visibility.Visible;
							    NegativeVSDCScrollVisibility = Visibility.Visible;                                
                            }
			                else if (_physics.AutoOffset == true && _physics.InputTracking == false)
                            {
				                EnableNegativeVsPP = true;
                                PositiveVSDCScrollVisibility = Visibility.Hidden;
                                NegativeVSPPScrollVisibility = Visibility.Visible;
							    NegativeVSDCScrollVisibility = Visibility.Hidden;   
                            }
			                else if (_physics.AutoOffset == false && _physics.InputTracking == true)
                            {
				                EnableNegativeVsPP = false;
                                PositiveVSDCScrollVisibility = Visibility.Visible;
                                NegativeVSPPScrollVisibility = Visibility.Hidden;
							    NegativeVSDCScrollVisibility = Visibility.Hidden;   
                            }
			                else//InputTracking && Autooffset
                            {
				                EnableNegativeVsPP = false;
                                PositiveVSDCScrollVisibility = Visibility.Hidden;
                                NegativeVSPPScrollVisibility = Visibility.Hidden;
							    NegativeVSDCScrollVisibility = Visibility.Hidden;  
                            }
							if (_physics.AutoOffset == false && _physics.InputTracking == true)
                            {
								EnableNegativeVsDC = false;
                            }
			                else 
                            {
								EnableNegativeVsDC = EnableVDCAndVOCM;
                            }

                            // A terminated source shows the RTN block; this handler does not hide
                            // it for unterminated ones.
                            if (_physics.Topology.Terminated)
                                RTNBlockVisibility = Visibility.Visible;
                            break;
                    }

					// These three are mirrored on every notification, whether or not it triggers a
					// refresh.
					Tolerance = _physics.Tolerance;
					StepSize = _physics.StepSize;
					RgScrollTag = _physics.RgScrollTag;

					// Matching is by substring, so a notification text may carry one of these
					// words together with field names. The whole text is passed on as elem, and
					// SetOutputsFromPhysics searches it for the names of the fields that were just
					// edited.
					if(message.Notification.Contains("Recalculate") 
						|| message.Notification.Contains("GainsSelection")
                        || message.Notification.Contains("AlignDone"))
					{
						SetOutputsFromPhysics(message.Notification);
					}
                });
        }

        /// <summary>
        /// Copies every Physics result into the bound strings while UpdateFromPhysics is true.
        /// Display-only values are always rewritten. Input boxes are rewritten only when their
        /// parsed value differs from Physics, or when elem and stepElement allow it, so text the
        /// user is typing is not replaced mid-edit. The method ends by clearing stepElement and
        /// UpdateFromPhysics.
        /// </summary>
        private void SetOutputsFromPhysics(string elem)
        {
            double result = 0;
            UpdateFromPhysics = true;

            // Runs while UpdateFromPhysics is true, so the AltTerm assignments inside it do not
            // write back into Physics.
            TerminationResistanceToggle(_physics.AltTerm);

            // "#,0.000" gives three decimals with group separators in the current culture; for
            // example 1234.5 becomes "1,234.500".
            PositiveWireSourceVPP = string.Format("{0:#,0.000}", _physics.PositiveWireSourceVPP);
            PositiveWireSourceVDC = string.Format("{0:#,0.000}", _physics.PositiveWireSourceVDC);
            NegativeWireSourceVPP = string.Format("{0:#,0.000}", _physics.NegativeWireSourceVPP);
            NegativeWireSourceVDC = string.Format("{0:#,0.000}", _physics.NegativeWireSourceVDC);

            InputRes = string.Format("{0:0.000}", _physics.InputRes);
            // Resistances of 1e11 or more, and negative ones, show as "Hi-Z". For example 2e11
            // shows "Hi-Z", while 50 goes through AddPrefix.
            SourceRTP = _physics.SourceRTP >= 1e11 ? "Hi-Z" : _physics.SourceRTP < 0 ? "Hi-Z" : Conversion.AddPrefix(_physics.SourceRTP.ToString());
            SourceRTN = _physics.SourceRTN >= 1e11 ? "Hi-Z" : _physics.SourceRTN < 0 ? "Hi-Z" : Conversion.AddPrefix(_physics.SourceRTN.ToString());

            PositiveWireMidVPP = string.Format("{0:#,0.000}", _physics.PositiveWireMidVPP);
            PositiveWireMidVDC = string.Format("{0:#,0.000}", _physics.PositiveWireMidVDC);
            NegativeWireMidVPP = string.Format("{0:#,0.000}", _physics.NegativeWireMidVPP);
            NegativeWireMidVDC = string.Format("{0:#,0.000}", _physics.NegativeWireMidVDC);

            PositiveWireOutputVPP = string.Format("{0:#,0.000}", _physics.PositiveWireOutputVPP);
            PositiveWireOutputVDC = string.Format("{0:#,0.000}", _physics.PositiveWireOutputVDC);
            NegativeWireOutputVPP = string.Format("{0:#,0.000}", _physics.NegativeWireOutputVPP);
            NegativeWireOutputVDC = string.Format("{0:#,0.000}", _physics.NegativeWireOutputVDC);

            // Each input box is compared numerically with Physics before it is rewritten, so the
            // user's own formatting survives when the value is unchanged: "348.0" equals 348 and
            // is left alone. Text that does not parse counts as 0.
            if (!double.TryParse(OutputRF, out result)) result = 0;
            if (result != _physics.OutputRF)
                OutputRF = _physics.OutputRF.ToString();

            // A prefixed value in the box fails TryParse and counts as 0, so it is rewritten with
            // AddPrefix unless Physics also holds 0. RGTolerance is updated along with it.
            if (!double.TryParse(MidRG, out result)) result = 0;
            if (result != _physics.MidRG)
            {
                MidRG = Conversion.AddPrefix(_physics.MidRG.ToString());
                RGTolerance = MidRG;
            }                

            if (!double.TryParse(PositiveSourceRes, out result)) result = 0;
            if (result != _physics.PositiveSourceRes)
                PositiveSourceRes = Conversion.AddPrefix(_physics.PositiveSourceRes.ToString());

            if (!double.TryParse(OutputVOCM, out result)) result = 0;
            if (result != _physics.OutputVOCM)
                OutputVOCM = _physics.OutputVOCM.ToString();

            if (!double.TryParse(OutputVCC, out result)) result = 0;
            if (result != _physics.OutputVCC)
                OutputVCC = _physics.OutputVCC.ToString();

            if (!double.TryParse(OutputVEE, out result)) result = 0;
            if (result != _physics.OutputVEE)
                OutputVEE = _physics.OutputVEE.ToString();

            if (!double.TryParse(AmbientTemperature, out result)) result = 0;
            if (result != _physics.AmbientTemperature)
                AmbientTemperature = _physics.AmbientTemperature.ToString();

			// These setters also forward the new text to the filter view model, because they do
			// not check UpdateFromPhysics.
			if (!double.TryParse(Filter3dBFrequency, out result)) result = 0;
            if (result != _physics.Filter3dBFrequency)
                Filter3dBFrequency = _filter.FormatData(_physics.Filter3dBFrequency);

            if (!double.TryParse(FilterSignalFrequency, out result)) result = 0;
            if (result != _physics.FilterSignalFrequency)
                FilterSignalFrequency = _filter.FormatData(_physics.FilterSignalFrequency);
                                   
            // The array reference is taken as it is; SetWarningBorder then recomputes every border
            // flag from it.
            WarningArray = _physics.WarningArray;
            SetWarningBorder();        

            ActualGain = string.Format("{0:#,0.000}", _physics.ActualGain);
            // EnableVDCAndVOCM is always the inverse of AutoOffset; the notification handler reads
            // it to enable the negative VSDC box.
            AutoOffset = _physics.AutoOffset;
            EnableVDCAndVOCM = !AutoOffset;

            // PositiveVSPP is rewritten on the first load, when the notification does not name it,
            // while a step command is pending, or when Physics reports that it limited the value.
            // If elem names PositiveVSPP without "SetPositiveVSPPLimit" and no step is pending,
            // the typed text is kept.
            if (firstLoad || 
				!elem.Contains("PositiveVSPP") || stepElement != "" ||
				(elem.Contains("PositiveVSPP") && elem.Contains("SetPositiveVSPPLimit")))
                PositiveVSPP = string.Format("{0:#,0.000}", _physics.PositiveVSPP);
            // The DC offsets and VOCM have no limit exception: once the notification names them
            // and no step is pending, the typed text is kept.
            if (firstLoad || !elem.Contains("PositiveVSDC") || stepElement != "")
                PositiveVSDC = string.Format("{0:#,0.000}", _physics.PositiveVSDC);
            if (firstLoad || 
				!elem.Contains("NegativeVSPP") || stepElement != "" ||
				(elem.Contains("NegativeVSPP") && elem.Contains("SetNegativeVSPPLimit")))
                NegativeVSPP = string.Format("{0:#,0.000}", _physics.NegativeVSPP);
            if (firstLoad || !elem.Contains("NegativeVSDC") || stepElement != "")
                NegativeVSDC = string.Format("{0:#,0.000}", _physics.NegativeVSDC);
            if (firstLoad || !elem.Contains("OutputVOCM") || stepElement != "")
                OutputVOCM = string.Format("{0:#,0.000}", _physics.OutputVOCM);

            // Only the first load formats these three boxes; later refreshes rely on the numeric
            // comparisons above.
            if (firstLoad)
            {
                AmbientTemperature = string.Format("{0:#,0.0}", _physics.AmbientTemperature);
                Filter3dBFrequency = string.Format("{0:#,0.00}", _physics.Filter3dBFrequency);
                FilterSignalFrequency = string.Format("{0:#,0.00}", _physics.FilterSignalFrequency);
            }                
            firstLoad = false;

            // AltHalf-circuit
            NegativeSourceRes = _physics.AltTerm ? 
                    _physics.NegativeSourceRes.ToString() : 
                    _physics.PositiveSourceRes.ToString();

			// The load and topology drawings are redrawn from Physics on every refresh.
			UpdateLoadModel(_physics.OutputLoad);
            UpdateTopologyModel(_physics.Topology);

            // A null part id leaves the selection alone. The same id does nothing because Set
            // returns false, and a new id reruns the part selection in the setter.
            if (_physics.SelectedPartId != null)
                SelectedPartId = _physics.SelectedPartId;

            // For each stage, either the clipped notice or the AC voltage readings are shown,
            // never both.
            ShowInputIsClippedText = _physics.IsInputClipped ? Visibility.Visible : Visibility.Hidden;
            HideMidWireACVoltages = _physics.IsInputClipped ? Visibility.Hidden : Visibility.Visible;

            ShowOutputIsClippedText = _physics.IsOutputClipped ? Visibility.Visible : Visibility.Hidden;
            HideOutputACVoltages = _physics.IsOutputClipped ? Visibility.Hidden : Visibility.Visible;
			InputTracking = _physics.InputTracking;

            GainOption1 = string.Format("{0:#,0.0}", _physics.GainOption1);
			GainOption2 = string.Format("{0:#,0.0}", _physics.GainOption2);

			// Parts other than type "1" have internal gains. The list is replaced only when its
			// contents differ, so an equal list raises no change notification, and the selected
			// index comes from Physics.
			if (_physics.SelectedPart.PartType != "1")
            {
			    //Populate
			    if(LoadGains == null || !LoadGains.SequenceEqual(_physics.InternalGains))
			    {
					LoadGains = _physics.InternalGains;
			    }
				UpdateSelectedGainIndex(_physics.SpecialPartsSelectedIndex);
            }

			// For refreshing notifications these two rules replace what the handler set just
			// before: VSDC buttons follow InputTracking only, and VOCM buttons follow AutoOffset
			// only.
			VsDCScrollButtonVisibility = (InputTracking == false) ? Visibility.Visible : Visibility.Hidden;
			VOCMScrollVisibility = (AutoOffset == false) ? Visibility.Visible : Visibility.Hidden;

            // Parts of type "2" take TargetGain from Physics unless the user typed one. They show
            // the RG step buttons disabled and move the RG box to 172,132.
            if(_physics.SelectedPart.PartType == "2")//ADA4960, ADA4961 - can't trust retainLocalGainValue
            {
                if(retainLocalGainValue == false)
					TargetGain = string.Format("{0:#,0.000}", _physics.TargetGain);

                RgScrollVisibility = Visibility.Visible;
                RgScrollEnabled = false;
                RGBoundingBoxLeft = 172;
                RGBoundingBoxTop = 132;
            }
            else
            {
                // Other parts hide the RG buttons for Exact tolerance and for any type except "1";
                // the buttons are enabled only for T2SF tolerance.
                RgScrollVisibility = (_physics.Tolerance == ToleranceType.Exact) ? Visibility.Hidden : Visibility.Visible;

                if(_physics.SelectedPart.PartType != "1")
                    RgScrollVisibility = Visibility.Hidden;

                RgScrollEnabled = _physics.Tolerance == ToleranceType.T2SF;
                RGBoundingBoxLeft = 71;
                RGBoundingBoxTop = 46;
            }

            // The tolerance readout hides when the RG buttons are enabled, and also for the four
            // listed part ids.
            RgToleranceVisibility = (RgScrollEnabled == true) ? Visibility.Hidden :
                (SelectedPartId == "AD8131" || SelectedPartId == "AD8475" || SelectedPartId == "AD8476" || SelectedPartId == "ADA4950") ? Visibility.Hidden : Visibility.Visible;

			// MidRG text may carry a prefix, so it is converted back to a number before the scroll
			// tag and the GetScrollValue results for both directions are computed.
			var parsedMidRG = Conversion.ConvertValue(MidRG);
            AltMidRG1 = string.Format("{0:#0.####}", _physics.GetScrollTag(parsedMidRG)); //stores tag value for scroll buttons to keep them within 1%
            AltMidRG2 = string.Format("{0:#0.####}", _physics.GetScrollValue(parsedMidRG, _physics.GetScrollTag(parsedMidRG), false)); //stores value 1% lower
            AltMidRG3 = string.Format("{0:#0.####}", _physics.GetScrollValue(parsedMidRG, _physics.GetScrollTag(parsedMidRG), true)); //stores value 1% higher
			
			// Clearing the step marker here means the next refresh treats input as typed rather
			// than stepped.
			stepElement = "";
	        
            // The button keeps "Thev ON" only if it already showed that text and Physics still has
            // AltTerm set; every other case shows "Thev OFF".
            BtnNegativeSourceResText = (BtnNegativeSourceResText.Equals("Thev ON") && _physics.AltTerm == true) ? "Thev ON" : "Thev OFF";
            // The button appears only for a source that is single-ended, terminated and
            // direct-coupled.
            BtnNegativeSourceResVisibility = showNegativeSourceResButton(_physics.Topology.Topology.Equals(TopologyType.SingleEnded), _physics.Topology.Terminated.Equals(true), _physics.Topology.Coupling.Equals(CouplingType.Direct));

			// UpdateFromPhysics is cleared before the AlignDone rewrite. Those two assignments
			// therefore go through the setters' parse and reach Physics, now with two decimals.
			UpdateFromPhysics = false;
            if (elem.Contains("AlignDone"))//Fixes Vcc/Vee rounding in textbox
            {
                OutputVCC = string.Format("{0:#,0.00}", _physics.OutputVCC);
                OutputVEE = string.Format("{0:#,0.00}", _physics.OutputVEE);
            }
        }

		/// <summary>
		/// Normalises a gain index: a negative index becomes 0, and both this view model and
		/// Physics receive the result. Index 0 shows only the first gain wire, 1 only the second,
		/// and any higher index both. For example, -1 gives 0 and the first wire.
		/// </summary>
		private void UpdateSelectedGainIndex(int idx)
        {       
			if(idx > -1)
			{
				SelectedGainIndex = idx;
				_physics.SpecialPartsSelectedIndex = idx;
			}            
            else
			{
				SelectedGainIndex = 0;
				_physics.SpecialPartsSelectedIndex = SelectedGainIndex;
			}

			if(SelectedGainIndex == 0)
            {
			    ShowWiresHideResistorsGain1 = Visibility.Visible;
			    ShowWiresHideResistorsGain2 = Visibility.Hidden;
            }
            else if(SelectedGainIndex == 1)
            {
			    ShowWiresHideResistorsGain1 = Visibility.Hidden;
			    ShowWiresHideResistorsGain2 = Visibility.Visible;
            }
            else
            {
			    ShowWiresHideResistorsGain1 = Visibility.Visible;
			    ShowWiresHideResistorsGain2 = Visibility.Visible;
            }
		}

        /// <summary>
        /// Shows exactly one load drawing and collapses the other two, or collapses all three for
        /// None. An enum value outside the four handled throws ArgumentOutOfRangeException.
        /// </summary>
        private void UpdateLoadModel(OutputLoadType type)
        {
            switch (type)
            {
                case OutputLoadType.Differential:
                    GndRefLoadVisibility = Visibility.Collapsed;
                    VRefLoadVisibility = Visibility.Collapsed;
                    DiffLoadVisibility = Visibility.Visible;
                    break;
                case OutputLoadType.GndReferred:
                    DiffLoadVisibility = Visibility.Collapsed;
                    VRefLoadVisibility = Visibility.Collapsed;
                    GndRefLoadVisibility = Visibility.Visible;
                    break;
                case OutputLoadType.VReferred:
                    DiffLoadVisibility = Visibility.Collapsed;
                    GndRefLoadVisibility = Visibility.Collapsed;
                    VRefLoadVisibility = Visibility.Visible;
                    break;
                case OutputLoadType.None:
                    DiffLoadVisibility = Visibility.Collapsed;
                    GndRefLoadVisibility = Visibility.Collapsed;
                    VRefLoadVisibility = Visibility.Collapsed;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("UpdateLoadModel");
            }
        }

        /// <summary>
        /// Sets three independent groups of drawings: terminated or unterminated, one of three
        /// coupling drawings, and single-ended or differential source. An unknown coupling or
        /// topology value hides every drawing in that group rather than throwing.
        /// </summary>
        private void UpdateTopologyModel(TopologyInfo topology)
        {
            if (topology.Terminated)
            {
                UnterminatedVisibility = Visibility.Hidden;
                TerminatedVisibility = Visibility.Visible;
            }
            else
            {
                TerminatedVisibility = Visibility.Hidden;
                UnterminatedVisibility = Visibility.Visible;
            }

            switch (topology.Coupling)
            {
                case CouplingType.Direct:
                    ACCoupledVisibility = Visibility.Hidden;
                    ACCoupled2Visibility = Visibility.Hidden;
                    DirectCoupledVisibility = Visibility.Visible;
                    break;
                case CouplingType.AC:
                    DirectCoupledVisibility = Visibility.Hidden;
                    ACCoupled2Visibility = Visibility.Hidden;
                    ACCoupledVisibility = Visibility.Visible;
                    break;
                case CouplingType.ACPreTermination:
                    DirectCoupledVisibility = Visibility.Hidden;
                    ACCoupledVisibility = Visibility.Hidden;
                    ACCoupled2Visibility = Visibility.Visible;
                    break;
                default:
                    DirectCoupledVisibility = Visibility.Hidden;
                    ACCoupledVisibility = Visibility.Hidden;
                    ACCoupled2Visibility = Visibility.Hidden;
                    break;
            }

            switch (topology.Topology)
            {
                case TopologyType.SingleEnded:
                    DifferentialSourceVisibility = Visibility.Hidden;
                    SingleEndedSourceVisibility = Visibility.Visible;
                    break;
                case TopologyType.Differential:
                    SingleEndedSourceVisibility = Visibility.Hidden;
                    DifferentialSourceVisibility = Visibility.Visible;
                    break;
                default:
                    SingleEndedSourceVisibility = Visibility.Hidden;
                    DifferentialSourceVisibility = Visibility.Hidden;
                    break;
            }
        }


        /// <summary>
        /// Graph view models for the source, input and output signals; each is reset to its default
        /// zoom when the part changes or a session loads.
        /// </summary>
        public GraphViewModel SourceGraph { get; set; }
        public GraphViewModel InputGraph { get; set; }
        public GraphViewModel OutputGraph { get; set; }

        /// <summary>
        /// Copied once from the locator's GraphViewModel in the constructor; the setter is private.
        /// </summary>
        public string GraphHeight 
        { 
            get { return _graphHeight; } 
            private set { Set(() => GraphHeight, ref _graphHeight, value); }
        }

        public string GraphPosition 
        { 
            get { return _graphPosition; } 
            private set { Set(() => GraphPosition, ref _graphPosition, value); }
        }

        /// <summary>
        /// The getter adds a unit prefix on every read. A user edit that parses as a plain number
        /// goes into Physics, and RGTolerance then shows Physics's MidRG, which may have been
        /// recalculated. During a refresh, RGTolerance mirrors the MidRG text instead.
        /// </summary>
        public string OutputRF
        {
            get { return Conversion.AddPrefix(_outputRF); }
            set
            {
                if (Set(() => OutputRF, ref _outputRF, value))
                {
                    if (!UpdateFromPhysics)
                    {
                        double x;
                        if (double.TryParse(_outputRF, out x))
                        {
                            _physics.OutputRF = x;
                        }

						RGTolerance = _physics.MidRG.ToString();
					}
                    else
                    {
                        RGTolerance = _midRG;
                    }
                }
            }
        }

        /// <summary>
        /// A plain number of 0 is stored in Physics as 1, so "0" yields MidRG 1; prefixed text
        /// accepted by CheckValidPrefix is converted first. Either accepted form clears
        /// retainLocalGainValue, so refreshes update TargetGain again. Rejected text reaches
        /// neither branch, yet RGTolerance is still refreshed from Physics.
        /// </summary>
        public string MidRG
        {
            get { return _midRG; }
            set
            {
                if (Set(() => MidRG, ref _midRG, value))
                {
                    if (!UpdateFromPhysics)
                    {
                        double x;
						if (double.TryParse(_midRG, out x))
						{
							retainLocalGainValue = false;
							_physics.MidRG = x != 0 ? x : 1;
						}
						else if(Conversion.CheckValidPrefix(_midRG))
						{
							retainLocalGainValue = false;
							_physics.MidRG = Conversion.ConvertValue(_midRG);
						}

						RGTolerance = _physics.MidRG.ToString();
					}
                    else
                    {
                        RGTolerance = _midRG;
                    }
                }
            }
        }

        public string RGTolerance
        {
            get { return _rgTolerance; }
            set
            {
                Set(() => RGTolerance, ref _rgTolerance, value);
            }
        }

        /// <summary>
        /// Text that does not parse stays in the box but is not sent to Physics; the blur handler
        /// later restores it from Physics.
        /// </summary>
        public string OutputVCC
        {
            get { return _outputVCC; }
            set
            {
                if (Set(() => OutputVCC, ref _outputVCC, value))
                {
                    if (!UpdateFromPhysics)
                    {
                        double x;
                        if (double.TryParse(_outputVCC, out x))
                        {
                            _physics.OutputVCC = x;
                        }
                    }
                }
            }
        }

        public string OutputVEE
        {
            get { return _outputVEE; }
            set
            {
                if (Set(() => OutputVEE, ref _outputVEE, value))
                {
                    if (!UpdateFromPhysics)
                    {
                        double x;
                        if (double.TryParse(_outputVEE, out x))
                        {
                            _physics.OutputVEE = x;
                        }
                    }
                }
            }
        }

        public string OutputVOCM
        {
            get { return _outputVOCM; }
            set
            {
                if (Set(() => OutputVOCM, ref _outputVOCM, value))
                {
                    if (!UpdateFromPhysics)
                    {
                        double x;
                        if (double.TryParse(_outputVOCM, out x))
                        {
                            _physics.OutputVOCM = x;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The load and reference setters below do not test UpdateFromPhysics, so every change,
        /// including blur reformatting, is parsed and written to Physics.
        /// </summary>
        public string OutputGroundRLP
        {
            get { return _outputGroundRLP; }
            set
            {
                if (Set(() => OutputGroundRLP, ref _outputGroundRLP, value))
                {
                    double x;
                    if (double.TryParse(_outputGroundRLP, out x))
                    {
                        _physics.OutputGroundRLP = x;
                    }
                }
            }
        }

        public string OutputGroundRLN
        {
            get { return _outputGroundRLN; }
            set
            {
                if (Set(() => OutputGroundRLN, ref _outputGroundRLN, value))
                {
                    double x;
                    if (double.TryParse(_outputGroundRLN, out x))
                    {
                        _physics.OutputGroundRLN = x;
                    }
                }
            }
        }

        public string OutputRDiff
        {
            get { return _outputRDiff; }
            set
            {
                if (Set(() => OutputRDiff, ref _outputRDiff, value))
                {
                    double x;
                    if (double.TryParse(_outputRDiff, out x))
                        _physics.OutputRDiff = x;
                }
            }
        }

        public string OutputVRefRLP
        {
            get { return _outputVRefRLP; }
            set
            {
                if (Set(() => OutputVRefRLP, ref _outputVRefRLP, value))
                {
                    double x;
                    if (double.TryParse(_outputVRefRLP, out x))
                    {
                        _physics.OutputVRefRLP = x;
                    }
                }
            }
        }
        
        public string OutputVRefRLN
        {
            get { return _outputVRefRLN; }
            set
            {
                if (Set(() => OutputVRefRLN, ref _outputVRefRLN, value))
                {
                    double x;
                    if (double.TryParse(_outputVRefRLN, out x))
                    {
                        _physics.OutputVRefRLN = x;
                    }
                }
            }
        }

        public string OutputVRef
        {
            get { return _outputVRef; }
            set
            {
                if (Set(() => OutputVRef, ref _outputVRef, value))
                {
                    double x;
                    if (double.TryParse(_outputVRef, out x))
                    {
                        _physics.OutputVRef = x;
                    }
                }
            }
        }

        /// <summary>
        /// Display only; SetOutputsFromPhysics writes it from Physics.ActualGain.
        /// </summary>
        public string ActualGain
        {
            get { return _actualGain; }
            set
            {
                Set(() => ActualGain, ref _actualGain, value);
            }
        }

        /// <summary>
        /// A typed gain sets retainLocalGainValue to true for type "2" parts and to false for other
        /// parts, before Physics.TargetGain is set. With no selected part, the flag keeps its last
        /// value.
        /// </summary>
        public string TargetGain
        {
            get { return _targetGain; }
            set
            {
                if (Set(() => TargetGain, ref _targetGain, value))
                {
                    if (!UpdateFromPhysics)
                    {
                        double x;
                        if (double.TryParse(_targetGain, out x))
                        {
                            if (_physics.SelectedPart != null)
                                retainLocalGainValue = (_physics.SelectedPart.PartType == "2");

                            _physics.TargetGain = x;
                        }
                    }
                }
            }
        }

        public string PositiveVSPP
        {
            get { return _positiveVSPP; }
            set
            {
                if (Set(() => PositiveVSPP, ref _positiveVSPP, value))
                {
                    if (!UpdateFromPhysics)
                    {
                        double x;
                        if (double.TryParse(_positiveVSPP, out x))
                        {
                            _physics.PositiveVSPP = x;
                        }
                    }
                }
            }
        }

        public string PositiveVSDC
        {
            get { return _positiveVSDC; }
            set
            {
                if (Set(() => PositiveVSDC, ref _positiveVSDC, value))
                {
                    if (!UpdateFromPhysics)
                    {
                        double x;
                        if (double.TryParse(_positiveVSDC, out x))
                        {
                            _physics.PositiveVSDC = x;
                        }
                    }
                }
            }
        }

        public string NegativeVSPP
        {
            get { return _negativeVSPP; }
            set
            {
                if (Set(() => NegativeVSPP, ref _negativeVSPP, value))
                {
                    if (!UpdateFromPhysics)
                    {
                        double x;
                        if (double.TryParse(_negativeVSPP, out x))
                        {
                            _physics.NegativeVSPP = x;
                        }
                    }
                }
            }
        }

        public string NegativeVSDC
        {
            get { return _negativeVSDC; }
            set
            {
                if (Set(() => NegativeVSDC, ref _negativeVSDC, value))
                {
                    if (!UpdateFromPhysics)
                    {
                        double x;
                        if (double.TryParse(_negativeVSDC, out x))
                        {
                            _physics.NegativeVSDC = x;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Like the load setters, this one is not guarded by UpdateFromPhysics.
        /// </summary>
        public string InputNoise
        {
            get { return _inputNoise; }
            set
            {
                if (Set(() => InputNoise, ref _inputNoise, value))
                {
                    double x;
                    if (double.TryParse(_inputNoise, out x))
                    {
                        _physics.InputNoise = x;
                    }
                }
            }
        }

        /// <summary>
        /// The stored text must be a plain number, since double.Parse throws otherwise. If
        /// AddPrefix returns plain digits, the number is prefixed again. Otherwise its last
        /// character is taken as the prefix and the number before it is shown with three or four
        /// decimals, so 1.23456 followed by a prefix shows as 1.2346 with that prefix.
        /// </summary>
        public string InputRes
        {
            get 
			{ 
				var result = Conversion.AddPrefix(double.Parse(_inputRes).ToString());
				double num;
				if(double.TryParse(result, out num))
				{
					result = Conversion.AddPrefix(num.ToString());
				}
				else//Had to round to 4 digits
				{
					double numPart = Double.Parse(result.Substring(0,result.Length - 1));
					var prefix = result.Substring(result.Length - 1);
					result = String.Format("{0:#0.000#}", numPart) + prefix;
				}

				return result;//Formatting number 
			}
            set
            {
                double x;
				// The getter's prefixed text and the parsed value both go to CheckMinPrefixVal,
				// whose result is what Physics stores; unparsable text is ignored.
				if (Set(() => InputRes, ref _inputRes, value))
                {
                    if  (double.TryParse(_inputRes, out x))
                    {
						_physics.InputRes = Conversion.CheckMinPrefixVal(InputRes, x);
                    }
                }
            }
        }

        /// <summary>
        /// Zero is stored as 1, as with MidRG, and prefixed text is converted through Conversion.
        /// There is no UpdateFromPhysics guard, so refresh rewrites also go to Physics.
        /// </summary>
        public string PositiveSourceRes
        {
            get { return _positiveSourceRes; }
            set
            {
                if (Set(() => PositiveSourceRes, ref _positiveSourceRes, value))
                {
                    double x;
                    if (double.TryParse(_positiveSourceRes, out x))
                    {
                        _physics.PositiveSourceRes = x != 0 ? x : 1;
                    }
					else if(Conversion.CheckValidPrefix(_positiveSourceRes))
					{
                        _physics.PositiveSourceRes = Conversion.ConvertValue(_positiveSourceRes);
					}
                }
            }
        }

        /// <summary>
        /// Unlike the positive side, a zero here is stored as 0. The getter adds a prefix on every
        /// read.
        /// </summary>
        public string NegativeSourceRes
        {
            get { return Conversion.AddPrefix(_negativeSourceRes); }
            set
            {
                if (Set(() => NegativeSourceRes, ref _negativeSourceRes, value))
                {
                    double x;
                    if (double.TryParse(_negativeSourceRes, out x))
                    {
                        _physics.NegativeSourceRes = x;
                    }
					else if(Conversion.CheckValidPrefix(_negativeSourceRes))
					{
                        _physics.NegativeSourceRes = Conversion.ConvertValue(_negativeSourceRes);
					}
                }
            }
        }

        /// <summary>
        /// The raw text goes to the noise view model on each change; parsing is left to that view
        /// model and to the blur handler.
        /// </summary>
        public string AmbientTemperature
        {
            get { return _ambientTemperature; }
            
            set
            {
                if(Set (() => AmbientTemperature, ref _ambientTemperature, value))
                {
                    _noise.AmbientTemperature = value;
                }
            }
        }

        /// <summary>
        /// Both filter frequencies forward their raw text to the filter view model on each change.
        /// </summary>
        public string Filter3dBFrequency
        {
            get { return _filter3dBFrequency; }
            
            set
            {
                if (Set(() => Filter3dBFrequency, ref _filter3dBFrequency, value))
                {
                    _filter.Filter3dBFrequency = value;
                }
            }
        }

        public string FilterSignalFrequency
        {
            get { return _filterSignalFrequency; }
            
            set
            {
                if (Set(() => FilterSignalFrequency, ref _filterSignalFrequency, value))
                {
                    _filter.FilterSignalFrequency = value;
                }
            }
        }

        /// <summary>
        /// Display only. SetOutputsFromPhysics fills it with "Hi-Z" or a prefixed value, and the
        /// getter passes that through AddPrefix on every read.
        /// </summary>
        public string SourceRTP
        {
            get { return Conversion.AddPrefix(_sourceRTP); }
            
            set
            {
                Set(() => SourceRTP, ref _sourceRTP, value);
            }
        }

        public string SourceRTN
        {
            get { return Conversion.AddPrefix(_sourceRTN); }
            
            set
            {
                Set(() => SourceRTN, ref _sourceRTN, value);
            }
        }

        /// <summary>
        /// The twelve wire readouts below are display only; SetOutputsFromPhysics writes them with
        /// three decimals.
        /// </summary>
        public string PositiveWireSourceVPP 
        { 
            get { return _positiveWireSourceVPP; }
        
            set
            {
                Set(() => PositiveWireSourceVPP, ref _positiveWireSourceVPP, value);
            }
        }

        public string PositiveWireSourceVDC 
        { 
            get { return _positiveWireSourceVDC; }
        
            set
            {
                Set(() => PositiveWireSourceVDC, ref _positiveWireSourceVDC, value);
            }
        }

        public string PositiveWireMidVPP 
        { 
            get { return _positiveWireMidVPP; }
        
            set
            {
                Set(() => PositiveWireMidVPP, ref _positiveWireMidVPP, value);
            }
        }

        public string PositiveWireMidVDC 
        { 
            get { return _positiveWireMidVDC; }
        
            set
            {
                Set(() => PositiveWireMidVDC, ref _positiveWireMidVDC, value);
            }
        }

        public string PositiveWireOutputVPP 
        { 
            get { return _positiveWireOutputVPP; }
        
            set
            {
                Set(() => PositiveWireOutputVPP, ref _positiveWireOutputVPP, value);
            }
        }

        public string PositiveWireOutputVDC 
        { 
            get { return _positiveWireOutputVDC; }
        
            set
            {
                Set(() => PositiveWireOutputVDC, ref _positiveWireOutputVDC, value);
            }
        }

        public string NegativeWireSourceVPP 
        { 
            get { return _negativeWireSourceVPP; }
        
            set
            {
                Set(() => NegativeWireSourceVPP, ref _negativeWireSourceVPP, value);
            }
        }

        public string NegativeWireSourceVDC 
        { 
            get { return _negativeWireSourceVDC; }
        
            set
            {
                Set(() => NegativeWireSourceVDC, ref _negativeWireSourceVDC, value);
            }
        }

        public string NegativeWireMidVPP 
        { 
            get { return _negativeWireMidVPP; }
        
            set
            {
                Set(() => NegativeWireMidVPP, ref _negativeWireMidVPP, value);
            }
        }

        public string NegativeWireMidVDC 
        { 
            get { return _negativeWireMidVDC; }
        
            set
            {
                Set(() => NegativeWireMidVDC, ref _negativeWireMidVDC, value);
            }
        }

        public string NegativeWireOutputVPP 
        { 
            get { return _negativeWireOutputVPP; }
        
            set
            {
                Set(() => NegativeWireOutputVPP, ref _negativeWireOutputVPP, value);
            }
        }

        public string NegativeWireOutputVDC 
        { 
            get { return _negativeWireOutputVDC; }
        
            set
            {
                Set(() => NegativeWireOutputVDC, ref _negativeWireOutputVDC, value);
            }
        }

        /// <summary>
        /// Set only through UpdateLoadModel, which keeps at most one of the three load drawings
        /// visible.
        /// </summary>
        public Visibility VRefLoadVisibility
        {
            get { return _vrefloadviz; }
            private set
            {
                Set(() => VRefLoadVisibility, ref _vrefloadviz, value);
            }
        }

        public Visibility GndRefLoadVisibility
        {
            get { return _gndrefloadviz; }
            private set
            {
                Set(() => GndRefLoadVisibility, ref _gndrefloadviz, value);
            }
        }

        public Visibility DiffLoadVisibility
        {
            get { return _diffloadviz; }
            private set
            {
                Set(() => DiffLoadVisibility, ref _diffloadviz, value);
            }
        }

        /// <summary>
        /// Set only through UpdateTopologyModel; TerminationResistanceToggle copies
        /// TerminatedVisibility into the RTN block.
        /// </summary>
        public Visibility TerminatedVisibility
        {
            get { return _termviz; }
            private set
            {
                Set(() => TerminatedVisibility, ref _termviz, value);
            }
        }

        public Visibility UnterminatedVisibility
        {
            get { return _untermviz; }
            private set
            {
                Set(() => UnterminatedVisibility, ref _untermviz, value);
            }
        }

        public Visibility DirectCoupledVisibility
        {
            get { return _dcplviz; }
            private set
            {
                Set(() => DirectCoupledVisibility, ref _dcplviz, value);
            }
        }

        public Visibility ACCoupledVisibility
        {
            get { return _accviz; }
            private set
            {
                Set(() => ACCoupledVisibility, ref _accviz, value);
            }
        }

        public Visibility ACCoupled2Visibility
        {
            get { return _acc2viz; }
            private set
            {
                Set(() => ACCoupled2Visibility, ref _acc2viz, value);
            }
        }

        public Visibility SingleEndedSourceVisibility
        {
            get { return _singsrcviz; }
            private set
            {
                Set(() => SingleEndedSourceVisibility, ref _singsrcviz, value);
            }
        }

        public Visibility DifferentialSourceVisibility
        {
            get { return _diffsrcviz; }
            private set
            {
                Set(() => DifferentialSourceVisibility, ref _diffsrcviz, value);
            }
        }

        /// <summary>
        /// On a new id, every part is deselected, and the first part with that id is selected and
        /// handed to Physics, after which the loop stops. If no part matches, all parts stay
        /// deselected and Physics keeps its old part. Types longer than one character show wire
        /// drawings; single-character types show resistors, or the ADA4960 drawing for that id.
        /// </summary>
        public string SelectedPartId
        {
            get { return _selectedPartId; }
            set
            {
                if (Set(() => SelectedPartId, ref _selectedPartId, value))
                {
                    for (int i = 0; i < _partsList.PartsItemList.Count; i++)
                    {
                        _partsList.PartsItemList[i].IsSelected = false;

                        if (_partsList.PartsItemList[i].PartId == _selectedPartId)
                        {
                            _partsList.PartsItemList[i].IsSelected = true;
                            _physics.SelectedPart = _partsList.PartsItemList[i];

							if(_partsList.PartsItemList[i].PartType.Length > 1)
                            {
                                ShowResistorsHideWires = Visibility.Hidden;
                                ShowWiresHideResistors = Visibility.Visible;
                                // Read after the part has been assigned to Physics; the small
                                // wires and the second gain display appear only when there is more
                                // than one internal gain.
                                ShowSmallWiresHideResistors = (_physics.InternalGains.Length > 1) ? Visibility.Visible : Visibility.Hidden;
                                ShowADA4960 = Visibility.Hidden;
                                ShowGainDisplay1 = Visibility.Visible;
                                ShowGainDisplay2 = (_physics.InternalGains.Length > 1) ? Visibility.Visible : Visibility.Hidden;

                                switch (_partsList.PartsItemList[i].PartId)
                                {
                                    
                                    // These ids use a gain selector instead of a text box. The
                                    // list comes from Physics, the clip notices are hidden, the
                                    // first gain is selected, and Physics's target gain is set by
                                    // parsing that gain, which throws if it is not a number.
                                    case "LTC1992-1":
                                    case "LTC1992-2":
                                    case "LTC1992-5":
                                    case "LTC1992-10":
                                    case "AD8475":
                                    case "AD8476":
                                    case "ADA4950":
							    		LoadGains = _physics.InternalGains;

									ShowInputIsClippedText = Visibility.Hidden;
									ShowOutputIsClippedText = Visibility.Hidden;
									ShowGainsInput = Visibility.Hidden;
									ShowGainsSelector = Visibility.Visible;

									SelectedGainIndex = 0;
									_physics.SpecialPartsSelectedIndex = 0;

                                    _physics.TargetGain = Double.Parse(LoadGains[SelectedGainIndex]);
									break;
                                    // Other multi-character types keep the gain text box and set
                                    // Physics's actual gain from the current TargetGain text.
                                    default:
  						                ShowInputIsClippedText = _physics.IsInputClipped ? Visibility.Visible : Visibility.Hidden;
  						                ShowOutputIsClippedText = _physics.IsOutputClipped ? Visibility.Visible : Visibility.Hidden;
									    ShowGainsInput = Visibility.Visible;
									    ShowGainsSelector = Visibility.Hidden;

                                        if (ShowGainsInput == Visibility.Visible)
                                        {
                                            _physics.ActualGain = Double.Parse(TargetGain);
                                        }
                                    break;
                                }
                                
								// RG stays visible for ADA4960; for other parts it follows the
								// resistor drawing.
								RGVisibility = (_selectedPartId == "ADA4960") ? Visibility.Visible : ShowResistorsHideWires;
							}
							else
                            {
                                // For single-character types, only ADA4960 switches to the wire
                                // drawing; both gain displays are hidden in either case.
                                ShowResistorsHideWires = (_selectedPartId == "ADA4960") ? Visibility.Hidden : Visibility.Visible;
                                ShowWiresHideResistors = (_selectedPartId == "ADA4960") ? Visibility.Visible : Visibility.Hidden;
                                ShowSmallWiresHideResistors = (_selectedPartId == "ADA4960") ? Visibility.Visible : Visibility.Hidden;
                                ShowWiresHideResistorsGain1 = Visibility.Visible;
                                ShowWiresHideResistorsGain2 = Visibility.Hidden;
                                ShowADA4960 = (_selectedPartId == "ADA4960") ? Visibility.Visible : Visibility.Hidden;
                                ShowGainDisplay1 = (_selectedPartId == "ADA4960") ? Visibility.Hidden : Visibility.Hidden;
                                ShowGainDisplay2 = (_selectedPartId == "ADA4960") ? Visibility.Hidden : Visibility.Hidden;
						    	ShowInputIsClippedText = Visibility.Hidden;
						    	ShowOutputIsClippedText = Visibility.Hidden;
						    	ShowGainsInput = Visibility.Visible;
						    	ShowGainsSelector = Visibility.Hidden;

                                if (ShowGainsInput == Visibility.Visible)
                                {
                                    _physics.ActualGain = Double.Parse(TargetGain);
                                }
                                
								RGVisibility = (_selectedPartId == "ADA4960") ? Visibility.Visible : ShowResistorsHideWires;
							}
							// Zoom is reset after each matched selection, so the graphs start at
							// their default range for the new part.
							SourceGraph.ResetGraphZoom();
							InputGraph.ResetGraphZoom();
							OutputGraph.ResetGraphZoom();
                            break;
                        }
                    }   
                }
            }
        }

        /// <summary>
        /// These flags mirror Physics and are written during the refresh; their setters are
        /// private.
        /// </summary>
        public Boolean InputTracking
        {
            get {return _inputTracking;}
            private set
            {
                Set(() => InputTracking, ref _inputTracking, value);
            }

        }

        /// <summary>
        /// SetOutputsFromPhysics overwrites this from Physics on every refresh, and assigning it
        /// does not reach Physics.
        /// </summary>
        public Boolean AutoOffset
        {
            get {return _autoOffset;}
            set
            {
                Set(() => AutoOffset, ref _autoOffset, value);
            }

        }

        /// <summary>
        /// Always the inverse of AutoOffset after a refresh; the notification handler copies it
        /// into EnableNegativeVsDC.
        /// </summary>
        public Boolean EnableVDCAndVOCM
        {
            get {return _enableVDCAndVOCM;}
            private set
            {
                Set(() => EnableVDCAndVOCM, ref _enableVDCAndVOCM, value);
            }

        }

        public Boolean EnableNegativeVsDC
        {
            get {return _enableNegativeVsDC;}
            private set
            {
                Set(() => EnableNegativeVsDC, ref _enableNegativeVsDC, value);
            }

        }

        public Boolean EnableNegativeVsPP
        {
            get {return _enableNegativeVsPP;}
            private set
            {
                Set(() => EnableNegativeVsPP, ref _enableNegativeVsPP, value);
            }

        }


        public Visibility ShowWiresHideResistors 
        { 
            get { return _showWiresHideResistors; }
            private set
            { 
                Set(() => ShowWiresHideResistors, ref _showWiresHideResistors, value);
            }
        }

        public Visibility ShowSmallWiresHideResistors 
        { 
            get { return _showSmallWiresHideResistors; }
            private set
            { 
                Set(() => ShowSmallWiresHideResistors, ref _showSmallWiresHideResistors, value);
            }
        }

        /// <summary>
        /// Gain wire flags, normally set through UpdateSelectedGainIndex or the part selection.
        /// </summary>
        public Visibility ShowWiresHideResistorsGain1 
        { 
            get { return _showWiresHideResistorsGain1; }
            set
            { 
                Set(() => ShowWiresHideResistorsGain1, ref _showWiresHideResistorsGain1, value);
            }
        }
        public Visibility ShowWiresHideResistorsGain2 
        { 
            get { return _showWiresHideResistorsGain2; }
            set
            { 
                Set(() => ShowWiresHideResistorsGain2, ref _showWiresHideResistorsGain2, value);
            }
        }

        public Visibility ShowGainDisplay1 
        { 
            get { return _showGainDisplay1; }
            set
            { 
                Set(() => ShowGainDisplay1, ref _showGainDisplay1, value);
            }
        }

        public Visibility ShowGainDisplay2 
        { 
            get { return _showGainDisplay2; }
            set
            { 
                Set(() => ShowGainDisplay2, ref _showGainDisplay2, value);
            }
        }

        public Visibility ShowResistorsHideWires 
        { 
            get { return _showResistorsHideWires; }
            private set
            { 
                Set(() => ShowResistorsHideWires, ref _showResistorsHideWires, value);
            }
        }

		/// <summary>
		/// Visible only while ADA4960 is the selected part, through the single-character branch of
		/// SelectedPartId.
		/// </summary>
		public Visibility ShowADA4960 
        { 
            get { return _showADA4960; }
            set
            { 
                Set(() => ShowADA4960, ref _showADA4960, value);
            }
        }

        /// <summary>
        /// Internal gain options from Physics, shown with one decimal.
        /// </summary>
        public string GainOption1 
        { 
            get { return _gainOption1; }
            private set { Set(() => GainOption1, ref _gainOption1, value); }
        }

        public string GainOption2 
        { 
            get { return _gainOption2; }
            private set { Set(() => GainOption2, ref _gainOption2, value); }
        }

		/// <summary>
		/// Clears every border, then sets each one that matches some entry; once a flag is true,
		/// later entries cannot clear it. A VsMin or VsMax entry lights both supply borders. For
		/// example, [Vocm, VsMax] sets Vocm, Vcc and Vee and leaves the rest false, and an empty
		/// array leaves every border off.
		/// </summary>
		private void SetWarningBorder()
        {
            WarningBorderVcc = false;
            WarningBorderVee = false;
            WarningBorderVocm = false;
            WarningBorderOffsetP = false;
            WarningBorderOffsetN = false;
            WarningBorderAmpP = false;
            WarningBorderAmpN = false;
            WarningBorderRsP = false;
            WarningBorderRgText = false;
            WarningBorderGain = false;
            WarningBorderRDiff = false;
            WarningBorderRLP = false;
            WarningBorderRLN = false;
            WarningBorderVRef = false;
            WarningBorderNoise = false;
            WarningBorderFilter3dBFrequency = false;
            WarningBorderFilterSignalFrequency = false;

            for(int i = 0; i < WarningArray.Length; i++)
            {
                if(WarningBorderVcc == false)
                    WarningBorderVcc = (WarningArray[i] == WarningType.VsMin || WarningArray[i] == WarningType.VsMax) ? true : false;
                if(WarningBorderVee == false)
                    WarningBorderVee = (WarningArray[i] == WarningType.VsMin || WarningArray[i] == WarningType.VsMax) ? true : false;
                if(WarningBorderVocm == false)
                    WarningBorderVocm = (WarningArray[i] == WarningType.Vocm) ? true : false;
                if(WarningBorderOffsetP == false)
                    WarningBorderOffsetP = (WarningArray[i] == WarningType.OffsetP) ? true : false;
                if(WarningBorderOffsetN == false)
                    WarningBorderOffsetN = (WarningArray[i] == WarningType.OffsetN) ? true : false;
                if(WarningBorderAmpP == false)
                    WarningBorderAmpP = (WarningArray[i] == WarningType.AmpP) ? true : false;
                if(WarningBorderAmpN == false)
                    WarningBorderAmpN = (WarningArray[i] == WarningType.AmpN) ? true : false;
                if(WarningBorderRsP == false)
                    WarningBorderRsP = (WarningArray[i] == WarningType.RsP) ? true : false;
                if(WarningBorderRgText == false)
                    WarningBorderRgText = (WarningArray[i] == WarningType.RgText) ? true : false;
                if(WarningBorderGain == false)
                    WarningBorderGain = (WarningArray[i] == WarningType.Gain) ? true : false;
                if(WarningBorderRDiff == false)
                    WarningBorderRDiff = (WarningArray[i] == WarningType.RDiff) ? true : false;
                if(WarningBorderRLP == false)
                    WarningBorderRLP = (WarningArray[i] == WarningType.RLP) ? true : false;
                if(WarningBorderRLN == false)
                    WarningBorderRLN = (WarningArray[i] == WarningType.RLN) ? true : false;
                if(WarningBorderVRef == false)
                    WarningBorderVRef = (WarningArray[i] == WarningType.VRef) ? true : false;
                if(WarningBorderNoise == false)
                    WarningBorderNoise = (WarningArray[i] == WarningType.Noise) ? true : false;
                if(WarningBorderFilter3dBFrequency == false)
                    WarningBorderFilter3dBFrequency = (WarningArray[i] == WarningType.Filter3dBFrequency) ? true : false;
	            if(WarningBorderFilterSignalFrequency == false)
					WarningBorderFilterSignalFrequency = (WarningArray[i] == WarningType.FilterSignalFrequency) ? true : false;
            }
        }
        
        public Boolean WarningBorderNoise
        {
            get { return _warningBorderNoise; }
            private set
            {
                Set(() => WarningBorderNoise, ref _warningBorderNoise, value);
            }
        }
        public Boolean WarningBorderVRef
        {
            get { return _warningBorderVRef; }
            private set
            {
                Set(() => WarningBorderVRef, ref _warningBorderVRef, value);
            }
        }
        public Boolean WarningBorderRDiff
        {
            get { return _warningBorderRDiff; }
            private set
            {
                Set(() => WarningBorderRDiff, ref _warningBorderRDiff, value);
            }
        }
        public Boolean WarningBorderRLP
        {
            get { return _warningBorderRLP; }
            private set
            {
                Set(() => WarningBorderRLP, ref _warningBorderRLP, value);
            }
        }
        public Boolean WarningBorderRLN
        {
            get { return _warningBorderRLN; }
            private set
            {
                Set(() => WarningBorderRLN, ref _warningBorderRLN, value);
            }
        }
        public Boolean WarningBorderVcc
        {
            get { return _warningBorderVcc; }
            private set
            {
                Set(() => WarningBorderVcc, ref _warningBorderVcc, value);
            }
        }
        public Boolean WarningBorderVee
        {
            get { return _warningBorderVee; }
            private set
            {
                Set(() => WarningBorderVee, ref _warningBorderVee, value);
            }
        }
        public Boolean WarningBorderVocm
        {
            get { return _warningBorderVocm; }
            private set
            {
                Set(() => WarningBorderVocm, ref _warningBorderVocm, value);
            }
        }
        public Boolean WarningBorderOffsetP
        {
            get { return _warningBorderOffsetP; }
            private set
            {
                Set(() => WarningBorderOffsetP, ref _warningBorderOffsetP, value);
            }
        }
        public Boolean WarningBorderOffsetN
        {
            get { return _warningBorderOffsetN; }
            private set
            {
                Set(() => WarningBorderOffsetN, ref _warningBorderOffsetN, value);
            }
        }
        public Boolean WarningBorderAmpP
        {
            get { return _warningBorderAmpP; }
            private set
            {
                Set(() => WarningBorderAmpP, ref _warningBorderAmpP, value);
            }
        }
        public Boolean WarningBorderAmpN
        {
            get { return _warningBorderAmpN; }
            private set
            {
                Set(() => WarningBorderAmpN, ref _warningBorderAmpN, value);
            }
        }
        public Boolean WarningBorderRsP
        {
            get { return _warningBorderRsP; }
            private set
            {
                Set(() => WarningBorderRsP, ref _warningBorderRsP, value);
            }
        }
        public Boolean WarningBorderRgText
        {
            get { return _warningBorderRgText; }
            private set
            {
                Set(() => WarningBorderRgText, ref _warningBorderRgText, value);
            }
        }
        public Boolean WarningBorderGain
        {
            get { return _warningBorderGain; }
            private set
            {
                Set(() => WarningBorderGain, ref _warningBorderGain, value);
            }
        }

        /// <summary>
        /// Each assignment also recomputes HideMidWireACVoltages from Physics, even when the value
        /// itself does not change.
        /// </summary>
        public Visibility ShowInputIsClippedText
        {
            get { return _showInputIsClippedText; }
            private set
            {
                Set(() => ShowInputIsClippedText, ref _showInputIsClippedText, value);
                HideMidWireACVoltages = _physics.IsInputClipped ? Visibility.Hidden : Visibility.Visible;
            }
        }
        
        public Visibility HideMidWireACVoltages
        {
            get { return _hideMidWireACVoltages; }
            private set
            {
                Set(() => HideMidWireACVoltages, ref _hideMidWireACVoltages, value);
            }
        }

        /// <summary>
        /// The same pairing as for the input, here for the output stage.
        /// </summary>
        public Visibility ShowOutputIsClippedText
        {
            get { return _showOutputIsClippedText; }
            private set
            {
                Set(() => ShowOutputIsClippedText, ref _showOutputIsClippedText, value);
                HideOutputACVoltages = _physics.IsOutputClipped ? Visibility.Hidden : Visibility.Visible;
            }
        }
        
        public Visibility HideOutputACVoltages
        {
            get { return _hideOutputACVoltages; }
            private set
            {
                Set(() => HideOutputACVoltages, ref _hideOutputACVoltages, value);
            }
        }

		/// <summary>
		/// GetSessionData checks this and ShowGainsInput to decide whether TargetGain comes from
		/// the list or from the text box.
		/// </summary>
		public Visibility ShowGainsSelector 
        { 
            get { return _showGainsSelector; }
            private set
            { 
                Set(() => ShowGainsSelector, ref _showGainsSelector, value);
            }
        }

		public Visibility ShowGainsInput 
        { 
            get { return _showGainsInput; }
            private set
            { 
                Set(() => ShowGainsInput, ref _showGainsInput, value);
            }
        }

		/// <summary>
		/// Set compares arrays by reference, so assigning the same array instance raises no
		/// notification; SetOutputsFromPhysics compares contents before assigning.
		/// </summary>
		public string[] LoadGains
        {
            get { return _loadGains; }
            set
            {
                Set(() => LoadGains, ref _loadGains, value);
            }
        }

		/// <summary>
		/// Index into LoadGains; GetSessionData stores the gain at this index when the selector is
		/// shown.
		/// </summary>
		public int SelectedGainIndex
        {
            get { return _selectedGainIndex; }
            set
            {
                Set(() => SelectedGainIndex, ref _selectedGainIndex, value);
            }
        }


        /// <summary>
        /// The view sets this to the name of a box that lost focus. Set returns false for a
        /// repeated name, so blurring the same box twice in a row acts only the first time unless
        /// the value changes in between. Each case either restores unparsable text from Physics or
        /// reformats valid text. It assigns an empty string first, so the final assignment always
        /// counts as a change.
        /// </summary>
        public string TextboxNameOnblur
        {
            get { return _textboxNameOnblur; }
            set
            {
                if (Set(() => TextboxNameOnblur, ref _textboxNameOnblur, value))
                {
                    var formattedText = "";
                    double x;
                    double val = 0.0;

                    switch(value)
                    {
                        // The empty assignment does not parse and is not sent to Physics; the
                        // second assignment goes through the MidRG setter and writes the
                        // reformatted value back. Text rejected by CheckValidPrefix is replaced
                        // with Physics's current value.
                        case "MidRG":
                            if (!Conversion.CheckValidPrefix(MidRG))
							{
                                formattedText = Conversion.AddPrefix(_physics.MidRG.ToString());

                                MidRG = "";
                                MidRG = formattedText;
                            }
                            else
                            {
                                formattedText = Conversion.AddPrefix(MidRG);
                                MidRG = "";
                                MidRG = formattedText;
                            }
                            break;
                            
                        case "RgTolerance":
                            if (!Conversion.CheckValidPrefix(RGTolerance))
							{
                                formattedText = Conversion.AddPrefix(_physics.MidRG.ToString());
                                
                                RGTolerance = "";
                                RGTolerance = formattedText;
                            }
                            else
                            {
                                formattedText = Conversion.AddPrefix(RGTolerance);
                                RGTolerance = "";
                                RGTolerance = formattedText;
                            }
							break;
                            
                        // Same restore-or-reformat pattern; a restored value comes from Physics
                        // with a prefix added.
                        case "PositiveSourceRes":
                            if (!Conversion.CheckValidPrefix(PositiveSourceRes))
							{
                                PositiveSourceRes = "";
                                PositiveSourceRes = Conversion.AddPrefix(_physics.PositiveSourceRes.ToString());
                            }
                            else
                            {
                                formattedText = Conversion.AddPrefix(PositiveSourceRes);
                                PositiveSourceRes = "";
                                PositiveSourceRes = formattedText;
                            }
							break;

                        // Resistor loads keep three significant digits through
                        // Conversion.RoundToSignificantDigits; invalid text gives way to Physics's
                        // value.
                        case "Rdiff":
                            if (!double.TryParse(OutputRDiff, out x))
							{
                                OutputRDiff = "";
                                OutputRDiff = _physics.OutputRDiff.ToString();
                                break;
                            }
							else
                            {
								formattedText = OutputRDiff;
								formattedText = Conversion.RoundToSignificantDigits(formattedText, 3);
                                OutputRDiff = "";
                            	OutputRDiff = formattedText;
                            }
                            break;

                        // The reference voltage shows two decimals, so "1.5" becomes "1.50".
                        case "Vref":
                            if (!double.TryParse(OutputVRef, out x))
							{
                                OutputVRef = "";
                                OutputVRef = _physics.OutputVRef.ToString();
                                break;
                            }
							else
                            {
								formattedText = OutputVRef;
								formattedText = string.Format("{0:0.00}",Convert.ToDouble(formattedText));
                                OutputVRef = "";
                            	OutputVRef = formattedText;
                            }
                            break;

                        case "RLPVref":
                            if (!double.TryParse(OutputVRefRLP, out x))
							{
                                OutputVRefRLP = "";
                                OutputVRefRLP = _physics.OutputVRefRLP.ToString();
                                break;
                            }
							else
                            {
								formattedText = OutputVRefRLP;
								formattedText = Conversion.RoundToSignificantDigits(formattedText, 3);
                                OutputVRefRLP = "";
                            	OutputVRefRLP = formattedText;
                            }
                            break;

                        case "RLNVref":
                            if (!double.TryParse(OutputVRefRLN, out x))
							{
                                OutputVRefRLN = "";
                                OutputVRefRLN = _physics.OutputVRefRLN.ToString();
                                break;
                            }
							else
                            {
								formattedText = OutputVRefRLN;
								formattedText = Conversion.RoundToSignificantDigits(formattedText, 3);
                                OutputVRefRLN = "";
                            	OutputVRefRLN = formattedText;
                            }
                            break;

                        case "RLPGndref":
                            if (!double.TryParse(OutputGroundRLP, out x))
							{
                                OutputGroundRLP = "";
                                OutputGroundRLP = _physics.OutputGroundRLP.ToString();
                                break;
                            }
							else
                            {
								formattedText = OutputGroundRLP;
								formattedText = Conversion.RoundToSignificantDigits(formattedText, 3);
                                OutputGroundRLP = "";
                            	OutputGroundRLP = formattedText;
                            }
                            break;

                        case "RLNGndref":
                            if (!double.TryParse(OutputGroundRLN, out x))
							{
                                OutputGroundRLN = "";
                                OutputGroundRLN = _physics.OutputGroundRLN.ToString();
                                break;
                            }
							else
                            {
								formattedText = OutputGroundRLN;
								formattedText = Conversion.RoundToSignificantDigits(formattedText, 3);
                                OutputGroundRLN = "";
                            	OutputGroundRLN = formattedText;
                            }
                            break;

                        // Supplies show two decimals, so "5" becomes "5.00"; VOCM and the source
                        // voltages below use three.
                        case "OutputVCC":
                            if (!double.TryParse(OutputVCC, out x))
							{
                                OutputVCC = "";
                                OutputVCC = _physics.OutputVCC.ToString();
                                break;
                            }
							else
                            {
								formattedText = OutputVCC;
								formattedText = string.Format("{0:0.00}",Convert.ToDouble(formattedText));
                                OutputVCC = "";
                            	OutputVCC = formattedText;
							}
							break;

                        case "OutputVEE":
                            if (!double.TryParse(OutputVEE, out x))
							{
                                OutputVEE = "";
                                OutputVEE = _physics.OutputVEE.ToString();
                                break;
                            }
							else
                            {
								formattedText = OutputVEE;
								formattedText = string.Format("{0:0.00}",Convert.ToDouble(formattedText));
                                OutputVEE = "";
                            	OutputVEE = formattedText;
							}
							break;

                        case "OutputVOCM":
                            if (!double.TryParse(OutputVOCM, out x))
							{
                                OutputVOCM = "";
                                OutputVOCM = _physics.OutputVOCM.ToString();
                                break;
                            }
							else
                            {
								formattedText = OutputVOCM;
								formattedText = string.Format("{0:0.000}",Convert.ToDouble(formattedText));
                                OutputVOCM = "";
                            	OutputVOCM = formattedText;
							}
							break;

                        case "PositiveVSPP":
                            if (!double.TryParse(PositiveVSPP, out x))
							{
                                PositiveVSPP = "";
                                PositiveVSPP = _physics.PositiveVSPP.ToString();
                                break;
                            }
							else
                            {
								formattedText = PositiveVSPP;
								formattedText = string.Format("{0:0.000}",Convert.ToDouble(formattedText));
                                PositiveVSPP = "";
                            	PositiveVSPP = formattedText;
							}
							break;

                        case "NegativeVSPP":
                            if (!double.TryParse(NegativeVSPP, out x))
							{
                                NegativeVSPP = "";
                                NegativeVSPP = _physics.NegativeVSPP.ToString();
                                break;
                            }
							else
                            {
								formattedText = NegativeVSPP;
								formattedText = string.Format("{0:0.000}",Convert.ToDouble(formattedText));
                                NegativeVSPP = "";
                            	NegativeVSPP = formattedText;
							}
							break;

                        case "PositiveVSDC":
                            if (!double.TryParse(PositiveVSDC, out x))
							{
                                PositiveVSDC = "";
                                PositiveVSDC = _physics.PositiveVSDC.ToString();
                                break;
                            }
							else
                            {
								formattedText = PositiveVSDC;
								formattedText = string.Format("{0:0.000}",Convert.ToDouble(formattedText));
                                PositiveVSDC = "";
                            	PositiveVSDC = formattedText;
							}
							break;

                        // Both box names edit the same negative VSDC value.
                        case "SingleDirectNegVSDC":
                        case "DiffNegVSDC":
                            if (!double.TryParse(NegativeVSDC, out x))
							{
                                NegativeVSDC = "";
                                NegativeVSDC = _physics.NegativeVSDC.ToString();
                                break;
                            }
							else
                            {
								formattedText = NegativeVSDC;
								formattedText = string.Format("{0:0.000}",Convert.ToDouble(formattedText));
                                NegativeVSDC = "";
                            	NegativeVSDC = formattedText;
							}
							break;

                        // Gains below 0.1, negative ones included, are raised to 0.1 before
                        // formatting: "0.05" becomes "0.100", and "2" becomes "2.000".
                        case "TargetGain":
                            if (!double.TryParse(TargetGain, out x))
							{
                                TargetGain = "";
                                TargetGain = _physics.TargetGain.ToString();
                                break;
                            }
							else
                            {
								formattedText = (x < 0.1 ) ? "0.1" : TargetGain;
								formattedText = string.Format("{0:0.000}",Convert.ToDouble(formattedText));
                                TargetGain = "";
                            	TargetGain = formattedText;
							}
							break;

                        // Noise shows two decimals.
                        case "InputNoise":
                            if (!double.TryParse(InputNoise, out x))
							{
                                InputNoise = "";
                                InputNoise = _physics.InputNoise.ToString();
                                break;
                            }
							else
                            {
								formattedText = InputNoise;
								formattedText = string.Format("{0:0.00}",Convert.ToDouble(formattedText));
                                InputNoise = "";
                            	InputNoise = formattedText;
							}
							break;

                        case "AmbientTemperature":
                            if (!double.TryParse(AmbientTemperature, out x))
							{
                                AmbientTemperature = "";
                                AmbientTemperature = _physics.AmbientTemperature.ToString();
                                break;
                            }
							else
                            {
								formattedText = AmbientTemperature;
								// "0.##" drops trailing zeros, so 23.456 becomes 23.46, 25
								// stays 25 and 0 stays 0.
								formattedText = string.Format("{0:0.##}",Convert.ToDouble(formattedText));
                                AmbientTemperature = "";
                                AmbientTemperature = formattedText;
                            }
							break;
							
                        // Text that does not parse is replaced with Physics's value. Either way
                        // the number goes through the filter view model's FormatData, so the box
                        // shows that view model's formatting.
                        case "Filter3dBFrequency":
                            if (!double.TryParse(Filter3dBFrequency, out x))
							{
								formattedText = _physics.Filter3dBFrequency.ToString();
                            }
                            else
							{
								formattedText = Filter3dBFrequency;
							}

							val = Convert.ToDouble(formattedText);

                            Filter3dBFrequency = "";
							Filter3dBFrequency = _filter.FormatData(val);
							break;

                        case "FilterSignalFrequency":
                            if (!double.TryParse(FilterSignalFrequency, out x))
							{
								formattedText = _physics.FilterSignalFrequency.ToString();
                            }
                            else
							{
								formattedText = FilterSignalFrequency;
							}

							val = Convert.ToDouble(formattedText);

                            FilterSignalFrequency = "";
							FilterSignalFrequency = _filter.FormatData(val);
							break;
                    }
                }
            }
        }

        public Visibility ScrollButtonVisibility 
        {
            get { return _scrollButtonVisibility; }
            set
            {
                Set(() => ScrollButtonVisibility, ref _scrollButtonVisibility, value);
            }
        }

		/// <summary>
		/// RgStepUp and RgStepDown do nothing unless this is Visible.
		/// </summary>
		public Visibility RgScrollVisibility 
        {
            get { return _rgScrollVisibility; }
            set
            {
                Set(() => RgScrollVisibility, ref _rgScrollVisibility, value);
            }
        }

		/// <summary>
		/// True only for T2SF tolerance on parts not of type "2".
		/// </summary>
		public Boolean RgScrollEnabled
		{
			get { return _rgScrollEnabled; }
            set
            {
				Set(() => RgScrollEnabled, ref _rgScrollEnabled, value);
            } 
		}

        /// <summary>
        /// Set by each refresh: visible unless input tracking is on.
        /// </summary>
        public Visibility VsDCScrollButtonVisibility 
        {
            get { return _vsdcScrollButtonVisibility; }
            set
            {
                Set(() => VsDCScrollButtonVisibility, ref _vsdcScrollButtonVisibility, value);
            }
        }

		/// <summary>
		/// Copied from Physics on each notification.
		/// </summary>
		public int RgScrollTag
        {
            get { return _rgScrollTag; }
            set
            { 
                Set(() => RgScrollTag, ref _rgScrollTag, value);
            }
        }

        public int RInScrollTag
        {
            get { return _rInScrollTag; }
            set
            { 
                Set(() => RInScrollTag, ref _rInScrollTag, value);
            }
        }

        public int RTpScrollTag
        {
            get { return _rTpScrollTag; }
            set
            { 
                Set(() => RTpScrollTag, ref _rTpScrollTag, value);
            }
        }

		public int RTnScrollTag
        {
            get { return _rTnScrollTag; }
            set
            { 
                Set(() => RTnScrollTag, ref _rTnScrollTag, value);
            }
        }

		public int RfScrollTag
        {
            get { return _rfScrollTag; }
            set
            { 
                Set(() => RfScrollTag, ref _rfScrollTag, value);
            }
        }

		/// <summary>
		/// Mirrors Physics's step size and is updated on every notification.
		/// </summary>
		public int StepSize
        {
            get { return _stepSize; }
            set
            {
                Set(() => StepSize, ref _stepSize, value);
            }
        }

        ToleranceType Tolerance
        {
            get { return _tolerance; }
            set
            {
                Set(() => Tolerance, ref _tolerance, value);
            }
        }


        /// <summary>
        /// Acts only while the RG buttons are visible. The tag one above MidRG's current tag is
        /// stored in Physics, the resistor value for it is rounded to three significant digits and
        /// prefixed, and the MidRG setter writes it to Physics. stepElement makes the next refresh
        /// rewrite the source boxes.
        /// </summary>
        private void RgStepUp()
        {
            if (RgScrollVisibility == Visibility.Visible)
            {
                stepElement = "MidRG";
                _physics.RgScrollTag = _physics.GetScrollTag(_physics.MidRG) + 1; 
                
                var num = _physics.GetScrollValue(_physics.MidRG, _physics.RgScrollTag, false).ToString();
                
                MidRG = Conversion.AddPrefix(Conversion.RoundToSignificantDigits(Conversion.GetNumber(num).ToString(), 3));
            }
        }

        /// <summary>
        /// Moves one tag down, and if that tag gives the value already held, moves one more, so a
        /// press normally changes the resistor. For example, if the current value has tag 11 and
        /// tag 10 gives the same value, tag 9 is used.
        /// </summary>
        private void RgStepDown()
        {
            if (RgScrollVisibility == Visibility.Visible)
            {
                stepElement = "MidRG";

                _physics.RgScrollTag = _physics.GetScrollTag(_physics.MidRG) - 1; 

                var prev = _physics.MidRG;
                var cur = _physics.GetScrollValue(_physics.MidRG, _physics.RgScrollTag, false);

                if(prev == cur)
                    _physics.RgScrollTag = _physics.RgScrollTag - 1;

                var num = _physics.GetScrollValue(_physics.MidRG, _physics.RgScrollTag, false).ToString();

                MidRG = Conversion.AddPrefix(Conversion.RoundToSignificantDigits(Conversion.GetNumber(num).ToString(), 3));
            }
        }

        /// <summary>
        /// The step depends on how many digits come before the decimal point in the displayed text.
        /// With one digit it is the key step, at least 0.01; with two digits, at least 0.1; with
        /// three, always 1.0; with four or more, the text is left unchanged. The unit prefix is
        /// kept. For example, "50.0" with no modifier has two digits and becomes 50.1.
        /// </summary>
        private void RsStepUp()
        {
            stepElement = "SourceRes";
            
            switch(PositiveSourceRes.Split('.')[0].Length)
            {
                case 1:
                    PositiveSourceRes = Conversion.RoundToSignificantDigits((Conversion.GetNumber(PositiveSourceRes) + ((GetPressedKeyValue() < 0.01) ? 0.01 : GetPressedKeyValue())).ToString(), 3) + Conversion.GetPrefix(PositiveSourceRes);
                    break;
                case 2:
                    PositiveSourceRes = Conversion.RoundToSignificantDigits((Conversion.GetNumber(PositiveSourceRes) + ((GetPressedKeyValue() < 0.1) ? 0.1 : GetPressedKeyValue())).ToString(), 3) + Conversion.GetPrefix(PositiveSourceRes);
                    break;
                case 3:
                    PositiveSourceRes = Conversion.RoundToSignificantDigits((Conversion.GetNumber(PositiveSourceRes) + 1.0).ToString(), 3) + Conversion.GetPrefix(PositiveSourceRes);
                    break;
                default:
                    break;
            }

			// With a finite termination, the Thevenized negative resistance is RTP in parallel
			// with the new source resistance, so 50 and 50 give 25. That value is used only with
			// AltTerm, a single-ended source and termination; otherwise the negative side copies
			// the positive text.
			if(SourceRTP != "Hi-Z")
			{
				var parallel = 1/((1/Double.Parse(Conversion.ConvertValue(SourceRTP).ToString())) + (1/Double.Parse(Conversion.ConvertValue(PositiveSourceRes).ToString())));
	        NegativeSourceRes = _physics.AltTerm && (_physics.Topology.Topology == TopologyType.SingleEnded) && _physics.Topology.Terminated ?
					        Conversion.RoundToSignificantDigits(parallel.ToString(), 3) :
					        Conversion.RoundToSignificantDigits(PositiveSourceRes, 3);  
			}
			else
			{
	        	// With a Hi-Z termination, the negative value is only rounded to three significant
	        	// digits.
	        	NegativeSourceRes = Conversion.RoundToSignificantDigits(NegativeSourceRes, 3);
			}           
        }

        /// <summary>
        /// Steps down with the same digit-count rule as RsStepUp. Above 1 with a finite
        /// termination, the negative value is recomputed as in RsStepUp. Above 1 with Hi-Z it is
        /// left as it is, and at 1 or below it is only rounded.
        /// </summary>
        private void RsStepDown()
        {
            stepElement = "SourceRes";
            
            switch(PositiveSourceRes.Split('.')[0].Length)
            {
                case 1:
         			PositiveSourceRes = Conversion.RoundToSignificantDigits((Conversion.GetNumber(PositiveSourceRes) - ((GetPressedKeyValue() < 0.01) ? 0.01 : GetPressedKeyValue())).ToString(), 3) + Conversion.GetPrefix(PositiveSourceRes);
                    break;
                case 2:
                    PositiveSourceRes = Conversion.RoundToSignificantDigits((Conversion.GetNumber(PositiveSourceRes) - ((GetPressedKeyValue() < 0.1) ? 0.1 : GetPressedKeyValue())).ToString(), 3) + Conversion.GetPrefix(PositiveSourceRes);
                    break;
                case 3:
                    PositiveSourceRes = Conversion.RoundToSignificantDigits((Conversion.GetNumber(PositiveSourceRes) - 1.0).ToString(), 3) + Conversion.GetPrefix(PositiveSourceRes);
                    break;
                default:
                    break;
            }

	        if(Conversion.GetNumber(Conversion.ConvertValue(PositiveSourceRes).ToString()) - 1.0 > 0)
			{
				if(SourceRTP != "Hi-Z")
				{
					if(Double.Parse(Conversion.ConvertValue(PositiveSourceRes).ToString()) > 1)
						{
					var parallel = 1/((1/Double.Parse(Conversion.ConvertValue(SourceRTP).ToString())) + (1/Double.Parse(Conversion.ConvertValue(PositiveSourceRes).ToString())));
		         	NegativeSourceRes = _physics.AltTerm && (_physics.Topology.Topology == TopologyType.SingleEnded) && _physics.Topology.Terminated ?
						        	    Conversion.RoundToSignificantDigits(parallel.ToString(), 3) :
						        	    Conversion.RoundToSignificantDigits(PositiveSourceRes, 3);  
							return;
					}
				}
			}
			else
			{
				NegativeSourceRes = Conversion.RoundToSignificantDigits(NegativeSourceRes, 3);
			}
        }

        /// <summary>
        /// Stores the value without raising a change notification.
        /// </summary>
        public string KeyPressed
        {
            get { return _keyPressed; }
            set
            {
                _keyPressed = value;
            }
        }

        /// <summary>
        /// Modifier keys pick the step and are checked in order: Ctrl gives 0.01, then Alt 0.001,
        /// then Shift 1.0, and otherwise 0.1. Ctrl held together with Shift therefore gives 0.01.
        /// </summary>
        private double GetPressedKeyValue()
        {
            var val = 0.1;

            if(Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                val = 0.01;
            else if(Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                val = 0.001;
            else if(Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                val = 1.0;

            return val;
        }

        private void PositiveVsPpUp()
        {
            stepElement = "PositiveVSPP";
            var temp1 = (Convert.ToDouble(PositiveVSPP) + GetPressedKeyValue()).ToString();
            PositiveVSPP = string.Format("{0:0.000}", Convert.ToDouble(temp1));
        }

        private void PositiveVsPpDown()
        {
            stepElement = "PositiveVSPP";
            var temp1 = (Convert.ToDouble(PositiveVSPP) - GetPressedKeyValue()).ToString();
            PositiveVSPP = string.Format("{0:0.000}", Convert.ToDouble(temp1));
        }

        private void NegativeVsPpUp()
        {
            stepElement = "NegativeVSPP";
            var temp1 = (Convert.ToDouble(NegativeVSPP) + GetPressedKeyValue()).ToString();
            NegativeVSPP = string.Format("{0:0.000}", Convert.ToDouble(temp1));
        }

        private void NegativeVsPpDown()
        {
            stepElement = "NegativeVSPP";
            var temp1 = (Convert.ToDouble(NegativeVSPP) - GetPressedKeyValue()).ToString();
            NegativeVSPP = string.Format("{0:0.000}", Convert.ToDouble(temp1));
        }

        private void PositiveVsDCUp()
        {
			stepElement = "PositiveVSDC";
			var temp1 = (Convert.ToDouble(PositiveVSDC) + GetPressedKeyValue()).ToString();
            PositiveVSDC = string.Format("{0:0.000}", Convert.ToDouble(temp1));
        }

        private void PositiveVsDCDown()
        {
			stepElement = "PositiveVSDC";
			var temp1 = (Convert.ToDouble(PositiveVSDC) - GetPressedKeyValue()).ToString();
            PositiveVSDC = string.Format("{0:0.000}", Convert.ToDouble(temp1));
        }

        private void NegativeVsDCUp()
        {
			stepElement = "NegativeVSDC";
			var temp1 = (Convert.ToDouble(NegativeVSDC) + GetPressedKeyValue()).ToString();
            NegativeVSDC = string.Format("{0:0.000}", Convert.ToDouble(temp1));
        }

        private void NegativeVsDCDown()
        {
			stepElement = "NegativeVSDC";
			var temp1 = (Convert.ToDouble(NegativeVSDC) - GetPressedKeyValue()).ToString();
            NegativeVSDC = string.Format("{0:0.000}", Convert.ToDouble(temp1));
        }

        /// <summary>
        /// Supplies show two decimals, so Alt's 0.001 step is replaced by 0.01, and "5.00" with Alt
        /// becomes "5.01". The equality test works because GetPressedKeyValue returns the literal
        /// itself.
        /// </summary>
        private void OutputVCCUp()
        {
			stepElement = "OutputVCC";
			var temp1 = (Convert.ToDouble(OutputVCC) + ((GetPressedKeyValue() == 0.001) ? 0.01 : GetPressedKeyValue())).ToString();
            OutputVCC = string.Format("{0:0.00}", Convert.ToDouble(temp1));
        }

        private void OutputVCCDown()
        {
			stepElement = "OutputVCC";
			var temp1 = (Convert.ToDouble(OutputVCC) - ((GetPressedKeyValue() == 0.001) ? 0.01 : GetPressedKeyValue())).ToString();
            OutputVCC = string.Format("{0:0.00}", Convert.ToDouble(temp1));
        }

        private void OutputVEEUp()
        {
			stepElement = "OutputVEE";
			var temp1 = (Convert.ToDouble(OutputVEE) + ((GetPressedKeyValue() == 0.001) ? 0.01 : GetPressedKeyValue())).ToString();
            OutputVEE = string.Format("{0:0.00}", Convert.ToDouble(temp1));
        }

        private void OutputVEEDown()
        {
			stepElement = "OutputVEE";
			var temp1 = (Convert.ToDouble(OutputVEE) - ((GetPressedKeyValue() == 0.001) ? 0.01 : GetPressedKeyValue())).ToString();
            OutputVEE = string.Format("{0:0.00}", Convert.ToDouble(temp1));
        }

        /// <summary>
        /// Formats VOCM with two decimals here, while the blur handler formats it with three.
        /// </summary>
        private void OutputVOCMUp()
        {
			stepElement = "OutputVOCM";
			var temp1 = (Convert.ToDouble(OutputVOCM) + ((GetPressedKeyValue() == 0.001) ? 0.01 : GetPressedKeyValue())).ToString();
            OutputVOCM = string.Format("{0:0.00}", Convert.ToDouble(temp1));
        }

        private void OutputVOCMDown()
        {
			stepElement = "OutputVOCM";
			var temp1 = (Convert.ToDouble(OutputVOCM) - ((GetPressedKeyValue() == 0.001) ? 0.01 : GetPressedKeyValue())).ToString();
            OutputVOCM = string.Format("{0:0.00}", Convert.ToDouble(temp1));
        }

		/// <summary>
		/// Collects this view model's inputs as text keyed by property name. TargetGain comes from
		/// the text box or from the selected gain, whichever is shown, and is absent if neither is
		/// shown. AltTerm is stored with bool.ToString as "True" or "False".
		/// </summary>
		public Dictionary<string, string> GetSessionData()
		{		
            var newSessionList = new Dictionary<string, string>();
            
			newSessionList.Add("PositiveVSPP", PositiveVSPP);
            newSessionList.Add("PositiveVSDC", PositiveVSDC);
			newSessionList.Add("NegativeVSPP", NegativeVSPP);
            newSessionList.Add("NegativeVSDC", NegativeVSDC);
			newSessionList.Add("OutputRF", OutputRF);
			
			newSessionList.Add("MidRG", MidRG);
			newSessionList.Add("PositiveSourceRes", PositiveSourceRes);
            newSessionList.Add("NegativeSourceRes", NegativeSourceRes);

			if(ShowGainsInput == Visibility.Visible)
			{
            	newSessionList.Add("TargetGain", TargetGain);
			}
			else if(ShowGainsSelector == Visibility.Visible)
			{
				newSessionList.Add("TargetGain", LoadGains[SelectedGainIndex]);
			}
			
            newSessionList.Add("OutputVCC", OutputVCC);
			newSessionList.Add("OutputVEE", OutputVEE);
			newSessionList.Add("OutputVOCM", OutputVOCM);
			newSessionList.Add("OutputVRef", OutputVRef);
			newSessionList.Add("OutputVRefRLN",OutputVRefRLN);
			newSessionList.Add("OutputVRefRLP",OutputVRefRLP);
			newSessionList.Add("OutputRDiff",OutputRDiff);
			newSessionList.Add("OutputGroundRLP",OutputGroundRLP);
			newSessionList.Add("OutputGroundRLN",OutputGroundRLN);

            newSessionList.Add("SelectedPartId",SelectedPartId);
            newSessionList.Add("InputNoise",InputNoise);

            newSessionList.Add("AltTerm", AltTerm.ToString());
            
            return newSessionList;
        }

        /// <summary>
        /// Restores inputs in a fixed order. Physics's stored original offsets are cleared,
        /// termination mode and supplies come first, and the part is selected before RF, RG and
        /// gain, because its type decides which keys are read. Indexing a missing key throws
        /// KeyNotFoundException, which ProcessSessionAction catches; only AltTerm and the two
        /// source resistances have fallbacks.
        /// </summary>
        public void PopulateFromSession(Dictionary<string, String> session)
        {
			_physics.OrigPosVSDC = "";
            _physics.OrigNegVSDC = "";

			var alts = false;
            if (session.ContainsKey("AltTerm"))
            {
                // Compared after ToUpper, so both "True" written by GetSessionData and "TRUE"
                // count as true.
                alts = session["AltTerm"].ToUpper() == "TRUE";
            }

			TerminationResistanceToggle(alts);
        	OutputVCC = session["OutputVCC"];
			OutputVEE = session["OutputVEE"];
			OutputVOCM = session["OutputVOCM"];

            PositiveVSPP = session["PositiveVSPP"];
            PositiveVSDC = session["PositiveVSDC"];
            NegativeVSPP = session["NegativeVSPP"];
            NegativeVSDC = session["NegativeVSDC"];
			OutputVRef = session["OutputVRef"];
			OutputVRefRLN = session["OutputVRefRLN"];
			OutputVRefRLP = session["OutputVRefRLP"];
			OutputRDiff = session["OutputRDiff"];
			OutputGroundRLP = session["OutputGroundRLP"];
			OutputGroundRLN = session["OutputGroundRLN"];
            InputNoise = session["InputNoise"];
            SelectedPartId = session["SelectedPartId"];

			// The feedback resistance is restored only for type "1" parts; RG is restored for any
			// single-character type.
			if(_physics.SelectedPart.PartType == "1")
                OutputRF = session["OutputRF"];

            if(_physics.SelectedPart.PartType.Length == 1)//pure resistor
            {
            	MidRG = session["MidRG"];

                // RGTolerance follows the stored MidRG unless the stored tolerance is "T2SF".
                if(!session["Tolerance"].Equals("T2SF"))
				    RGTolerance = session["MidRG"];
            }

            // Files with only the single key "SourceRes" fill both source resistances from it.
            if (session.ContainsKey("PositiveSourceRes") == false && session.ContainsKey("SourceRes"))
                PositiveSourceRes = session["SourceRes"];
            else
                PositiveSourceRes = session["PositiveSourceRes"];

            if (session.ContainsKey("NegativeSourceRes") == false && session.ContainsKey("SourceRes"))
                NegativeSourceRes = session["SourceRes"];
            else
                NegativeSourceRes = session["NegativeSourceRes"];

			// For parts with internal gains, the stored gain is matched numerically against the
			// list and the first equal entry is selected, so "2.000" against {"1","2"} picks index
			// 1. With no match, the index stays as it was.
			var num = session["TargetGain"];

			if(_physics.SelectedPart.PartType != "1")
            {
			    //Populate
			    if(LoadGains == null || !LoadGains.SequenceEqual(_physics.InternalGains))
			    {
					LoadGains = _physics.InternalGains;
			    }

				for(int i = 0; i < LoadGains.Length; i++)
                {
				    if(Convert.ToDouble(LoadGains[i]) == Convert.ToDouble(num))
                    {
				    	SelectedGainIndex = i;
						UpdateSelectedGainIndex(SelectedGainIndex);
				    	break;
				    }
                }
            }
            else
            {
            	TargetGain = session["TargetGain"];
            }

			//Scroll buttons or ADA4960 changes need this
			SourceGraph.ResetGraphZoom();
			InputGraph.ResetGraphZoom();
			OutputGraph.ResetGraphZoom();
        }

        public string SessionLSDButtonText
        {
            get { return _sessionLSDButtonText; }
            set 
            { 
                Set(() => SessionLSDButtonText, ref _sessionLSDButtonText, value);
            }
        }

        public string SessionLSDText
        {
            get { return _sessionLSDText; }
            set 
            { 
                Set(() => SessionLSDText, ref _sessionLSDText, value);
            }
        }

        public string SaveAsFileName
        {
            get { return _saveAsFileName; }
            set 
            { 
                Set(() => SaveAsFileName, ref _saveAsFileName, value);
            }
        }

        /// <summary>
        /// Starts hidden and is set from the constructor and the bound view.
        /// </summary>
        public Visibility SessionVisibility
        {
            get { return _sessionVisibility; }
            set
            {
                Set(() => SessionVisibility, ref _sessionVisibility, value);
            }
        }

        public Visibility SessionLSDButtonVisibility
        {
            get { return _sessionLSDButtonVisibility; }
            set
            {
                Set(() => SessionLSDButtonVisibility, ref _sessionLSDButtonVisibility, value);
            }
        }

        public Visibility SessionCancelButtonVisibility
        {
            get { return _sessionCancelButtonVisibility; }
            set
            {
                Set(() => SessionCancelButtonVisibility, ref _sessionCancelButtonVisibility, value);
            }
        }

        public Visibility SessionViewStackPanel1Visibility 
        {
            get { return _sessionViewStackPanel1Visibility; }
            set
            {
                Set(() => SessionViewStackPanel1Visibility, ref _sessionViewStackPanel1Visibility, value);
            }
        }

        public Visibility SessionViewStackPanel2Visibility 
        {
            get { return _sessionViewStackPanel2Visibility; }
            set
            {
                Set(() => SessionViewStackPanel2Visibility, ref _sessionViewStackPanel2Visibility, value);
            }
        }

        public Visibility SessionViewStackPanel3Visibility 
        {
            get { return _sessionViewStackPanel3Visibility; }
            set
            {
                Set(() => SessionViewStackPanel3Visibility, ref _sessionViewStackPanel3Visibility, value);
            }
        }

        public List<string> SessionNameListBox
        {
            get { return _sessionNameListBox; }
            set
            {
                Set(() => SessionNameListBox, ref _sessionNameListBox, value);
            }
        }

        /// <summary>
        /// Merges the dictionaries of this view model and three others. Add throws
        /// ArgumentException if two of them use the same key, so keys must be distinct across
        /// contributors.
        /// </summary>
        public Dictionary<string, string> GetAllSessionData()
        {            
            var newSessionList = new Dictionary<string, string>();
			
			var boundaryViewModel = ServiceLocator.Current.GetInstance<BoundaryViewModel>();
			var noiseViewModel = ServiceLocator.Current.GetInstance<NoiseViewModel>();
			var filterViewModel = ServiceLocator.Current.GetInstance<FilterViewModel>();
            
			GetSessionData().ToList().ForEach(x => newSessionList.Add(x.Key, x.Value));
			boundaryViewModel.GetSessionData().ToList().ForEach(x => newSessionList.Add(x.Key, x.Value));
			noiseViewModel.GetSessionData().ToList().ForEach(x => newSessionList.Add(x.Key, x.Value));
			filterViewModel.GetSessionData().ToList().ForEach(x => newSessionList.Add(x.Key, x.Value));			

            return newSessionList;
        }

        /// <summary>
        /// Every view model reads the same dictionary. This one is populated after the parts,
        /// boundary and noise view models, and the filter view model last: Physics holds the filter
        /// corner at the bandwidth of the moment, so it is restored once the gain is.
        /// </summary>
        public void PopulateAllFromSession(Dictionary<string, String> session)
        {
            var noiseViewModel = ServiceLocator.Current.GetInstance<NoiseViewModel>();
			var filterViewModel = ServiceLocator.Current.GetInstance<FilterViewModel>();
			var boundaryViewModel = ServiceLocator.Current.GetInstance<BoundaryViewModel>();
			var partsViewModel = ServiceLocator.Current.GetInstance<PartsViewModel>();
			// All four read the same dictionary. An exception in any of them stops the later ones
			// and reaches the catch in ProcessSessionAction.
			partsViewModel.PopulateFromSession(session);
			boundaryViewModel.PopulateFromSession(session);
			noiseViewModel.PopulateFromSession(session);
			PopulateFromSession(session);
			filterViewModel.PopulateFromSession(session);
        }

        /// <summary>
        /// Runs a session action chosen by name: "Load", "Save", "Delete" or "Reset to Defaults";
        /// any other name does nothing. Load with a blank name does nothing, and a name the service
        /// cannot find is reported rather than loaded. Reset to Defaults restores from the
        /// Session's SessionList.
        /// </summary>
        public void ProcessSessionAction(String _action, string _targetFileName, string _targetPath)
        {
            // A session file that cannot be read or written is reported, and the program goes on.
            try
            {
                switch (_action)
                {
                    case "Load":
                        var root = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                        // The extension is used only in the text of the message.
                        var ext = ".json";

                        if(!_targetFileName.Trim().Equals(""))
                        {
                            if(_sessionService.Exists(_targetFileName, _targetPath))
                            {
                                PopulateAllFromSession(_sessionService.Load(_targetFileName, _targetPath));
                            }
                            else
                            {
                                MessageBox.Show(String.Format("Unable to retrieve the contents of {0}{1}.\rThe file may have been renamed, or deleted manually.", _targetFileName, ext), String.Format("{0} Failed", _action), 
                                    System.Windows.MessageBoxButton.OK, 
                                    System.Windows.MessageBoxImage.Exclamation);
                            }
                        }

                        break;
                    case "Save":
                        _sessionService.Save(GetAllSessionData(), _targetFileName, _targetPath);
                        break;
                    case "Delete":
                        _sessionService.Delete(_targetFileName, _targetPath);
                        break;
                    case "Reset to Defaults":
                        PopulateAllFromSession(_session.SessionList);
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format("{0} did not complete.\r{1}", _action, ex.Message), String.Format("{0} Failed", _action),
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Exclamation);
            }

            // Runs whether or not the action succeeded, so the list shows files that were saved or
            // deleted.
            SessionNameListBox =  _sessionService.Enumerate("AutoSave");
        }

        public Visibility NegativeVSPPScrollVisibility 
        {
            get { return _negativeVSPPScrollVisibility; }
            set
            {
                Set(() => NegativeVSPPScrollVisibility, ref _negativeVSPPScrollVisibility, value);
            }
        }

        public Visibility NegativeVSDCScrollVisibility 
        {
            get { return _negativeVSDCScrollVisibility; }
            set
            {
                Set(() => NegativeVSDCScrollVisibility, ref _negativeVSDCScrollVisibility, value);
            }
        }

        public Visibility PositiveVSDCScrollVisibility 
        {
            get { return _positiveVSDCScrollVisibility; }
            set
            {
                Set(() => PositiveVSDCScrollVisibility, ref _positiveVSDCScrollVisibility, value);
            }
        }

		/// <summary>
		/// Written both by the notification handler and by SetOutputsFromPhysics, which runs after
		/// it and so sets the final value.
		/// </summary>
		public Visibility VOCMScrollVisibility
        {
            get { return _vocmScrollVisibility; }
            set
            {
                Set(() => VOCMScrollVisibility, ref _vocmScrollVisibility, value);
            }
        }

        /// <summary>
        /// Written by the notification handler and by TerminationResistanceToggle.
        /// </summary>
        public Visibility RTNBlockVisibility
        {
            get { return _rtnBlockVisibility; }
            set
            {
                Set(() => RTNBlockVisibility, ref _rtnBlockVisibility, value);
            }
        }

        public string TempPosVSPP
        {
            get { return _tempPosVSPP; }
            set { Set(() => TempPosVSPP, ref _tempPosVSPP, value); }
        }

        public string TempPosVSDC
        {
            get { return _tempPosVSDC; }
            set { Set(() => TempPosVSDC, ref _tempPosVSDC, value); }
        }

        public string TempNegVSPP
        {
            get { return _tempNegVSPP; }
            set { Set(() => TempNegVSPP, ref _tempNegVSPP, value); }
        }

        public string TempNegVSDC
        {
            get { return _tempNegVSDC; }
            set { Set(() => TempNegVSDC, ref _tempNegVSDC, value); }
        }

        /// <summary>
        /// Shift steps by 1.0, Ctrl by 0.01, Alt by 0.001, and otherwise by 0.1, so "1.000" becomes
        /// "1.100". The setter sends the new gain to Physics.
        /// </summary>
        private void TargetGainUp()
        {
            TargetGain = string.Format(@"{0:#,0.000}", (Convert.ToDouble(TargetGain) + GetPressedKeyValue()));
        }

        private void TargetGainDown()
        {        
             TargetGain = string.Format(@"{0:#,0.000}",(Convert.ToDouble(TargetGain) - GetPressedKeyValue()));
        }

        /// <summary>
        /// SetOutputsFromPhysics moves the RG box between 71,46 and 172,132 depending on the part
        /// type.
        /// </summary>
        public double RGBoundingBoxLeft
        {
            get { return _rgBoundingBoxLeft; }
            set
            {
                Set(() => RGBoundingBoxLeft, ref _rgBoundingBoxLeft, value);
            }
        }

        public double RGBoundingBoxTop
        {
            get { return _rgBoundingBoxTop; }
            set
            {
                Set(() => RGBoundingBoxTop, ref _rgBoundingBoxTop, value);
            }
        }

		public Visibility RGVisibility 
        { 
            get { return _rgVisibility; }
            set
            { 
                Set(() => RGVisibility, ref _rgVisibility, value);
            }
        }

		public Visibility RgToleranceVisibility 
        { 
            get { return _rgToleranceVisibility; }
            set
            { 
                Set(() => RgToleranceVisibility, ref _rgToleranceVisibility, value);
            }
        }

		/// <summary>
		/// Outside a refresh, the value is sent to Physics on every assignment, even when it is
		/// unchanged, since Set's result is not checked.
		/// </summary>
		public Boolean AltTerm 
        { 
            get { return _altTerm; }
            set
            {
                Set(() => AltTerm, ref _altTerm, value);
                if(!UpdateFromPhysics) {

                    _physics.AltTerm = value;
                }
            }
        }

        /// <summary>
        /// Only a source that is direct-coupled, single-ended and terminated can be Thevenized.
        /// There, true hides the RTN block and shows "Thev ON", while false shows the block
        /// according to TerminatedVisibility with "Thev OFF". Other direct-coupled circuits hide
        /// the button and clear AltTerm. Non-direct coupling does the same and also turns Physics's
        /// "UNTHEVENIZED" status back into "INIT".
        /// </summary>
        public void TerminationResistanceToggle(Boolean isThevenized)
        {
            var changedMode = false;

            if( _physics.Topology.Coupling.Equals(CouplingType.Direct) )
            {
				changedMode = isThevenized;

                if( _physics.Topology.Topology.Equals(TopologyType.SingleEnded) && _physics.Topology.Terminated )
                {
                    if(changedMode)
                    {
                        RTNBlockVisibility = Visibility.Hidden;

                        BtnNegativeSourceResVisibility = Visibility.Visible;
                        BtnNegativeSourceResText = "Thev ON";
                        AltTerm = true;
                    }
                    else
                    {
                        RTNBlockVisibility = TerminatedVisibility;

                        BtnNegativeSourceResVisibility = Visibility.Visible;
                        BtnNegativeSourceResText = "Thev OFF";
                        AltTerm = false;
                    }
                }
                else
                {
                    RTNBlockVisibility = TerminatedVisibility;

                        BtnNegativeSourceResVisibility = Visibility.Hidden;
                        BtnNegativeSourceResText = "Thev OFF";
                    AltTerm = false;
                }
            }
            else
            {
                RTNBlockVisibility = TerminatedVisibility;
                
                BtnNegativeSourceResVisibility = Visibility.Hidden;
                BtnNegativeSourceResText = "Thev OFF";
				if(_physics.PreviousNegSourceResStatus == "UNTHEVENIZED")
				{
					_physics.PreviousNegSourceResStatus = "INIT";
				}

				AltTerm = false;
			}
        }

		//AltHalf-Circuit

        public Visibility ShowAltRGs 
        { 
            get { return _showAltRGs; }
            set
            { 
                Set(() => ShowAltRGs, ref _showAltRGs, value);
            }
        }

        /// <summary>
        /// AltMidRG1 holds MidRG's scroll tag, and AltMidRG2 and AltMidRG3 hold the values
        /// GetScrollValue gives for that tag with false and with true; all three are written by
        /// SetOutputsFromPhysics in "#0.####" format.
        /// </summary>
        public string AltMidRG1 
        { 
            get { return _altMidRG1; }
            set
            { 
                Set(() => AltMidRG1, ref _altMidRG1, value);
            }
        }
        public string AltMidRG2 
        { 
            get { return _altMidRG2; }
            set
            { 
                Set(() => AltMidRG2, ref _altMidRG2, value);
            }
        }
        public string AltMidRG3 
        { 
            get { return _altMidRG3; }
            set
            { 
                Set(() => AltMidRG3, ref _altMidRG3, value);
            }
        }


        public Visibility BtnNegativeSourceResVisibility 
        { 
            get { return _btnNegativeSourceResVisibility; }
            set
            { 
                Set(() => BtnNegativeSourceResVisibility, ref _btnNegativeSourceResVisibility, value);
            }
        }

        /// <summary>
        /// Written by TerminationResistanceToggle and by each refresh; it shows "Thev ON" only
        /// while AltTerm is set.
        /// </summary>
        public String BtnNegativeSourceResText 
        { 
            get { return _btnNegativeSourceResText; }
            set
            { 
                Set(() => BtnNegativeSourceResText, ref _btnNegativeSourceResText, value);
            }
        }

		/// <summary>
		/// Returns Visible only when all three conditions hold, and Hidden otherwise.
		/// </summary>
		private Visibility showNegativeSourceResButton(Boolean isSingleEnded, Boolean isTerminated, Boolean isDirect)
		{
			Visibility tempStatus = (isSingleEnded && isTerminated && isDirect) ? Visibility.Visible : Visibility.Hidden;
            
			return tempStatus;
		}

        /// <summary>
        /// Lit by SetWarningBorder when the array holds the matching filter warning type.
        /// </summary>
        public Boolean WarningBorderFilter3dBFrequency
        {
            get { return _warningBorderFilter3dBFrequency; }
            private set
            {
                Set(() => WarningBorderFilter3dBFrequency, ref _warningBorderFilter3dBFrequency, value);
            }
        }

        public Boolean WarningBorderFilterSignalFrequency
        {
            get { return _warningBorderFilterSignalFrequency; }
            private set
            {
                Set(() => WarningBorderFilterSignalFrequency, ref _warningBorderFilterSignalFrequency, value);
            }
        }
    }
}
