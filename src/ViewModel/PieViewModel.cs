/*
 * Feeds a SciChart pie chart with the breakdown of noise contributions held by the shared Physics
 * model. The constructor creates six PieSegmentViewModel objects once and lists them in
 * SegmentsDataCollection. A refresh runs when a notification contains "Recalculate" but not
 * "AutoAlign", or contains "AlignDone". On refresh, UpdatePieValues overwrites each segment's
 * Value from Physics.PieSlices by position, and SetOutputsFromPhysics assigns a fresh collection
 * holding the same six objects. The class also exposes the running assembly's file version as
 * text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Media;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;
using SciChart.Charting.Visuals;
using DiffAmpCalc.Models;

namespace DiffAmpCalc.ViewModel
{
    public class PieViewModel : ViewModelBase
    {
        #region Constructors
        public PieViewModel()
        {
            _physics = ServiceLocator.Current.GetInstance<Physics>();
            Messenger.Default.Register<NotificationMessage<Physics>>(this, message =>
            {

                // A recalculation notification that also mentions "AutoAlign" is ignored. The
                // chart is then refreshed once when "AlignDone" arrives.
                if ((message.Notification.Contains("Recalculate") && !message.Notification.Contains("AutoAlign"))||
                              message.Notification.Contains("AlignDone"))                               
                {
                    SetOutputsFromPhysics();
                }
            });

            //Required for Pie Chart
            _voltageNoise = new PieSegmentViewModel() { Value = 100, Name = "Voltage Noise" };
            // Voltage noise starts at 100 and the others at 0, so before the first refresh the pie
            // shows a single full slice.
            _currentNoiseMinus = new PieSegmentViewModel() { Value = 0, Name = "Current Noise [–]" };
            _currentNoisePlus = new PieSegmentViewModel() { Value = 0, Name = "Current Noise [+]" };
            _gainResistorNoise = new PieSegmentViewModel() { Value = 0, Name = "Rg & Rt Noise" };
            _feedbackResistorNoise = new PieSegmentViewModel() { Value = 0, Name = "Rf Noise" };
            _vocmNoise = new PieSegmentViewModel { Value = 0, Name = "Vocm Noise" };

            // This order fixes the slice order and must match the PieSlices indices 0 to 5 read in
            // UpdatePieValues.
            SegmentsDataCollection = new ObservableCollection<IPieSegmentViewModel>()
            {
                VoltageNoise,
                CurrentNoiseMinus,
                CurrentNoisePlus,
                GainResistorNoise,
                FeedbackResistorNoise,
                VocmNoise
             };

        }

        #endregion Constructors
        #region Private fields

        private Physics _physics;
        private ObservableCollection<IPieSegmentViewModel> _segmentsDataCollection;
        private PieSegmentViewModel _voltageNoise;
        private PieSegmentViewModel _currentNoiseMinus;
        private PieSegmentViewModel _currentNoisePlus;
        private PieSegmentViewModel _gainResistorNoise;
        private PieSegmentViewModel _feedbackResistorNoise;
        private PieSegmentViewModel _vocmNoise;
        #endregion Private fields
        #region Private methods

        private void SetOutputsFromPhysics()
        {
            //Required for Pie Chart
            ObservableCollection<IPieSegmentViewModel> tempOCPie = new ObservableCollection<IPieSegmentViewModel>();
            // The values are written into the existing segment objects before they are gathered
            // into the new collection.
            UpdatePieValues();

            tempOCPie.Add(VoltageNoise);
            tempOCPie.Add(CurrentNoiseMinus);
            tempOCPie.Add(CurrentNoisePlus);
            tempOCPie.Add(GainResistorNoise);
            tempOCPie.Add(FeedbackResistorNoise);
            tempOCPie.Add(VocmNoise);
            // PieSegmentViewModel raises no change notification for Value. Assigning a new
            // collection instance gives Set a different reference, so PropertyChanged fires for
            // SegmentsDataCollection and the chart rebinds.
            SegmentsDataCollection = (tempOCPie);
        }

        private void UpdatePieValues()
        {
            // Only position matters: the keys are ignored, and at least six entries are required,
            // otherwise indexing throws ArgumentOutOfRangeException. Each value is rounded to one
            // decimal, so 42.36 becomes 42.4.
            List<KeyValuePair<string, double>> pieValues = _physics.PieSlices;

            double vn = Math.Round(pieValues[0].Value, 1);
            double cnl = Math.Round(pieValues[1].Value, 1);
            double cnh = Math.Round(pieValues[2].Value, 1);
            double rgt = Math.Round(pieValues[3].Value, 1);
            double rft = Math.Round(pieValues[4].Value, 1);
            double vnc = Math.Round(pieValues[5].Value, 1);

            VoltageNoise.Value = vn;
            CurrentNoiseMinus.Value = cnl;
            CurrentNoisePlus.Value = cnh;
            GainResistorNoise.Value = rgt;
            FeedbackResistorNoise.Value = rft;
            VocmNoise.Value = vnc;
        }

        #endregion Private methods

        #region Public properties

        /// <summary>
        /// Reads the FileVersion of the executing assembly's file on every get and prefixes it with
        /// "Version ".
        /// </summary>
        public string ProductVersion
        {

            get
            {
                string s = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
                return "Version " + s;
            }
        }

        #region "Piechart data"

        /// <summary>
        /// A plain data holder for one pie slice. Only Value and Name are assigned in this class;
        /// Percentage, IsSelected, Fill and Stroke are left at their defaults.
        /// </summary>
        public class PieSegmentViewModel : IPieSegmentViewModel
        {
            public double Value { get; set; }
            public double Percentage { get; set; }

            public bool IsSelected { get; set; }
            public string Name { get; set; }
            public Brush Fill { get; set; }
            public Brush Stroke { get; set; }
        }

        /// <summary>
        /// The setter is private, so only this class can replace the collection. Each replacement
        /// notifies bindings.
        /// </summary>
        public ObservableCollection<IPieSegmentViewModel> SegmentsDataCollection
        {
            get { return _segmentsDataCollection; }
            private set { Set(() => SegmentsDataCollection, ref _segmentsDataCollection, value); }
        }

        /// <summary>
        /// The segment properties always point to the same objects created in the constructor.
        /// Their private setters are not called after construction.
        /// </summary>
        public PieSegmentViewModel VoltageNoise
        {
            get { return _voltageNoise; }
            private set { Set(() => VoltageNoise, ref _voltageNoise, value); }
        }
        public PieSegmentViewModel CurrentNoiseMinus
        {
            get { return _currentNoiseMinus; }
            private set { Set(() => CurrentNoiseMinus, ref _currentNoiseMinus, value); }
        }
        public PieSegmentViewModel CurrentNoisePlus
        {
            get { return _currentNoisePlus; }
            private set { Set(() => CurrentNoisePlus, ref _currentNoisePlus, value); }
        }
        public PieSegmentViewModel GainResistorNoise
        {
            get { return _gainResistorNoise; }
            private set { Set(() => GainResistorNoise, ref _gainResistorNoise, value); }
        }
        public PieSegmentViewModel FeedbackResistorNoise
        {
            get { return _feedbackResistorNoise; }
            private set { Set(() => FeedbackResistorNoise, ref _feedbackResistorNoise, value); }
        }
        public PieSegmentViewModel VocmNoise
        {
            get { return _vocmNoise; }
            private set { Set(() => VocmNoise, ref _vocmNoise, value); }
        }

        #endregion "Piechart data"
        #endregion Public properties
    }
}
