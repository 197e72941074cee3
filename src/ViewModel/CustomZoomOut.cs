/*
 * Steps the GraphViewModel zoom level down by one on each right button release, whether or not the
 * pointer moved. It then redraws the surface and refreshes volts per division and ticks.
 */
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Core.Framework;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.RenderableSeries;
using System;
using SciChart.Core.Utility.Mouse;

namespace DiffAmpCalc.ViewModel
{
    public class CustomZoomOut : ChartModifierBase
    {
        private TimeSpan Duration { get; set; }

        public CustomZoomOut()
        {
            ExecuteOn = ExecuteOn.MouseRightButton;
            Duration = TimeSpan.FromMilliseconds(500);
        }

        public override void OnModifierMouseUp(ModifierMouseArgs e)
        {
            if (e.MouseButtons == MouseButtons.Right)
            {
                GraphViewModel gvw = (GraphViewModel)this.DataContext;
                int newZoom = gvw.ZoomLevel;
                newZoom--;
                // The level is floored at 0. A level of 2 becomes 1, and a level of 0 would become
                // -1 so it is held at 0.
                gvw.ZoomLevel = newZoom < 0 ? 0 : newZoom;
                this.ParentSurface.InvalidateElement();
                gvw.SetVoltsPerDiv(gvw.ZoomLevel);
                gvw.SetGraphTicks(gvw.ZoomLevel);

            }
        }
    }
}
