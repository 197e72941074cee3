/*
 * Connects the circuit's boundary settings (tolerance, output load, topology, coupling,
 * termination, input tracking and auto offset) to a shared Physics model, and turns Physics'
 * warning, clipping and guidance results into bindable text and visibility. Property setters push
 * user changes into Physics. The topology-related setters batch their writes with a scope counter,
 * so Physics.Topology is replaced only once, by a new TopologyInfo, after a chain of nested
 * checkbox changes settles. A messenger handler for "Recalculate" and "PowerConsumption"
 * notifications copies warnings, clipping and guidance back from Physics and rebuilds the
 * messages. Session saving reads Physics directly, and restoring drives the public setters in a
 * fixed order so termination is applied after coupling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using DiffAmpCalc.Models;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;

namespace DiffAmpCalc.ViewModel
{
    using DiffAmpCalc.Services;

    /// <summary>
    /// Also serves as a session contributor: GetSessionData and PopulateFromSession at the end save
    /// and restore the same settings that the setters here write into Physics.
    /// </summary>
    public class BoundaryViewModel : ViewModelBase, ISessionContributor
    {
        #region Fields

        /// <summary>
        /// Model that every setter writes into and the message handler reads from; resolved from
        /// the service locator in the constructor.
        /// </summary>
        private Physics _physics;

        private OutputLoadType _load;
        private ToleranceType _tolerance;
        private TopologyType _topology;
        /// <summary>
        /// Nesting depth of topology edits. Only the exit that brings it back to zero rebuilds
        /// Physics.Topology. Example: the Terminate setter enters (1), a nested ACCoupled setter
        /// enters (2), its nested ACCoupled2 setter enters (3) and exits (2), ACCoupled exits (1),
        /// and the final Terminate exit (0) makes the single write.
        /// </summary>
        private int _topologyScopeCounter = 0;
        /// <summary>
        /// The setters keep _acCoupled and _acCoupled2 mutually exclusive; if both were true,
        /// ExitTopologyScope would pick AC.
        /// </summary>
        private bool _acCoupled = false;
        private bool _acCoupled2 = false;
        private bool _terminate;
        private bool _inputTracking = false;
        private bool _autoOffset = false;
        /// <summary>
        /// Coupling remembered across Terminate toggles so that re-terminating can restore the
        /// pre-termination option; PopulateFromSession resets it to Direct before restoring.
        /// </summary>
        private CouplingType _savedCoupling = CouplingType.Direct;
        /// <summary>
        /// Label of the first AC checkbox; the Terminate setter switches it between "AC Coupled"
        /// and "AC Coupled 1".
        /// </summary>
        private string _acCoupled1CheckboxName = "AC Coupled";

        /// <summary>
        /// Canvas whose TerminatedVisibility is copied into RTNBlockVisibility after coupling or
        /// termination changes, and whose Vcc/Vee warning borders decide whether auto align is
        /// enabled.
        /// </summary>
        private CanvasViewModel _canvas;
        private Visibility _inputTrackingVisibility = Visibility.Visible;

        /// <summary>
        /// Re-entrancy guards for the Tolerance, CircuitTopology and LoadModel setters: an
        /// assignment that arrives while Set is already running for the same property skips Set,
        /// leaves changed false and does not write to Physics.
        /// </summary>
        private bool _nestingTolerance;
        private bool _nestingTopology;
        private bool _nestingLoad;
        #endregion

        #region Data Bindings

        #region Constructor

        public BoundaryViewModel()
        {
            // Both services must be resolved before any property is assigned, because the setters
            // below write through _physics and the coupling setters through _canvas.
            _physics = ServiceLocator.Current.GetInstance<Physics>();
            _canvas = ServiceLocator.Current.GetInstance<CanvasViewModel>();

            // Set initial state
            Tolerance = _physics.Tolerance;

            // Copies Physics.Topology into the checkbox properties inside one topology scope, so
            // their setters do not write partial TopologyInfo objects back while the state loads.
            RefreshTopology();

            // The value comes from Physics, so if the setter sees a change it writes back the same
            // value.
            LoadModel = _physics.OutputLoad;

            // Initial warning state is taken from Physics directly; the messages themselves are
            // not built until the first matching notification arrives.
            WarningArray = this._physics.WarningArray;
            WarningCodeArray = this._physics.WarningCodeArray;
            WarningInfoVsMin = this._physics.WarningInfoVsMin;
            WarningInfoVsMax = this._physics.WarningInfoVsMax;
            WarningInfoRg = this._physics.WarningInfoRg;

            // Only the guidance type is stored here; header, message and visibility are filled in
            // by UpdateGuidanceModel on the first Recalculate message.
            GuidanceModel = _physics.Guidance;

            this.ClippingCode = this._physics.ClippingCode;

            // The setters update the ON/OFF text only when the value changes. When Physics holds
            // false, the setter sees no change, so the text lines below set it explicitly;
            // otherwise it would stay null.
            InputTracking = this._physics.InputTracking;
            AutoOffset = this._physics.AutoOffset;
            InputTrackingText = this._physics.InputTracking ? "ON" : "OFF";
            AutoOffsetText = this._physics.AutoOffset ? "ON" : "OFF";

            // Each command toggles its setting through the property setters, so Physics and the
            // ON/OFF text follow the button.
            this.AutoAlignCommand = new RelayCommand(this.AutoAlignClick);
            this.InputTrackingCommand = new RelayCommand(this.InputTrackingClick);
            this.AutoOffsetCommand = new RelayCommand(this.AutoOffsetClick);

            // Register to recalculate messages
            Messenger.Default.Register<NotificationMessage<Physics>>(
                this,
                message =>
                {
                    // Substring matching: one notification whose text contains both keywords runs
                    // both blocks.
                    if (message.Notification.Contains("Recalculate"))
                    {
                        // The input tracking control is hidden only for a non-differential
                        // topology with auto offset on; a differential topology always shows it.
                        if (_physics.Topology.Topology == TopologyType.Differential)
                            InputTrackingVisibility = Visibility.Visible;
                        else InputTrackingVisibility = this.AutoOffset ? Visibility.Hidden : Visibility.Visible;
                        // The flags must be copied first, because UpdateWarningMessage reads
                        // WarningArray, WarningCodeArray and ClippingCode from this object rather
                        // than from Physics.
                        this.SetWarningFlagFromPhysics();
                        this.SetGuidanceFlagFromPhysics();
                        this.UpdateWarningMessage(this._physics.WarningInfoVsMin, this._physics.WarningInfoVsMax, this._physics.WarningInfoRg);
                        this.UpdateGuidanceModel(this._physics.Guidance);
                        // Runs after the warnings are refreshed, using the clipping state and
                        // canvas borders from the same recalculation.
                        this.UpdateAutoAlign();
                    }
                    // A power notification refreshes only the warnings and clipping; guidance and
                    // auto align are left unchanged.
                    if (message.Notification.Contains("PowerConsumption"))
                    {
                        this.SetWarningFlagFromPhysics();
                        this.UpdateWarningMessage(this._physics.WarningInfoVsMin, this._physics.WarningInfoVsMax, this._physics.WarningInfoRg);
                    }
                });

            // Don't update our state if we're in design mode
            if (IsInDesignMode) { return; }
        }

        /// <summary>
        /// Must be paired with ExitTopologyScope; every caller here calls both within one setter.
        /// </summary>
        private void EnterTopologyScope() { _topologyScopeCounter++; }

        /// <summary>
        /// Closes one level of topology scope. At the outermost level it derives the coupling from
        /// the checkbox fields, with AC taking priority over ACPreTermination, and Direct when
        /// neither is set. It then publishes a new TopologyInfo with the current topology and
        /// termination.
        /// </summary>
        private void ExitTopologyScope()
        {
            // Pre-decrement: an inner exit still leaves a positive count and returns without
            // touching Physics.
            if (--_topologyScopeCounter > 0) { return; }

            var couplingType = CouplingType.Direct;
            if (_acCoupled) couplingType = CouplingType.AC;
            else if (_acCoupled2) couplingType = CouplingType.ACPreTermination;

            // The whole TopologyInfo is replaced rather than edited, so topology, coupling and
            // termination always reach Physics together.
            _physics.Topology =
                new TopologyInfo(_topology, couplingType, _terminate);

            // The check above lets zero and negative counts through; resetting here makes the next
            // scope start from zero even if exits ever outnumbered enters.
            _topologyScopeCounter = 0;
        }

        /// <summary>
        /// Loads this view model's topology state from Physics, for example in the constructor,
        /// without writing intermediate states back.
        /// </summary>
        private void RefreshTopology()
        {
            EnterTopologyScope();

            // The CircuitTopology setter opens its own scope, but with this outer scope open its
            // exit does not write.
            CircuitTopology = _physics.Topology.Topology;

            // Any coupling value not covered by these three branches leaves both checkbox flags as
            // they were.
            if (_physics.Topology.Coupling == CouplingType.Direct)
            {
                ACCoupled = false;
                ACCoupled2 = false;
            }
            else if (_physics.Topology.Coupling == CouplingType.AC)
            {
                ACCoupled = true;
                ACCoupled2 = false;
            }
            else if (_physics.Topology.Coupling == CouplingType.ACPreTermination)
            {
                ACCoupled = false;
                ACCoupled2 = true;
            }

            // Assigned last, so the Terminate setter's branches see the coupling flags already
            // loaded. It also writes EnableTerminationResistors and AltTerm through its own logic.
            Terminate = _physics.Topology.Terminated;

            ExitTopologyScope();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Input Tracking. Checkbox
        /// </summary>
        public bool InputTracking
        {
            get
            {
                return this._inputTracking;
            }

            set
            {
                // Set returns true only when the value actually changes, after raising
                // PropertyChanged; an unchanged assignment skips the Physics write and the text
                // update.
                if (Set(() => InputTracking, ref this._inputTracking, value))
                {
                    _physics.InputTracking = this._inputTracking;
                    InputTrackingText = this._inputTracking ? "ON" : "OFF";
                }
            }

        }

        /// <summary>
        /// Auto Offset Tracking. Checkbox
        /// </summary>
        public bool AutoOffset
        {
            get
            {
                return this._autoOffset;
            }

            set
            {
                if (Set(() => AutoOffset, ref this._autoOffset, value))
                {
                    // Turning auto offset on first snapshots the current PositiveVSDC and
                    // NegativeVSDC as strings into the Temp fields. Turning it off leaves the Temp
                    // values as they were. The snapshot is taken before Physics.AutoOffset is
                    // written.
                    this._physics.TempPosVSDC = this._autoOffset ? this._physics.PositiveVSDC.ToString() : this._physics.TempPosVSDC;
                    this._physics.TempNegVSDC = this._autoOffset ? this._physics.NegativeVSDC.ToString() : this._physics.TempNegVSDC;
                    this._physics.AutoOffset = this._autoOffset;
                    this.AutoOffsetText = this._autoOffset ? "ON" : "OFF";
                }
            }
        }

        /// <summary>
        /// Input Tracking Visibility
        /// </summary>
        public Visibility InputTrackingVisibility
        {
            get
            {
                return this._inputTrackingVisibility;
            }
            set
            {
                Set(() => InputTrackingVisibility, ref this._inputTrackingVisibility, value);
            }
        }

        /// <summary>
        /// Output Load
        /// </summary>
        public OutputLoadType LoadModel
        {
            get
            {
                return _load;
            }
            set
            {
                // Guarded pattern: the field changes inside the guard, and Physics is written
                // after the guard is released, only by the outermost assignment that changed the
                // value.
                bool changed = false;
                if (!_nestingLoad)
                {
                    try
                    {
                        _nestingLoad = true;
                        changed = Set(() => LoadModel, ref _load, value);
                    }
                    finally
                    {
                        _nestingLoad = false;
                    }
                }

                if (changed)
                {
                    _physics.OutputLoad = _load;
                }
            }
        }

        /// <summary>
        /// Tolerance
        /// </summary>
        public ToleranceType Tolerance
        {
            get
            {
                return _tolerance;
            }

            set
            {
                bool changed = false;
                // Same guard pattern as LoadModel: a nested assignment during Set's change
                // notification is ignored and does not reach Physics.Tolerance.
                if (!_nestingTolerance)
                {
                    try
                    {
                        _nestingTolerance = true;
                        changed = Set(() => Tolerance, ref _tolerance, value);
                    }
                    finally
                    {
                        _nestingTolerance = false;
                    }
                }

                if (changed)
                {
                    _physics.Tolerance = _tolerance;
                }
            }
        }

        /// <summary>
        /// Differential or single ended.
        /// </summary>
        public TopologyType CircuitTopology
        {
            get
            {
                return _topology;
            }

            set
            {
                bool changed = false;
                // Same guard as Tolerance. A real change is published by an immediate enter/exit
                // pair, so when no outer scope is open Physics.Topology is rebuilt at once with
                // the current coupling and termination.
                if (!_nestingTopology)
                {
                    try
                    {
                        _nestingTopology = true;
                        changed = Set(() => CircuitTopology, ref _topology, value);
                    }
                    finally
                    {
                        _nestingTopology = false;
                    }
                }

                if (changed)
                {
                    EnterTopologyScope();
                    ExitTopologyScope();
                }
            }
        }

        /// <summary>
        /// Determines if the circuit is AC coupled.
        /// </summary>
        public bool ACCoupled
        {
            get
            {
                return _acCoupled;
            }

            set
            {
                // Runs only on a real change. The whole body sits in one topology scope, so
                // clearing ACCoupled2 below and this change produce a single Physics write.
                // Example: with ACCoupled2 on, checking this box sets _acCoupled, and the nested
                // ACCoupled2 = false opens and closes an inner scope. The outer exit then
                // publishes AC coupling.
                if (Set(() => ACCoupled, ref _acCoupled, value))
                {
                    EnterTopologyScope();

                    // While terminated, the remembered coupling is reset to Direct and then raised
                    // to AC below if this box is being checked.
                    if (this.Terminate)
                    {
                        this._savedCoupling = CouplingType.Direct;
                    }

                    if (value)
                    {
                        ACCoupled2 = false;
                        // Assigned after the nested ACCoupled2 setter, which would otherwise leave
                        // _savedCoupling at Direct.
                        if (this.Terminate) this._savedCoupling = CouplingType.AC;
                    }

                    ExitTopologyScope();

                    // AltTerm is cleared whenever this box ends up unchecked, including when the
                    // other AC checkbox clears it.
                    if (!value)
                        _physics.AltTerm = false;

                    // Copied after the topology write, so the canvas value reflects the coupling
                    // just published.
                    _canvas.RTNBlockVisibility = _canvas.TerminatedVisibility;
                }
            }
        }

        /// <summary>
        /// Determines if the circuit is AC coupled type 2. Larger bypass capacitors before the termination resistor.
        /// </summary>
        public bool ACCoupled2
        {
            get
            {
                return _acCoupled2;
            }

            set
            {
                // Mirror of the ACCoupled setter for the pre-termination coupling option, with the
                // same single-scope batching and the same saved-coupling handling.
                if (Set(() => ACCoupled2, ref _acCoupled2, value))
                {
                    EnterTopologyScope();

                    if (this.Terminate)
                    {
                        this._savedCoupling = CouplingType.Direct;
                    }

                    if (value)
                    {
                        ACCoupled = false;
                        // Assigned after the nested ACCoupled setter, which resets _savedCoupling
                        // to Direct while terminated.
                        if (this.Terminate) this._savedCoupling = CouplingType.ACPreTermination;
                    }

                    ExitTopologyScope();

                    if (!value)
                        _physics.AltTerm = false;

                    _canvas.RTNBlockVisibility = _canvas.TerminatedVisibility;
                }
            }
        }

        /// <summary>
        /// First AC-Coupled Checkbox name
        /// </summary>
        public string ACCoupled1CheckboxName
        {
            get
            {
                return this._acCoupled1CheckboxName;
            }

            set
            {
                Set(() => ACCoupled1CheckboxName, ref this._acCoupled1CheckboxName, value);
            }
        }

        /// <summary>
        /// Determines if there is a termination on the input to the opamp.
        /// </summary>
        public bool Terminate
        {
            get
            {
                return _terminate;
            }


            set
            {
                // All termination side effects are applied inside one scope, so termination and
                // any coupling adjustment reach Physics as one TopologyInfo.
                if (Set(() => Terminate, ref _terminate, value))
                {
                    EnterTopologyScope();

                    _physics.EnableTerminationResistors = value;

                    if (value)
                    {
                        ACCoupled1CheckboxName = "AC Coupled 1";
                        // When terminating with AC coupling on, the saved coupling decides the
                        // result: ACPreTermination moves the selection to ACCoupled2, and any
                        // other saved value keeps ACCoupled and records AC. Example: checking
                        // ACCoupled2 while terminated, unterminating (which turns it into
                        // ACCoupled and saves ACPreTermination), then terminating again restores
                        // ACCoupled2.
                        if (ACCoupled)
                        {

                            if (this._savedCoupling == CouplingType.AC)
                            {
                                ACCoupled = true;
                                ACCoupled2 = false;
                            }
                            if (this._savedCoupling == CouplingType.ACPreTermination)
                            {
                                ACCoupled = false;
                                ACCoupled2 = true;
                            }
                            else
                            {
                                ACCoupled = true;
                                ACCoupled2 = false;
                                this._savedCoupling = CouplingType.AC;
                            }
                        }
                        // A restored pre-termination coupling (ACCoupled2) is kept as it is.
                        else if (!ACCoupled2)
                        {
                            ACCoupled = false;
                            ACCoupled2 = false;
                        }

                        // For a selected part whose PartType is "2", the pre-termination option is
                        // disabled and cleared; for any other part it is enabled.
                        if (_physics.SelectedPart.PartType == "2")
                        {
                            EnableACCoupled2 = false;
                            ACCoupled2 = false;
                        }
                        else EnableACCoupled2 = true;
                    }
                    else
                    {
                        // Unterminating keeps AC coupling but folds ACCoupled2 into ACCoupled,
                        // because the label reverts to plain "AC Coupled". _savedCoupling records
                        // which option was active so that re-terminating can bring ACCoupled2
                        // back.
                        ACCoupled1CheckboxName = "AC Coupled";
                        if (this._acCoupled)
                        {
                            this._savedCoupling = CouplingType.AC;
                        }
                        else if (this._acCoupled2)
                        {
                            ACCoupled = true;
                            ACCoupled2 = false;
                            this._savedCoupling = CouplingType.ACPreTermination;
                        }
                        else
                        {
                            this._savedCoupling = CouplingType.Direct;
                        }
                        // Alternative termination only applies while terminated, so it is cleared
                        // together with termination.
                        _physics.AltTerm = false;
                    }

                    ExitTopologyScope();

                    // Copied after the scope closes, so it follows the topology that was just
                    // published.
                    _canvas.RTNBlockVisibility = _canvas.TerminatedVisibility;
                }
            }
        }

        /// <summary>
        /// Parametric warning message
        /// </summary>
        public string WarningMessage
        {
            get
            {
                return _warningMessage;
            }

            set
            {
                Set(() => WarningMessage, ref _warningMessage, value);
            }
        }

        #region Warnings and Guidance

        public RelayCommand AutoAlignCommand { get; private set; }

        public RelayCommand InputTrackingCommand { get; private set; }

        public RelayCommand AutoOffsetCommand { get; private set; }

        /// <summary>
        /// Warning message categories array. If more than one warning need to show at the same time.
        /// </summary>
        public WarningType[] WarningArray = new WarningType[] { };

        /// <summary>
        /// Warning message codes array. With categories for same warning column.
        /// </summary>
        public string[] WarningCodeArray = new string[] { };

        /// <summary>
        /// Holds the '|'-separated supply-voltage details copied from Physics. Unlike
        /// WarningInfoRg, its setter raises no change notification.
        /// </summary>
        public string WarningInfoVsMin
        {
            get
            {
                return this._warningInfoVsMin;
            }

            set
            {
                this._warningInfoVsMin = value;
            }
        }

        public string WarningInfoVsMax
        {
            get
            {
                return this._warningInfoVsMax;
            }

            set
            {
                this._warningInfoVsMax = value;
            }
        }

        /// <summary>
        /// Rg limit text that the "Too Low" RgText warning appends before the ohm sign.
        /// </summary>
        public string WarningInfoRg
        {
            get
            {
                return this._warningInfoRg;
            }

            private set
            {
                Set(() => WarningInfoRg, ref this._warningInfoRg, value);
            }
        }

        /// <summary>
        /// Clipping state from Physics. UpdateWarningMessage maps 0 to none, 1 to inputs, 2 to
        /// outputs and 3 to both; any other value leaves the clipping message empty and hidden.
        /// </summary>
        public int ClippingCode
        {
            get
            {
                return this._clippingCode;
            }

            private set
            {
                Set(() => ClippingCode, ref this._clippingCode, value);
            }
        }

        public string ClippingMessage
        {
            get
            {
                return this._clippingMessage;
            }

            set
            {
                Set(() => ClippingMessage, ref this._clippingMessage, value);
            }
        }

        private string _warningInfoVsMin = "";

        private string _warningInfoVsMax = "";

        private string _warningInfoRg = "";

        private string _warningMessage;

        private int _clippingCode = 0;

        private string _clippingMessage;

        /// <summary>
        /// Arrays are assigned by reference, so this object sees the same WarningArray and
        /// WarningCodeArray instances that Physics exposes.
        /// </summary>
        private void SetWarningFlagFromPhysics()
        {
            this.WarningArray = _physics.WarningArray;
            this.WarningCodeArray = _physics.WarningCodeArray;
            this.WarningInfoVsMin = _physics.WarningInfoVsMin;
            this.WarningInfoVsMax = _physics.WarningInfoVsMax;
            this.WarningInfoRg = _physics.WarningInfoRg;

            this.ClippingCode = _physics.ClippingCode;
        }

        private void SetGuidanceFlagFromPhysics()
        {
            this.GuidanceModel = _physics.Guidance;
        }

        /// <summary>
        /// Rebuilds the warning and clipping text from WarningArray, with WarningCodeArray read at
        /// the same index to choose the wording, so the code array must be at least as long.
        /// Everything is reset first so that cleared warnings disappear. Entries are joined with a
        /// blank-line separator, and an unknown category throws.
        /// </summary>
        private void UpdateWarningMessage(string infoVsMin, string infoVsMax, string infoRg)
        {
            // With no part selected, the method returns before the reset, so the previous text and
            // visibility stay.
            if (_physics.SelectedPart == null) return;

            this.WarningMessage = "";
            this.ClippingMessage = "";
            this.WarningVisibility = Visibility.Hidden;
            this.ClippingVisibility = Visibility.Hidden;

            string[] infoArray = new string[] { };

            for (int i = 0; i < this.WarningArray.Length; i++)
            {
                switch (this.WarningArray[i])
                {
                    // A None entry resets the text and visibility accumulated up to that point in
                    // the loop.
                    case WarningType.None:
                        this.WarningMessage = "";
                        this.WarningVisibility = Visibility.Hidden;
                        break;

                    case WarningType.VsMax:
                        // The detail string must split into at least three fields: total supply
                        // voltage, part name and limit, in that order, as used by the format
                        // string below.
                        infoArray = infoVsMax.Split('|');
                        // The text is added only for code "H", but the warning is made visible for
                        // any code.
                        if (this.WarningCodeArray[i] == "H")
                            this.WarningMessage += string.Format("Total supply voltage is {0}V, which exceeds the {1}’s max supply voltage of {2}V. Please reduce Vcc or increase Vee.", infoArray[0], infoArray[1], infoArray[2]);
                        this.WarningVisibility = Visibility.Visible;
                        break;

                    case WarningType.VsMin:
                        // Same three-field layout as VsMax; the text is added only for code "L".
                        infoArray = infoVsMin.Split('|');
                        if (this.WarningCodeArray[i] == "L")
                            this.WarningMessage += string.Format("Total supply voltage is {0}V, which is below the {1}’s min supply voltage of {2}V. Please increase Vcc or reduce Vee.", infoArray[0], infoArray[1], infoArray[2]);
                        this.WarningVisibility = Visibility.Visible;
                        break;

                    case WarningType.Vocm:

                        if (this.WarningCodeArray[i] == "H")
                            this.WarningMessage += "Attempted to exceed VocmMax spec.";
                        if (this.WarningCodeArray[i] == "L")
                            this.WarningMessage += "Attempted to violate VocmMin spec.";
                        this.WarningVisibility = Visibility.Visible;

                        break;

                    case WarningType.OffsetP:

                        if (this.WarningCodeArray[i] == "H")
                            this.WarningMessage += "Non - Inverting Source dc bias is excessive.";

                        if (this.WarningCodeArray[i] == "L")
                            this.WarningMessage += "Non - Inverting Source dc bias is excessive.";

                        this.WarningVisibility = Visibility.Visible;
                        break;

                    case WarningType.OffsetN:

                        if (this.WarningCodeArray[i] == "H")
                            this.WarningMessage += "Inverting Source dc bias is excessive.";

                        if (this.WarningCodeArray[i] == "L")
                            this.WarningMessage += "Inverting Source dc bias is excessive.";

                        this.WarningVisibility = Visibility.Visible;
                        break;

                    case WarningType.AmpP:
                        if (this.WarningCodeArray[i] == "H")
                            this.WarningMessage += "Non-Inverting Source p-p amplitude is excessive.";

                        if (this.WarningCodeArray[i] == "L")
                            this.WarningMessage += "Non-Inverting Source p-p amplitude cannot be less than zero.";

                        this.WarningVisibility = Visibility.Visible;
                        break;

                    case WarningType.AmpN:
                        if (this.WarningCodeArray[i] == "H")
                            this.WarningMessage += "Inverting Source p-p amplitude is excessive.";

                        if (this.WarningCodeArray[i] == "L")
                            this.WarningMessage += "Inverting Source p-p amplitude cannot be less than zero.";

                        this.WarningVisibility = Visibility.Visible;
                        break;

                    case WarningType.RsP:
                        // Each code selects one explanation of the source-resistance and
                        // termination rule; a code not listed adds no text but still shows the
                        // warning.
                        if (this.WarningCodeArray[i] == "RsP")
                            this.WarningMessage += "Attempted to increase Rs above Rin. Increase Rg if higher Rs is required.";

                        if (this.WarningCodeArray[i] == "Rg")
                            this.WarningMessage += "Attempted to cause Rin to go below Rs. Rs is reduced to match Rin.";

                        if (this.WarningCodeArray[i] == "R")
                            this.WarningMessage += "Improper termination Reduce Rs or increase Rg.";

                        if (this.WarningCodeArray[i] == "R1")
                            this.WarningMessage += "Series Termination. Rin=Rs. RTP=HI-Z.";

                        if (this.WarningCodeArray[i] == "Terminate")
                            this.WarningMessage += "Source Resistance is set to the highest value that supports proper termination.";

                        this.WarningVisibility = Visibility.Visible;

                        break;

                    case WarningType.RgText:

                        if (this.WarningCodeArray[i] == "Low")
                            this.WarningMessage += "Attempted to reduce Rin below Rs. Cannot reduce Rg any further unless unterminating or reducing the source resistance.";

                        if (this.WarningCodeArray[i] == "Terminate")
                            this.WarningMessage += "Rg increased to its lowest value that supports proper termination.";

                        // Appends the Rg value passed in by the caller, taken from
                        // Physics.WarningInfoRg.
                        if (this.WarningCodeArray[i] == "Too Low")
                            this.WarningMessage += "Rg is too low to properly terminate. Increase Rg to at least " + infoRg + " Ω";
                        this.WarningVisibility = Visibility.Visible;

                        break;

                    case WarningType.RgScroll:

                        this.WarningMessage += "Attempted to reduce Rin below Rs. Increase Rg or decrease Rs.";
                        this.WarningVisibility = Visibility.Visible;

                        break;

                    case WarningType.Gain:

                        this.WarningMessage += "Current value of gain reduces Rin below Rs. Increase Gain.";
                        this.WarningVisibility = Visibility.Visible;

                        break;

                    case WarningType.AutoOffset:

                        if (this.WarningCodeArray[i] == "H")
                            this.WarningMessage += "Vocm is at its maximum. Cannot go higher to center outputs.";

                        if (this.WarningCodeArray[i] == "L")
                            this.WarningMessage += "Vocm is at its minimum. Cannot go lower to center outputs.";

                        this.WarningVisibility = Visibility.Visible;

                        break;
                    // With other warnings listed as well, the power warning omits its advice
                    // sentence to keep the combined text shorter.
                    case WarningType.Power:
                        if (this.WarningArray.Length > 1)
                        {
                            this.WarningMessage += "High Power Dissipation. Junction temperature exceeded 150°C.";
                        }
                        else
                        {
                            this.WarningMessage += "High Power Dissipation. Junction temperature exceeded 150°C. Reduce supply voltage or select a part with lower quiescent current.";
                        }
                        this.WarningVisibility = Visibility.Visible;

                        break;

                    default:
                        // Any category not handled above stops the update with an exception
                        // instead of silently dropping a warning.
                        throw new ArgumentOutOfRangeException("UpdateWarningMessage");
                }

                // The separator goes only between entries, so one warning produces no trailing
                // blank lines.
                if (i < this.WarningArray.Length - 1)
                    this.WarningMessage += " \n\n ";
            }

            // Every nonzero clipping code also makes the warning area visible, so clipping is
            // shown even when WarningArray is empty.
            switch (this.ClippingCode)
            {
                case 0: //No Clipping
                    this.ClippingMessage = "";
                    this.ClippingVisibility = Visibility.Hidden;
                    break;

                case 1: // Inputs clipped
                    this.ClippingMessage = "Amplifier inputs are clipped";
                    this.ClippingVisibility = Visibility.Visible;
                    this.WarningVisibility = Visibility.Visible;
                    break;

                case 2: // Outputs clipped
                    this.ClippingMessage = "Amplifier outputs are clipped";
                    this.ClippingVisibility = Visibility.Visible;
                    this.WarningVisibility = Visibility.Visible;
                    break;

                case 3: // Inputs and outputs clipped
                    this.ClippingMessage = "Amp inputs and outputs are clipped";
                    this.ClippingVisibility = Visibility.Visible;
                    this.WarningVisibility = Visibility.Visible;
                    break;
            }
        }

        private Visibility _warningviz;

        /// <summary>
        /// Gets the warning visibility
        /// </summary>
        public Visibility WarningVisibility
        {
            get
            {
                return this._warningviz;
            }

            private set
            {
                Set(() => WarningVisibility, ref this._warningviz, value);
            }
        }

        private Visibility _clippingviz;

        /// <summary>
        /// Gets the clipping visibility
        /// </summary>
        public Visibility ClippingVisibility
        {
            get
            {
                return this._clippingviz;
            }

            private set
            {
                Set(() => ClippingVisibility, ref this._clippingviz, value);
            }
        }

        private Visibility _guidanceviz;

        /// <summary>
        /// Gets the guidance visibility
        /// </summary>
        public Visibility GuidanceVisibility
        {
            get
            {
                return this._guidanceviz;
            }

            private set
            {
                Set(() => GuidanceVisibility, ref this._guidanceviz, value);
            }
        }

        private string _guidanceHeader;

        public string GuidanceHeader
        {
            get
            {
                return this._guidanceHeader;
            }

            set
            {
                Set(() => GuidanceHeader, ref this._guidanceHeader, value);
            }
        }

        private GuidanceType _guidanceModel;

        public GuidanceType GuidanceModel
        {
            get
            {
                return this._guidanceModel;
            }

            private set
            {
                Set(() => GuidanceModel, ref this._guidanceModel, value);
            }
        }

        private string _guidanceMessage;

        public string GuidanceMessage
        {
            get
            {
                return this._guidanceMessage;
            }

            set
            {
                Set(() => GuidanceMessage, ref this._guidanceMessage, value);
            }
        }

        /// <summary>
        /// Sets header, message and visibility for the guidance type. Visibility is hidden before
        /// the part check, so with no part selected guidance is hidden and the old text is kept. An
        /// unknown type throws.
        /// </summary>
        private void UpdateGuidanceModel(GuidanceType type)
        {
            this.GuidanceVisibility = Visibility.Hidden;
            if (_physics.SelectedPart == null) return;

            switch (type)
            {
                case GuidanceType.None:
                    GuidanceHeader = "";
                    GuidanceMessage = "";
                    this.GuidanceVisibility = Visibility.Hidden;
                    break;

                case GuidanceType.AD8137:
                    GuidanceHeader = "AD8137";
                    GuidanceMessage = "Keep Rf + Rg > 2k to avoid output stage problems.";
                    this.GuidanceVisibility = Visibility.Visible;
                    break;

                case GuidanceType.ADA4927A:
                    GuidanceHeader = "ADA4927";
                    GuidanceMessage = "Current feedback amplifier. Rf must be 250 ohms or higher. Increase Gain or Rg to increase Rf to 250 ohms or higher.";
                    this.GuidanceVisibility = Visibility.Visible;
                    break;

                case GuidanceType.ADA4927B:
                    GuidanceHeader = "ADA4927";
                    GuidanceMessage = "Bandwidth is reduced for Rf > 700 ohms. Reduce Gain or reduce Rg until Rf is less or equal to 700 ohms.";
                    this.GuidanceVisibility = Visibility.Visible;
                    break;

                case GuidanceType.ADA4937:
                    GuidanceHeader = "ADA4937";
                    GuidanceMessage = "Amplifier gain must be 0.8 or higher for stability. Increase Gain to 0.8 or higher.";
                    this.GuidanceVisibility = Visibility.Visible;
                    break;

                case GuidanceType.ADA4938:
                    GuidanceHeader = "ADA4938";
                    GuidanceMessage = "Amplifier gain must be 0.8 or higher for stability. Increase Gain to 0.8 or higher.";
                    this.GuidanceVisibility = Visibility.Visible;
                    break;

                case GuidanceType.ADA4939:
                    GuidanceHeader = "ADA4939";
                    GuidanceMessage = "Amplifier gain must be 1.5 or higher for stability. Increase Gain to 1.5 or higher.";
                    this.GuidanceVisibility = Visibility.Visible;
                    break;

                case GuidanceType.General:
                    GuidanceHeader = "General Rule";
                    GuidanceMessage = "Rf is too large." +
                        "Keep Rf below 5k to minimize the effect of the parasitic pole formed by Rf and the summing node capacitance." +
                        "Reduce Gain or reduce Rg until Rf is 5k or less.";
                    this.GuidanceVisibility = Visibility.Visible;
                    break;

                case GuidanceType.MinimumGain:
                    // Header and message come from the selected part instead of fixed text, so any
                    // part with a MinGain value can use this case.
                    GuidanceHeader = _physics.SelectedPartId;
                    GuidanceMessage = "Amplifier gain must be " + _physics.SelectedPart.MinGain + " or higher for stability. " +
                        "Increase Gain to " + _physics.SelectedPart.MinGain + " or higher.";
                    this.GuidanceVisibility = Visibility.Visible;
                    break;


                default:
                    throw new ArgumentOutOfRangeException("UpdateGuidanceModel");
            }
        }

        private Visibility _showAutoAlign;

        public Visibility ShowAutoAlign
        {
            get
            {
                return this._showAutoAlign;
            }

            private set
            {
                Set(() => ShowAutoAlign, ref this._showAutoAlign, value);
            }
        }

        private bool _enableAutoAlign;

        public bool EnableAutoAlign
        {
            get
            {
                return this._enableAutoAlign;
            }

            private set
            {
                Set(() => EnableAutoAlign, ref this._enableAutoAlign, value);
            }
        }

        /// <summary>
        /// Updates auto align button
        /// </summary>
        private void UpdateAutoAlign()
        {
            // While Physics reports that auto align is running, visibility is left alone, so the
            // button that AutoAlignClick collapsed stays hidden until the run ends.
            if (!_physics.InAutoAlign)
            {
                // Shown when either the inputs or the outputs are clipped; collapsed otherwise.
                ShowAutoAlign = (_physics.IsInputClipped || _physics.IsOutputClipped) 
                    ? Visibility.Visible 
                    : Visibility.Collapsed;
            }

            // Enabled only when the canvas flags neither a Vcc nor a Vee warning border.
            EnableAutoAlign = !_canvas.WarningBorderVcc && !_canvas.WarningBorderVee;
        }

        /// <summary>
        /// Auto align button click event
        /// </summary>
        private void AutoAlignClick()
        {
            // Collapsed before the call, so the button is already hidden if Physics reports
            // InAutoAlign during the next update.
            ShowAutoAlign = Visibility.Collapsed;
            _physics.AutoAlign();
        }

        private string _inputTrackingText;

        public string InputTrackingText
        {
            get
            {
                return this._inputTrackingText;
            }

            set
            {
                Set(() => InputTrackingText, ref this._inputTrackingText, value);
            }
        }

        private string _autoOffsetText;

        public string AutoOffsetText
        {
            get
            {
                return this._autoOffsetText;
            }

            set
            {
                Set(() => AutoOffsetText, ref this._autoOffsetText, value);
            }
        }

        /// <summary>
        /// Input Tracking click event
        /// </summary>
        private void InputTrackingClick()
        {
            // Goes through the property setter so Physics.InputTracking and the ON/OFF text are
            // updated together.
            InputTracking = !InputTracking;
        }

        /// <summary>
        /// Auto Offset click event
        /// </summary>
        private void AutoOffsetClick()
        {
            // Goes through the setter so the Temp voltage snapshot, Physics.AutoOffset and the
            // text follow the toggle.
            AutoOffset = !AutoOffset;
        }

        #endregion

        #endregion

        #endregion

        #region ISessionContributor Implementation

        /// <summary>
        /// Values are read from Physics rather than the local fields. Enums are saved by name and
        /// bools as "True"/"False", which is the form PopulateFromSession compares against and
        /// parses.
        /// </summary>
        public Dictionary<string, string> GetSessionData()
        {
            return new Dictionary<string, string>()
            {
                { "Tolerance", _physics.Tolerance.ToString() },
                { "OutputLoad", _physics.OutputLoad.ToString() },
                { "Topology", _physics.Topology.Topology.ToString() },
                { "Coupling", _physics.Topology.Coupling.ToString() },
                { "Terminated", _physics.Topology.Terminated.ToString() },
                { "InputTracking", _physics.InputTracking.ToString()},
                { "AutoOffset", _physics.AutoOffset.ToString()}
            };
        }

        /// <summary>
        /// Restores in a fixed order: the saved coupling is cleared, then tolerance, load and
        /// topology are set (each writes Physics at once), then the coupling flags, and Terminate
        /// last so its branches see the restored coupling. A missing required key or an unknown
        /// enum name throws; InputTracking and AutoOffset fall back to false when absent.
        /// </summary>
        public void PopulateFromSession(Dictionary<string, string> session)
        {
            this._savedCoupling = CouplingType.Direct;
            Tolerance = (ToleranceType)Enum.Parse(typeof(ToleranceType), session["Tolerance"]);
            LoadModel = (OutputLoadType)Enum.Parse(typeof(OutputLoadType), session["OutputLoad"]);
            CircuitTopology = (TopologyType)Enum.Parse(typeof(TopologyType), session["Topology"]);

            // An unrecognized coupling name matches no case and leaves the current checkbox flags
            // unchanged.
            switch (session["Coupling"])
            {
                case "Direct":
                    ACCoupled = false;
                    ACCoupled2 = false;
                    break;
                case "AC":
                    ACCoupled = true;
                    ACCoupled2 = false;
                    break;
                case "ACPreTermination":
                    ACCoupled = false;
                    ACCoupled2 = true;
                    break;
            }

            // Exact comparison with "True", matching the text bool.ToString() wrote in
            // GetSessionData.
            Terminate = session["Terminated"].Equals("True");

            if (session.ContainsKey("InputTracking"))
            {
                InputTracking = session["InputTracking"].Equals("True");
            }
            else
            {
                InputTracking = false;
            }

            if (session.ContainsKey("AutoOffset"))
            {
                AutoOffset = session["AutoOffset"].Equals("True");
            }
            else{
                AutoOffset = false;
            }
        }

        #endregion

        #region Decision Tree

        private bool _enableT2SF = true;

        public bool EnableT2SF
        {
            get
            {
                return this._enableT2SF;
            }

            set
            {
                Set(() => EnableT2SF, ref this._enableT2SF, value);
            }
        }

        /// <summary>
        /// Cleared by the Terminate setter for parts whose PartType is "2", and set again for other
        /// parts.
        /// </summary>
        private bool _enableACCoupled2 = true;

        public bool EnableACCoupled2
        {
            get
            {
                return this._enableACCoupled2;
            }

            set
            {
                Set(() => EnableACCoupled2, ref this._enableACCoupled2, value);
            }
        }

        #endregion
    }
}
