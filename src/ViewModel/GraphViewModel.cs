/*
 * Turns a SignalPropertySet into chart data for one plot: waveform and flat reference series for
 * the plus, minus and differential channels, supply and common-mode lines, a SciChart y axis, and
 * layout strings the view binds to. The constructor that gets a property set subscribes to
 * Messenger notifications. A message whose text contains "Recalculate" reruns LoadGraphs, but only
 * when the properties no longer equal the snapshot taken at the last load. LoadGraphs rebuilds the
 * series, settles the graph limits, then asks ZoomGraph for the y range; ZoomGraph also picks the
 * compact or extended layout and calls SetZeroVoltPos, which calls SetZeroVoltVisibility. Zoom
 * changes go through the ZoomLevel setter, which reruns ZoomGraph and redraws; ResetGraphZoom also
 * refreshes the volts-per-division text and the tick spacing.
 */
using System;
using System.Linq;
using System.Windows;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using DiffAmpCalc.Models;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;
using System.Linq.Expressions;
using SciChart.Data.Model;

namespace DiffAmpCalc.ViewModel
{
    /// <summary>
    /// Property setters go through ViewModelBase.Set, which stores the value and raises
    /// PropertyChanged only when the new value differs from the old one, so assigning an equal
    /// value does not notify the view.
    /// </summary>
    public class GraphViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Resolved from the service locator; LoadGraphs does nothing while its SelectedPart is
        /// null.
        /// </summary>
        Physics _physics;
        SignalPropertySet _properties;
        /// <summary>
        /// Copy of _properties taken at construction and after each reload; the Recalculate handler
        /// compares against it so that unchanged properties do not trigger a rebuild.
        /// </summary>
        SignalPropertySet _priorProperties;
        /// <summary>
        /// Floor values for the graph limits: LoadGraphs widens MaximumGraphLimit to at least 10
        /// and MinimumGraphLimit to at most -10.
        /// </summary>
        double maxGraphValue = 10;
        double minGraphValue = -10;
        /// <summary>
        /// Set by ZoomGraph from ZoomLevel and kept between calls, so a level outside 0 to 6 reuses
        /// the last multiplier, or 0 if no valid level has been seen yet.
        /// </summary>
        double zoomLimitMultiplier;

        /// <summary>
        /// One series per plotted trace; LoadGraphs replaces each one wholesale, and a trace that
        /// is hidden or has no AC data becomes null rather than empty.
        /// </summary>
        IDataSeries<double, double> _pACPoints;
        IDataSeries<double, double> _pDCPoints;
        IDataSeries<double, double> _nACPoints;
        IDataSeries<double, double> _nDCPoints;
        IDataSeries<double, double> _diffACPoints;
        IDataSeries<double, double> _diffDCPoints;
        IDataSeries<double, double> _vocmPoints;
        IDataSeries<double, double> _vccPoints;
        IDataSeries<double, double> _veePoints;
        IAxis _yAxis;

        /// <summary>
        /// Index from 0 to 6 into the zoom switches in ZoomGraph, SetVoltsPerDiv and SetGraphTicks;
        /// each step narrows the visible span.
        /// </summary>
        int _zoomLevel;
        /// <summary>
        /// Starting limits before the first LoadGraphs, which raises them to at least plus and
        /// minus 10.
        /// </summary>
        double _maximumGraphLimit = 5;
        double _minimumGraphLimit = -5;
        double _vcc = .1;
        double _vee = -.1;
        /// <summary>
        /// Holds the name of a ConsoleColor; LoadGraphs overwrites it with the ToString of the
        /// property set's ChangeBGColor.
        /// </summary>
        string _changeBGColor = ConsoleColor.Black.ToString();

        /// <summary>
        /// Layout values for the view, stored as text such as "160" or "-82, 60"; ZoomGraph and
        /// SetZeroVoltPos rewrite them on every zoom or reload.
        /// </summary>
        string _graphLabel = "";
        string _graphLabelPos = "";
        string _graphHeight = "";
        string _graphPosition = "";
        string _graphTopValMargin = "";
        string _graphBotValMargin = "";
        string _graphTopLineMargin = "";
        string _graphBotLineMargin = "";
        string _voltsPerDiv = "";
        string _voltsPerDivPos = "";
        /// <summary>
        /// Edges of the visible band as text, produced through Conversion.RoundToSignificantDigits;
        /// ZoomGraph parses them back to doubles for its boundary checks and range.
        /// </summary>
        string _boundaryValMax;
        string _boundaryValMin;
        string _zeroLabel = "0.0";
        string _zeroLabelPos = "";
        string _zeroLabelAlign = "";
        /// <summary>
        /// Midpoint of the plus AC trace as text; set only when ZoomLevel is not 0.
        /// </summary>
        string _midVal;
        Visibility _zeroLabelVisibility;
        bool _isInputGraph;
        bool _isOutputGraph;
        
