using System.Collections.Generic;
using GalaSoft.MvvmLight;
using CommonServiceLocator;
using DiffAmpCalc.Models;
using DiffAmpCalc.Services;

namespace DiffAmpCalc.ViewModel
{
    /// <summary>
    /// View model for the output low-pass filter panel: pushes the filter choices into the shared
    /// Physics instance. Only Physics is resolved here, since CanvasViewModel resolves this one.
    /// </summary>
    public class FilterViewModel : ViewModelBase, ISessionContributor
    {
        #region Constructors

        public FilterViewModel()
        {
            _physics = ServiceLocator.Current.GetInstance<Physics>();
            _filterEnabled = _physics.FilterEnabled;
            _filterPoles = _physics.FilterPoles;
        }

        #endregion Constructors
        #region Private fields

        private Physics _physics;
        private bool _filterEnabled;
        private int _filterPoles;
        private string _filter3dBFrequency;
        private string _filterSignalFrequency;

        #endregion Private fields
        #region Public properties

        public bool FilterEnabled
        {
            get { return _filterEnabled; }
            set
            {
                if (Set(() => FilterEnabled, ref _filterEnabled, value))
                {
                    _physics.FilterEnabled = _filterEnabled;
                }
            }
        }

        public int FilterPoles
        {
            get { return _filterPoles; }
            set
            {
                if (Set(() => FilterPoles, ref _filterPoles, value))
                {
                    _physics.FilterPoles = _filterPoles;
                }
            }
        }

        public string Filter3dBFrequency
        {
            get { return _filter3dBFrequency; }
            set
            {
                double f;
                // The typed text is kept even when it does not parse; Physics then keeps its value.
                if (Set(() => Filter3dBFrequency, ref _filter3dBFrequency, value) && double.TryParse(_filter3dBFrequency, out f))
                {
                    _physics.Filter3dBFrequency = f;
                }
            }
        }

        public string FilterSignalFrequency
        {
            get { return _filterSignalFrequency; }
            set
            {
                double f;
                if (Set(() => FilterSignalFrequency, ref _filterSignalFrequency, value) && double.TryParse(_filterSignalFrequency, out f))
                {
                    _physics.FilterSignalFrequency = f;
                }
            }
        }

        #endregion Public properties

        /// <summary>
        /// The text a filter frequency is shown with, which double.TryParse reads back.
        /// </summary>
        public string FormatData(double value)
        {
            return string.Format("{0:#,0.00}", value);
        }

        public Dictionary<string, string> GetSessionData()
        {
            return new Dictionary<string, string>
            {
                {"FilterEnabled", _physics.FilterEnabled.ToString()},
                {"FilterPoles", _physics.FilterPoles.ToString()},
                {"Filter3dBFrequency", FormatData(_physics.Filter3dBFrequency)},
                {"FilterSignalFrequency", FormatData(_physics.FilterSignalFrequency)}
            };
        }

        /// <summary>
        /// A missing or unreadable key keeps the current value; booleans are read without regard
        /// to case.
        /// </summary>
        public void PopulateFromSession(Dictionary<string, string> session)
        {
            bool enabled;
            int poles;
            if (session.ContainsKey("FilterEnabled") && bool.TryParse(session["FilterEnabled"], out enabled))
                FilterEnabled = enabled;
            if (session.ContainsKey("FilterPoles") && int.TryParse(session["FilterPoles"], out poles))
                FilterPoles = poles;
            if (session.ContainsKey("Filter3dBFrequency"))
                Filter3dBFrequency = session["Filter3dBFrequency"];
            if (session.ContainsKey("FilterSignalFrequency"))
                FilterSignalFrequency = session["FilterSignalFrequency"];
        }
    }
}
