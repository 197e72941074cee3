// Stand-in for SciChart's WPF chart library (not served by any registry here): axis settings
// and ranges, held as plain values. Nothing is drawn.
using System.Windows;

namespace SciChart.Data.Model
{
    public class DoubleRange
    {
        public DoubleRange(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public double Min { get; }
        public double Max { get; }
    }
}

namespace SciChart.Charting.Visuals.Axes
{
    using SciChart.Data.Model;

    public interface IAxis
    {
        bool DrawMajorBands { get; set; }
        bool DrawMajorGridLines { get; set; }
        bool DrawMajorTicks { get; set; }
        bool DrawMinorGridLines { get; set; }
        bool DrawMinorTicks { get; set; }
        bool DrawLabels { get; set; }
        bool AutoTicks { get; set; }
        DoubleRange GrowBy { get; set; }
        DoubleRange VisibleRange { get; set; }
        double MajorDelta { get; set; }
        double MinorDelta { get; set; }
        HorizontalAlignment HorizontalAlignment { get; set; }
    }

    /// <summary>
    /// Plain properties here, unlike SciChart's NumericAxis, whose settings are dependency
    /// properties that can be bound and that redraw the axis when they change.
    /// </summary>
    public class NumericAxis : IAxis
    {
        public bool DrawMajorBands { get; set; }
        public bool DrawMajorGridLines { get; set; }
        public bool DrawMajorTicks { get; set; }
        public bool DrawMinorGridLines { get; set; }
        public bool DrawMinorTicks { get; set; }
        public bool DrawLabels { get; set; }
        public bool AutoTicks { get; set; }
        public DoubleRange GrowBy { get; set; }
        public DoubleRange VisibleRange { get; set; }
        public double MajorDelta { get; set; }
        public double MinorDelta { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
    }
}