        int[] ZoomFactor = {1, 2, 5, 10, 20, 50, 100};
        /// <summary>
        /// Highest zoom index, 6, the last case handled by the zoom switches.
        /// </summary>
        public int ZoomFactorCount = 6;

        double _verticalInterval;
        double _horizontalInterval;

        #endregion

        #region Properties
        public IDataSeries<double, double> PACPoints
        {
            get { return _pACPoints; }
            private set { Set(() => PACPoints, ref _pACPoints, value); }
        }

        public IDataSeries<double, double> PDCPoints
        {
            get { return _pDCPoints; }
            private set { Set(() => PDCPoints, ref _pDCPoints, value); }
        }

        public IDataSeries<double, double> NACPoints
        {
            get { return _nACPoints; }
            private set { Set(() => NACPoints, ref _nACPoints, value); }
        }

        public IDataSeries<double, double> NDCPoints
        {
            get { return _nDCPoints; }
            private set { Set(() => NDCPoints, ref _nDCPoints, value); }
        }

        public IDataSeries<double, double> DiffACPoints
        {
            get { return _diffACPoints; }
            private set { Set(() => DiffACPoints, ref _diffACPoints, value); }
        }

        public IDataSeries<double, double> DiffDCPoints
        {
            get { return _diffDCPoints; }
            private set { Set(() => DiffDCPoints, ref _diffDCPoints, value); }
        }

        public IDataSeries<double, double> VOCMPoints
        {
            get { return _vocmPoints; }
            private set { Set(() => VOCMPoints, ref _vocmPoints, value); }
        }

        public IDataSeries<double, double> VCCPoints
        {
            get { return _vccPoints; }
            private set { Set(() => VCCPoints, ref _vccPoints, value); }
        }

        public IDataSeries<double, double> VEEPoints
        {
            get { return _veePoints; }
            private set { Set(() => VEEPoints, ref _veePoints, value); }
        }

        public IAxis YAxis
        {
            get { return _yAxis; } 
            set { Set(() => YAxis, ref _yAxis, value); }
        }

        public int ZoomLevel
        {
            get { return _zoomLevel; }
            set
            {
                Set(() => ZoomLevel, ref _zoomLevel, value);
                // The setter body runs even when the level is unchanged, so ZoomGraph and the
                // redraw happen on every assignment; both read PACPoints and _properties and need
                // them to be non-null.
                YAxis.VisibleRange = ZoomGraph();
                ReDrawGraph();
            }
        }

        /// <summary>
        /// Set only by LoadGraphs, which takes the property set's limit and then widens it to the
        /// floor of 10.
        /// </summary>
        public double MaximumGraphLimit
        {
            get { return _maximumGraphLimit; }
            private set { Set(() => MaximumGraphLimit, ref _maximumGraphLimit, value); }
        }

        public double MinimumGraphLimit
        {
            get { return _minimumGraphLimit; }
            private set { Set(() => MinimumGraphLimit, ref _minimumGraphLimit, value); }
        }

        public double VerticalInterval
        {
            get { return _verticalInterval; }
            private set { Set(() => VerticalInterval, ref _verticalInterval, value); }
        }

        public double HorizontalInterval
        {
            get { return _horizontalInterval; }
            private set { Set(() => HorizontalInterval, ref _horizontalInterval, value); }
        }

        public double VCC
        {
            get { return _vcc; }
            private set { Set(() => VCC, ref _vcc, value); }
        }

        public double VEE
        {
            get { return _vee; }
            private set { Set(() => VEE, ref _vee, value); }
        }

        public string ChangeBGColor
        {
            get { return _changeBGColor; }
            private set { Set(() => ChangeBGColor, ref _changeBGColor, value); }
        }

        public string GraphLabel
        {
            get { return _graphLabel; }
            private set { Set(() => GraphLabel, ref _graphLabel, value); }
        }

        public string GraphLabelPos
        {
            get { return _graphLabelPos; }
            private set { Set(() => GraphLabelPos, ref _graphLabelPos, value); }
        }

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

        public string GraphTopValMargin
        {
            get { return _graphTopValMargin; }
            private set { Set(() => GraphTopValMargin, ref _graphTopValMargin, value); }
        }

