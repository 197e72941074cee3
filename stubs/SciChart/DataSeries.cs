// Stand-in for SciChart's WPF chart library (not served by any registry here): data series that
// store their points and give their least and greatest y. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace SciChart.Charting.Model.DataSeries
{
    public enum RangeMode
    {
        None
    }

    public interface IDataSeries<TX, TY>
    {
        TY YMin { get; }
        TY YMax { get; }
        void InvalidateParentSurface(RangeMode rangeMode, bool hasDataChanged);
    }

    public class XyDataSeries<TX, TY> : IDataSeries<TX, TY> where TY : IComparable
    {
        private readonly List<TX> _xValues = new List<TX>();
        private readonly List<TY> _yValues = new List<TY>();

        public void Append(TX x, TY y)
        {
            _xValues.Add(x);
            _yValues.Add(y);
        }

        // An empty series gives default(TY), which for numbers is 0.
        public TY YMin => Extreme(-1);
        public TY YMax => Extreme(1);

        private TY Extreme(int sign)
        {
            TY best = default(TY);
            for (int i = 0; i < _yValues.Count; i++)
            {
                if (i == 0 || Math.Sign(_yValues[i].CompareTo(best)) == sign) best = _yValues[i];
            }
            return best;
        }

        // The stand-in surface draws no lines, so there is nothing to redraw.
        public void InvalidateParentSurface(RangeMode rangeMode, bool hasDataChanged)
        {
        }
    }
}
