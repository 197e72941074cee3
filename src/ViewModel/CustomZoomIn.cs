/*
 * Steps a GraphViewModel zoom level up by one when the left button is pressed and released at
 * exactly the same chart point, so drags do nothing. The press records the point and the release
 * compares against it. On a match the new level is capped, the surface is redrawn and the view
 * model recomputes volts per division and ticks for that level.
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
    public class CustomZoomIn : ChartModifierBase
    {
        private TimeSpan Duration { get; set; }

        /// <summary>
        /// The pointer position captured on left press. The release handler zooms only when both
        /// coordinates match it exactly.
        /// </summary>
        private double ClickX;
        private double ClickY;

        public CustomZoomIn()
        {
            ExecuteOn = ExecuteOn.MouseLeftButton;
            Duration = TimeSpan.FromMilliseconds(500);
            ClickX = 0;
            ClickY = 0;
        }

        public override void OnModifierMouseUp(ModifierMouseArgs e)
        {
            base.OnModifierMouseUp(e);

            if (e.MouseButtons == MouseButtons.Left)
            {
                if (ClickX == e.MousePoint.X)
                    if (ClickY == e.MousePoint.Y)
                    {
                        GraphViewModel gvw = (GraphViewModel)this.DataContext;
                        int newZoom = gvw.ZoomLevel;
                        newZoom++;
                        // The level is capped at ZoomFactorCount. From 3 with a count of 4 the
                        // level becomes 4, and at 4 it stays 4.
                        gvw.ZoomLevel = newZoom > gvw.ZoomFactorCount ? gvw.ZoomFactorCount : newZoom;

                        this.ParentSurface.InvalidateElement();

                        ClickX = e.MousePoint.X;
                        ClickY = e.MousePoint.Y;

                        gvw.SetVoltsPerDiv(gvw.ZoomLevel);
                        gvw.SetGraphTicks(gvw.ZoomLevel);
                }
            }
        }

        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            base.OnModifierMouseDown(e);

            if (e.MouseButtons == MouseButtons.Left)
            {
                ClickX = e.MousePoint.X;
                ClickY = e.MousePoint.Y;
            }
        }
    }
}