        public string GraphBotValMargin
        {
            get { return _graphBotValMargin; }
            private set { Set(() => GraphBotValMargin, ref _graphBotValMargin, value); }
        }

        public string GraphTopLineMargin
        {
            get { return _graphTopLineMargin; }
            private set { Set(() => GraphTopLineMargin, ref _graphTopLineMargin, value); }
        }

        public string GraphBotLineMargin
        {
            get { return _graphBotLineMargin; }
            private set { Set(() => GraphBotLineMargin, ref _graphBotLineMargin, value); }
        }

        public string VoltsPerDiv
        {
            get { return _voltsPerDiv; }
            private set { Set(() => VoltsPerDiv, ref _voltsPerDiv, value); }
        }

        public string VoltsPerDivPos
        {
            get { return _voltsPerDivPos; }
            private set { Set(() => VoltsPerDivPos, ref _voltsPerDivPos, value); }
        }

        public string BoundaryValMax
        {
            get { return _boundaryValMax; }
            set { Set(() => BoundaryValMax, ref _boundaryValMax, value); }
        }

        public string BoundaryValMin
        {
            get { return _boundaryValMin; }
            set {Set(() => BoundaryValMin, ref _boundaryValMin, value); }
        }

        public string ZeroLabel
        {
            get { return _zeroLabel; }
            set { Set(() => ZeroLabel, ref _zeroLabel, value); }
        }

        public string ZeroLabelPos
        {
            get { return _zeroLabelPos; }
            private set { Set(() => ZeroLabelPos, ref _zeroLabelPos, value); }
        }


        public string ZeroLabelAlign
        {
            get { return _zeroLabelAlign; }
            private set { Set(() => ZeroLabelAlign, ref _zeroLabelAlign, value); }
        }

        public string MidVal
        {
            get { return _midVal; }
            set { Set(() => MidVal, ref _midVal, value); }
        }


        public Visibility ZeroLabelVisibility
        {
            get { return _zeroLabelVisibility; }
            private set { Set(() => ZeroLabelVisibility, ref _zeroLabelVisibility, value); }
        }

        /// <summary>
        /// Copied from the property set; an input graph keeps the compact layout sizes even when a
        /// trace crosses the band.
        /// </summary>
        public bool isInputGraph
        {
            get { return _isInputGraph; }
            private set { Set(() => isInputGraph, ref _isInputGraph, value); }
        }

