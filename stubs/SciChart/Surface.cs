// Stand-in for SciChart's WPF chart library (not served by any registry here): a chart surface
// that paints only its background, holds its axes and series, hands its DataContext to its series
// and modifiers and passes mouse presses to the modifiers; a pie chart that lists its segments.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Framework;
using SciChart.Core.Utility.Mouse;

namespace SciChart.Charting.Visuals.RenderableSeries
{
    public class FastLineRenderableSeries : FrameworkElement
    {
        public static readonly DependencyProperty DataSeriesProperty =
            DependencyProperty.Register(nameof(DataSeries), typeof(object), typeof(FastLineRenderableSeries));

        public object DataSeries
        {
            get { return GetValue(DataSeriesProperty); }
            set { SetValue(DataSeriesProperty, value); }
        }

        public Color Stroke { get; set; }
    }
}

namespace SciChart.Charting.Visuals
{
    public interface IPieSegmentViewModel
    {
        double Value { get; set; }
        double Percentage { get; set; }
        bool IsSelected { get; set; }
        string Name { get; set; }
        Brush Fill { get; set; }
        Brush Stroke { get; set; }
    }

    public class SciChartSurface : Control, IChartSurface
    {
        public static readonly DependencyProperty YAxisProperty =
            DependencyProperty.Register(nameof(YAxis), typeof(IAxis), typeof(SciChartSurface));

        public SciChartSurface()
        {
            DataContextChanged += (s, e) => AttachChildren();
            Loaded += (s, e) => AttachChildren();
        }

        public IAxis YAxis
        {
            get { return (IAxis)GetValue(YAxisProperty); }
            set { SetValue(YAxisProperty, value); }
        }

        /// <summary>
        /// XAxis is a plain property here, unlike SciChart's bindable XAxis dependency property, so
        /// XAML can set it but cannot bind it.
        /// </summary>
        public IAxis XAxis { get; set; }

        /// <summary>
        /// Read-only here, whereas SciChart's RenderableSeries is a settable dependency property.
        /// Series in this stub receive the DataContext only when it changes or when the surface
        /// loads.
        /// </summary>
        public ObservableCollection<FastLineRenderableSeries> RenderableSeries { get; } = new ObservableCollection<FastLineRenderableSeries>();

        public ChartModifierBase ChartModifier { get; set; }

        public void InvalidateElement()
        {
            InvalidateVisual();
        }

        private void AttachChildren()
        {
            foreach (var series in RenderableSeries) series.DataContext = DataContext;
            ChartModifier?.Attach(this, DataContext);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Background, null, new Rect(RenderSize));
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            ChartModifier?.OnModifierMouseDown(Args(e));
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            ChartModifier?.OnModifierMouseUp(Args(e));
        }

        private ModifierMouseArgs Args(MouseButtonEventArgs e)
        {
            var button = e.ChangedButton == MouseButton.Left ? MouseButtons.Left
                : e.ChangedButton == MouseButton.Right ? MouseButtons.Right
                : e.ChangedButton == MouseButton.Middle ? MouseButtons.Middle : MouseButtons.None;
            return new ModifierMouseArgs(e.GetPosition(this), button);
        }
    }

    /// <summary>Lists the segments (their ItemTemplate decides how) instead of drawing a pie.</summary>
    public class SciChartPieChart : ItemsControl
    {
        public static readonly DependencyProperty SegmentsSourceProperty =
            DependencyProperty.Register(nameof(SegmentsSource), typeof(IEnumerable), typeof(SciChartPieChart),
                new PropertyMetadata(null, (d, e) => ((SciChartPieChart)d).ItemsSource = (IEnumerable)e.NewValue));

        public IEnumerable SegmentsSource
        {
            get { return (IEnumerable)GetValue(SegmentsSourceProperty); }
            set { SetValue(SegmentsSourceProperty, value); }
        }
    }
}
