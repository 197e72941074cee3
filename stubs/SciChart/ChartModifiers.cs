// Stand-in for SciChart's WPF chart library (not served by any registry here): chart modifiers,
// which the surface hands its DataContext and its mouse presses.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Markup;
using SciChart.Core.Framework;
using SciChart.Core.Utility.Mouse;

namespace SciChart.Charting
{
    public enum ExecuteOn
    {
        MouseLeftButton,
        MouseRightButton
    }
}

namespace SciChart.Core.Framework
{
    /// <summary>What a modifier or a data series sees of the surface it belongs to.</summary>
    public interface IChartSurface
    {
        void InvalidateElement();
    }
}

namespace SciChart.Core.Utility.Mouse
{
    public enum MouseButtons
    {
        None,
        Left,
        Middle,
        Right
    }

    /// <summary>
    /// Only the point and the button are carried. SciChart's ModifierMouseArgs also carries more of
    /// the press, such as the wheel delta and the keys held.
    /// </summary>
    public class ModifierMouseArgs
    {
        public ModifierMouseArgs(Point mousePoint, MouseButtons mouseButtons)
        {
            MousePoint = mousePoint;
            MouseButtons = mouseButtons;
        }

        public Point MousePoint { get; }
        public MouseButtons MouseButtons { get; }
    }
}

namespace SciChart.Charting.ChartModifiers
{
    public abstract class ChartModifierBase : FrameworkElement
    {
        public ExecuteOn ExecuteOn { get; set; }

        public IChartSurface ParentSurface { get; private set; }

        public virtual void OnModifierMouseDown(ModifierMouseArgs e)
        {
        }

        public virtual void OnModifierMouseUp(ModifierMouseArgs e)
        {
        }

        internal virtual void Attach(IChartSurface surface, object dataContext)
        {
            ParentSurface = surface;
            DataContext = dataContext;
        }
    }

    [ContentProperty(nameof(ChildModifiers))]
    public class ModifierGroup : ChartModifierBase
    {
        public Collection<ChartModifierBase> ChildModifiers { get; } = new Collection<ChartModifierBase>();

        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            foreach (var modifier in ChildModifiers) modifier.OnModifierMouseDown(e);
        }

        public override void OnModifierMouseUp(ModifierMouseArgs e)
        {
            foreach (var modifier in ChildModifiers) modifier.OnModifierMouseUp(e);
        }

        internal override void Attach(IChartSurface surface, object dataContext)
        {
            base.Attach(surface, dataContext);
            foreach (var modifier in ChildModifiers) modifier.Attach(surface, dataContext);
        }
    }
}