        /// <summary>
        /// Copied from the property set; output graphs never show the zero-volt label.
        /// </summary>
        public bool isOutputGraph
        {
            get { return _isOutputGraph; }
            private set { Set(() => isOutputGraph, ref _isOutputGraph, value); }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Parameterless path for the IoC container; with a null property set there is no message
        /// subscription and no snapshot, and LoadGraphs exits without drawing.
        /// </summary>
        [PreferredConstructor]
        public GraphViewModel()
            : this(null)
        {
        }

        public GraphViewModel(SignalPropertySet properties)
        {
            // Physics comes from the global ServiceLocator, so it must be registered before this
            // view model is built.
            _physics = ServiceLocator.Current.GetInstance<Physics>();
            _properties = properties;            
            // All series start empty, so PACPoints is non-null until LoadGraphs replaces it.
            _pACPoints = new XyDataSeries<double, double>();            
            _pDCPoints = new XyDataSeries<double, double>();            
            _nACPoints = new XyDataSeries<double, double>();            
            _nDCPoints = new XyDataSeries<double, double>();            
            _diffACPoints = new XyDataSeries<double, double>();            
            _diffDCPoints = new XyDataSeries<double, double>();            
            _vccPoints = new XyDataSeries<double, double>();            
            _veePoints = new XyDataSeries<double, double>();            
            _vocmPoints = new XyDataSeries<double, double>();
            // AutoTicks is off, so grid lines fall every MajorDelta volts (1 at zoom 0) and
            // SetGraphTicks changes that spacing per level; GrowBy pads the range by a tenth of
            // its span at each end.
            _yAxis = new NumericAxis();
            _yAxis.DrawMajorBands = false;
            _yAxis.DrawMajorGridLines = true;
            _yAxis.DrawMajorTicks = false;
            _yAxis.DrawMinorGridLines = false;
            _yAxis.DrawMinorTicks = false;
            _yAxis.GrowBy = new DoubleRange(0.1, 0.1);            
            _yAxis.DrawLabels = false;
            _yAxis.AutoTicks = false;
            _yAxis.MajorDelta = 1;
            _yAxis.MinorDelta = 1;
            _yAxis.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;            
            _zoomLevel = 0;

            // Compact layout defaults, the same values ZoomGraph applies when no trace crosses the
            // band.
            _graphHeight = "160";
            _graphPosition = "168";

            if (_properties != null)
            {
                // Reloads only when the notification text contains "Recalculate" and the
                // properties differ from the last snapshot, then takes a new snapshot so that
                // repeated messages with no change are ignored.
                Messenger.Default.Register<GalaSoft.MvvmLight.Messaging.NotificationMessage<Physics>>(this,
                    message =>
                    {
                        if (message.Notification.Contains("Recalculate") && (_properties.Equals(_priorProperties) == false))
                        {
                            LoadGraphs();
                            _priorProperties = new SignalPropertySet(_properties);
                        }
                    });
            }

            if (_properties != null)
            {
                // Initial snapshot, so a Recalculate message loads the graphs only once the
                // properties differ from their state at construction.
                _priorProperties = new SignalPropertySet(_properties);
            }
        }

        #endregion

        #region Graphing Functions


        /// <summary>
        /// Function to either display or create a horizontal line with given amplitude
        /// </summary>
        private IDataSeries<double, double> PlotHorizontalGraph(double _point, int numpoints, bool showSource)
        {
            // Builds numpoints samples at x = 0, 1, ... numpoints-1, all at height _point; for
            // _point 2.5 and numpoints 3 that gives (0, 2.5), (1, 2.5), (2, 2.5). A count of 0 or
            // less gives an empty series.
            XyDataSeries<double, double> dataSeries = new XyDataSeries<double, double>();

            for (int i = 0; i < numpoints; i++)
            {
                dataSeries.Append(i, _point);
            }
            // A hidden trace is returned as null, so the chart has no series to draw for it.
            if (!showSource)
            {
                return null;
            }
            return dataSeries;
        }

        /// <summary>
        ///  Function to generate a sine wave from a given amplitude, offset, and interval
        /// </summary>
        private IDataSeries<double, double> PlotSineWaveGraph(double amplitude, double offset, double _interval, bool showSource)
        {
            double twoPi = Math.PI * 2;
            XyDataSeries<double, double> dataSeries = new XyDataSeries<double, double>();

            for (double i = 0; i < twoPi; i = i + .1, i = i + .1)
            {
                dataSeries.Append(i * 8 / twoPi, (offset + (amplitude * Math.Sin(i)) + _interval));
            }
            if (!showSource)
            {
                return null;
            }
            return dataSeries;
        }

        /// <summary>
        /// Function to plot a graph at an index given a set of data
        /// </summary>
        private IDataSeries<double, double> PlotWaveformByIndex(double[] _points, bool showSource)
        {
            // Each array element becomes one point with its index as x, so x spans 0 to Length-1;
            // {0.1, 0.4, -0.2} gives (0, 0.1), (1, 0.4), (2, -0.2).
            XyDataSeries<double, double> dataSeries = new XyDataSeries<double, double>();

            for (int i = 0; i < _points.Length; i++)
            {
                dataSeries.Append(i, _points[i]);
            }
            // As with the flat lines, a hidden trace comes back as null.
            if (!showSource)
            {
                return null;
            }
            return dataSeries;
        }

        /// <summary>
        /// Function to plot a randomized graph given a peak value (currently unused)
        /// </summary>
        private IDataSeries<double, double> PlotRandomGraph(double peak)
        {
            double twoPi = Math.PI * 2;
            XyDataSeries<double, double> dataSeries = new XyDataSeries<double, double>();

            Random number = new Random();

            for (double i = 0; i < twoPi; i = i + .1, i = i + .1)
            {
                dataSeries.Append((i * 8 / twoPi), (number.Next((int)(-100 * peak), (int)(100 * peak))) / 100.0);
            }

            return dataSeries;
        }

        /// <summary>
        /// Rebuilds all plotted series and graph settings from the current signal properties
        /// </summary>
        private void LoadGraphs()
        {
            // Locks on this instance so overlapping LoadGraphs calls run one after the other.
            lock (this)
            {
                // Nothing changes until a part is selected and a property set exists.
                if (_physics.SelectedPart != null && _properties != null)
                {
                        // AC traces use the sample arrays as given, and a null array or a hidden
                        // trace leaves the property null; DC traces are flat lines HorizontalWidth
                        // points long.
                        PACPoints = _properties.PlusChannel.VAC != null ? PlotWaveformByIndex(_properties.PlusChannel.VAC, _properties.PlusChannel.ShowVAC) : null;
                        PDCPoints = PlotHorizontalGraph(_properties.PlusChannel.VDC, _properties.HorizontalWidth, _properties.PlusChannel.ShowVDC);
                        NACPoints = _properties.MinusChannel.VAC != null ? PlotWaveformByIndex(_properties.MinusChannel.VAC, _properties.MinusChannel.ShowVAC) : null;
                        NDCPoints = PlotHorizontalGraph(_properties.MinusChannel.VDC, _properties.HorizontalWidth, _properties.MinusChannel.ShowVDC);
                        DiffACPoints = _properties.DifferentialChannel.VAC != null ? PlotWaveformByIndex(_properties.DifferentialChannel.VAC, _properties.DifferentialChannel.ShowVAC) : null;
                        DiffDCPoints = PlotHorizontalGraph(_properties.DifferentialChannel.VDC, _properties.HorizontalWidth, _properties.DifferentialChannel.ShowVDC);
                        // A limit is taken from the property set only when max >= min; an inverted
                        // pair is ignored and the previous limits stay.
                        if(_properties.MaximumGraphLimit >= _properties.MinimumGraphLimit)
                        {
                            MaximumGraphLimit = _properties.MaximumGraphLimit;
                        }
                        if(_properties.MinimumGraphLimit <= _properties.MaximumGraphLimit)
                        {
                            MinimumGraphLimit = _properties.MinimumGraphLimit;
                        }
                        // Each limit is then widened to the floor: max 3 and min -3 become 10 and
                        // -10, while max 12 and min -12 stay as they are.
                        if (maxGraphValue > MaximumGraphLimit)
                        {
                            MaximumGraphLimit = maxGraphValue;
                        }
                        if (minGraphValue < MinimumGraphLimit)
                        {
                            MinimumGraphLimit = minGraphValue;
                        }
                        // ZoomGraph runs after the channel series are rebuilt because it reads
                        // their YMin and YMax, so PACPoints must be non-null at this point.
                        YAxis.VisibleRange = ZoomGraph();
                        HorizontalInterval = _properties.HorizontalInterval;


                        // Supply and common-mode lines span the same HorizontalWidth as the
                        // channel DC lines.
                        VCCPoints = PlotHorizontalGraph(_properties.Vcc, _properties.HorizontalWidth, _properties.ShowVCC);
                        VEEPoints = PlotHorizontalGraph(_properties.Vee, _properties.HorizontalWidth, _properties.ShowVEE);
                        VOCMPoints = PlotHorizontalGraph(_properties.Vocm, _properties.HorizontalWidth, _properties.ShowVOCM);
                        ChangeBGColor = _properties.ChangeBGColor.ToString();
                        GraphLabel = _properties.GraphLabel;
                        VoltsPerDiv = VoltsPerDiv;
                        isInputGraph = _properties.isInputGraph;
                        isOutputGraph = _properties.isOutputGraph;
                        // Re-draw graphs
                        ReDrawGraph();
                }
            }
        }

        /// <summary>
        /// Function to adjust the value range ticks to display on the y axis on fixed increments
        /// </summary>
        private DoubleRange ZoomGraph()
        {
            DoubleRange graphRange;
            // Reading PACPoints here means ZoomGraph needs a non-null plus AC series; both
            // branches below replace this range.
            graphRange = new DoubleRange(double.Parse(PACPoints.YMin.ToString()), double.Parse(PACPoints.YMax.ToString()));
            //Zoom In Factors
            switch (ZoomLevel)
            {
                // Levels 0 to 6 give multipliers 1, 0.5, 0.2, 0.1, 0.05, 0.02 and 0.01. Other
                // levels match no case and keep the previous value.
                case 0:
                    zoomLimitMultiplier = 1.0;
                    break;
                case 1:
                    zoomLimitMultiplier = .5;
                    break;
                case 2:
                    zoomLimitMultiplier = .2;
                    break;
                case 3:
                    zoomLimitMultiplier = .1;
                    break;
                case 4:
                    zoomLimitMultiplier = .05;
                    break;
                case 5:
                    zoomLimitMultiplier = .02;
                    break;
                case 6:
                    zoomLimitMultiplier = .01;
                    break;
            }
            //Check boundaries for zoom
            if (ZoomLevel == 0)
            {
                // At zoom 0 the band runs from Vee to Vcc, each passed as text through
                // Conversion.RoundToSignificantDigits with 2.
                BoundaryValMin = Conversion.RoundToSignificantDigits(_properties.Vee.ToString(),2);
                BoundaryValMax = Conversion.RoundToSignificantDigits(_properties.Vcc.ToString(),2);
            }
            else
            {
                // Zoomed in, the band is centred on the midpoint of the plus AC trace and extends
                // half the supply span times the multiplier each way. Example: Vcc 5, Vee -5,
                // level 1 (0.5) and a trace from 1 to 3 give midpoint 2 and half-width 5 × 0.5 =
                // 2.5, so the band is -0.5 to 4.5 before the rounding helper.
                double midVal = ((double.Parse(PACPoints.YMax.ToString()) + double.Parse(PACPoints.YMin.ToString())) / 2);
                MidVal = Conversion.RoundToSignificantDigits(midVal.ToString(),2);
                BoundaryValMin = Conversion.RoundToSignificantDigits(Math.Round((double.Parse(MidVal) - (((_properties.Vcc - _properties.Vee)/2) * zoomLimitMultiplier)), 2).ToString(),2);
                BoundaryValMax = Conversion.RoundToSignificantDigits(Math.Round((double.Parse(MidVal) + (((_properties.Vcc - _properties.Vee) / 2) * zoomLimitMultiplier)), 2).ToString(),2);
            }
            //Check if graph needs to be toggled based on boundaries
            double posPACMax = PACPoints != null ? double.Parse(PACPoints.YMax.ToString()) : 0;
            // A null series counts as 0 for both of its extremes in the checks below.
            double posPACMin = PACPoints != null ? double.Parse(PACPoints.YMin.ToString()) : 0;
            double negPACMax = NACPoints != null ? double.Parse(NACPoints.YMax.ToString()) : 0;
            double negPACMin = NACPoints != null ? double.Parse(NACPoints.YMin.ToString()) : 0;
            double difPACMax = DiffACPoints != null ? double.Parse(DiffACPoints.YMax.ToString()) : 0;
            double difPACMin = DiffACPoints != null ? double.Parse(DiffACPoints.YMin.ToString()) : 0;
            double boundaryMax = double.Parse(BoundaryValMax);
            double boundaryMin = double.Parse(BoundaryValMin);
            // The plus and minus traces cross the top when their maximum exceeds the band's top,
            // the differential trace only when its maximum is also positive. Example: with a band
            // of -5 to 5, a minus trace peaking at 6 sets outsideLowerBuffer.
            bool outsideLowerBuffer = posPACMax > boundaryMax || negPACMax > boundaryMax || (difPACMax > 0 && difPACMax > boundaryMax);
            // At the bottom the plus trace counts at any minimum, while the minus and differential
            // traces count only when their minimum is negative; && binds tighter than ||, so the
            // last two terms form one condition.
            bool outsideUpperBuffer = posPACMin < boundaryMin || (negPACMin < 0 && negPACMin < boundaryMin) || (difPACMin < 0) && (difPACMin < boundaryMin);
            // Any crossing switches to the extended layout with a range padded beyond the band;
            // otherwise the compact layout shows exactly the band.
            if (outsideLowerBuffer || outsideUpperBuffer)
            {
                // When any waveform crosses the boundary limits,
                // adjust the graph to extended positions and change some labelPos to accomodate 
                GraphHeight = "275";
                GraphPosition = "115";                 //additional pixels up
                // Extended layout: a taller plot with shifted margins and label offsets, all as
                // text values for the view.
                GraphTopValMargin = "-82, 60";
                GraphBotValMargin = "-82, 56";          //additional pixels down
                GraphTopLineMargin = "0, 50";
                GraphBotLineMargin = "0, 66";         
                GraphLabelPos = "0, 70";
                VoltsPerDivPos = "5, 66";
                // The crossing flag is true on this path, so the zero-volt label is placed for the
                // extended geometry.
                SetZeroVoltPos(boundaryMin, boundaryMax, outsideLowerBuffer || outsideUpperBuffer);

                // An input graph goes back to the compact layout sizes but keeps the padded range
                // set below.
                if (isInputGraph)
                {
                    GraphHeight = "160";
                    GraphPosition = "168";
                    GraphTopValMargin = "-82, -5";
                    GraphBotValMargin = "-82, -12";
                    GraphTopLineMargin = "0, -17";
                    GraphBotLineMargin = "0, -1";
                    GraphLabelPos = "0, 5";
                    VoltsPerDivPos = "5, -3";
                    SetZeroVoltPos(boundaryMin, boundaryMax, outsideLowerBuffer || outsideUpperBuffer);
                }
                if(ZoomLevel == 0)
                {
                    // The band is padded on both sides by half the supply span times the
                    // multiplier. Example: zoom 0 with Vcc 5 and Vee -5 gives a band of -5 to 5
                    // after rounding and padding of 5, so the visible range is -10 to 10.
                    graphRange = new DoubleRange(double.Parse(BoundaryValMin)  - (((_properties.Vcc - _properties.Vee) / 2) * zoomLimitMultiplier), double.Parse(BoundaryValMax) + (((_properties.Vcc - _properties.Vee) / 2) * zoomLimitMultiplier));
                }
                else
                {
                    // Zoomed in, the padding shrinks with the multiplier: level 1 with the same
                    // supplies pads by 2.5 on each side.
                    graphRange = new DoubleRange(double.Parse(BoundaryValMin) - (((_properties.Vcc - _properties.Vee) / 2) * zoomLimitMultiplier), double.Parse(BoundaryValMax) + (((_properties.Vcc - _properties.Vee) / 2) * zoomLimitMultiplier));
                }
            }
            else
            {
                // When no boundaries are crossed, reset graphs and labels to default positions
                GraphHeight = "160";
                // Compact layout, the same sizes the constructor sets; the visible range is the
                // band itself.
                GraphPosition = "168";
                GraphTopValMargin = "-82, -5";
                GraphBotValMargin = "-82, -12";
                GraphTopLineMargin = "0, -17";
                GraphBotLineMargin = "0, -2";
                GraphLabelPos = "0, 5";
                VoltsPerDivPos = "5, -3";
                // The crossing flag is false on this path, so the zero label uses the compact
                // geometry.
                SetZeroVoltPos(boundaryMin, boundaryMax, outsideLowerBuffer || outsideUpperBuffer);
                graphRange = new DoubleRange(double.Parse(BoundaryValMin),double.Parse(BoundaryValMax));
            }
            return graphRange;
        }

        /// <summary>
        /// Places the zero-volt label from where 0 sits in the band. The ratio (max - |min|) / (max
        /// + |min|) is 0 for a symmetric band and moves toward 1 as the band shifts upward. It
        /// becomes an offset around 72 in the compact layout or 125 in the extended one, and
        /// ZeroLabelAlign decides whether that offset is measured for Top or Bottom.
        /// </summary>
        private void SetZeroVoltPos(double minBoundary, double maxBoundary, bool extendedGraph)
        {
            //Set position of the zero volt label
            double extendGraphOffset = 0;
            if (!extendedGraph) //Position Zero volt label 
            {
                //Find Y Value using this ymax and ymin, 
                double midVal = ((maxBoundary) - Math.Abs(minBoundary)) / ((maxBoundary) + Math.Abs(minBoundary));

                // The offset is 72 + 72 × ratio: 0.5 gives 108, which is above 72, so the label
                // aligns Bottom and is recomputed below. A symmetric band gives exactly 72 and
                // stays Top.
                string val = (72 + (midVal * 72)).ToString();
                ZeroLabelAlign = double.Parse(val) > 72 ? "Bottom" : "Top";

                if (ZeroLabelAlign == "Top")
                {
                    ZeroLabelPos = string.Format("-81, {0}", val); 
                }
                else
                {
                    // Bottom alignment measures the other way, 65 - 65 × ratio, so 0.5 gives 32.5
                    // and ZeroLabelPos becomes "-81, 32.5".
                    val = (65 - (midVal * 65)).ToString();
                    ZeroLabelPos = string.Format("-81, {0}", val);
                }
            }
            else
            {
                // The extended range is padded by half the band on each side, so the ratio uses
                // the widened bounds. Example: a band of -5 to 5 gives an offset of 5 and a ratio
                // of (10 - 10) / 20 = 0.
                extendGraphOffset = (maxBoundary - minBoundary)/2;

                double midVal = ((maxBoundary + extendGraphOffset) - Math.Abs(minBoundary - (extendGraphOffset))) / ((maxBoundary + extendGraphOffset) + Math.Abs(minBoundary - (extendGraphOffset)));

                string val = (125 + (midVal * 125)).ToString();
                // Here the test is >= 125, so a ratio of 0 aligns Bottom, whereas the compact
                // path's > 72 test aligns it Top.
                ZeroLabelAlign = double.Parse(val) >= 125 ? "Bottom" : "Top";

                if (ZeroLabelAlign == "Top")
                {
                    ZeroLabelPos = string.Format("-81, {0}", val);
                }
                else
                {
                    // A ratio of 0 gives 125 - 0 = 125 and ZeroLabelPos "-81, 125".
                    val = (125 - (midVal * 125)).ToString();
                    ZeroLabelPos = string.Format("-81, {0}", val);
                }
            }
            // extendGraphOffset is still 0 when the compact path ran.
            SetZeroVoltVisibility(minBoundary, maxBoundary, extendedGraph, extendGraphOffset);
        }

        /// <summary>
        /// Hides the label on output graphs and whenever 0 is not strictly inside the shown range.
        /// </summary>
        private void SetZeroVoltVisibility(double minBoundary, double maxBoundary, bool extendedGraph, double extendedGraphOffset)
        {
            if (!extendedGraph)
            {
                // Compact: a band of -5 to 5 shows the label, while 0 to 5 or 1 to 5 hides it.
                ZeroLabelVisibility = (isOutputGraph || !(minBoundary < 0 && maxBoundary > 0)) ? Visibility.Hidden : Visibility.Visible;
            }
            else
            {
                // Extended: the test uses the padded range and also hides the label when either
                // unpadded bound is exactly 0. A band of 0 to 5 pads to -2.5 to 7.5, which
                // contains 0, but the min == 0 term still hides it.
                ZeroLabelVisibility = (isOutputGraph || !((minBoundary - extendedGraphOffset) < 0 && (maxBoundary + extendedGraphOffset) > 0) || minBoundary == 0 || maxBoundary == 0) ? Visibility.Hidden : Visibility.Visible;
            }
        }

        /// <summary>
        /// Function to trigger a redraw of specified plot
        /// </summary>
        private void ReDrawGraph()
        {
            // Asks the surface that PACPoints is attached to to redraw, with RangeMode.None so the
            // axis ranges set by ZoomGraph are not recomputed; PACPoints must be non-null.
            PACPoints.InvalidateParentSurface(RangeMode.None, true);
        }

        #endregion
        
        #region Zoom

        /// <summary>
        /// Returns to zoom 0; setting ZoomLevel already recomputes the range and redraws, and the
        /// label text and tick spacing are then brought in line with the new level.
        /// </summary>
        public void ResetGraphZoom()
        {
            ZoomLevel = 0;
            ReDrawGraph();
            SetVoltsPerDiv(ZoomLevel);
            SetGraphTicks(ZoomLevel);
        }

        /// <summary>
        /// Text for the grid spacing at each level, matching the multipliers in ZoomGraph: level 1
        /// is 0.5 × 1 V, shown as "500 mV/Div". Other levels leave the text unchanged.
        /// </summary>
        public void SetVoltsPerDiv(int zoomLevel)
        {
            switch (zoomLevel)
            {
                case 0:
                    VoltsPerDiv = "1 V/Div";
                    break;
                case 1:
                    VoltsPerDiv = "500 mV/Div";
                    break;
                case 2:
                    VoltsPerDiv = "200 mV/Div";
                    break;
                case 3:
                    VoltsPerDiv = "100 mV/Div";
                    break;
                case 4:
                    VoltsPerDiv = "50 mV/Div";
                    break;
                case 5:
                    VoltsPerDiv = "20 mV/Div";
                    break;
                case 6:
                    VoltsPerDiv = "10 mV/Div";
                    break;
            }
        }

        //apply zoom factors to the major and minor tick spacing
        public void SetGraphTicks(int zoomLevel)
        {
            // Both deltas get the volts per grid line for the current ZoomLevel, from 1 at level 0
            // down to 0.01 at level 6; other levels leave the axis unchanged.
            switch (ZoomLevel)
            {
                case 0:
                    YAxis.MajorDelta = 1;
                    YAxis.MinorDelta = 1;
                    break;
                case 1:
                    YAxis.MajorDelta = .5;
                    YAxis.MinorDelta = .5;
                    break;
                case 2:
                    YAxis.MajorDelta = .2;
                    YAxis.MinorDelta = .2;
                    break;
                case 3:
                    YAxis.MajorDelta = .1;
                    YAxis.MinorDelta = .1;
                    break;
                case 4:
                    YAxis.MajorDelta = .05;
                    YAxis.MinorDelta = .05;
                    break;
                case 5:
                    YAxis.MajorDelta = .02;
                    YAxis.MinorDelta = .02;
                    break;
                case 6:
                    YAxis.MajorDelta = .01;
                    YAxis.MinorDelta = .01;
                    break;
            }
        }
        #endregion
    }
}
