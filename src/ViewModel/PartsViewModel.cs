using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using CommonServiceLocator;
using DiffAmpCalc.Models;

namespace DiffAmpCalc.ViewModel
{
    /// <summary>
    /// View model for the parts list: shows the catalogue and passes the user's choice on to
    /// Physics and the canvas.
    /// </summary>
    public class PartsViewModel : ViewModelBase
    {
        #region Constructors

        public PartsViewModel()
        {
            _physics = ServiceLocator.Current.GetInstance<Physics>();
            _partsList = ServiceLocator.Current.GetInstance<PartsList>();
            _canvas = ServiceLocator.Current.GetInstance<CanvasViewModel>();
            _selectedPart = _physics.SelectedPart;
        }

        #endregion Constructors
        #region Private fields

        private Physics _physics;
        private PartsList _partsList;
        private CanvasViewModel _canvas;
        private PartItem _selectedPart;

        #endregion Private fields
        #region Public properties

        public List<PartItem> PartsItemList
        {
            get { return _partsList.PartsItemList; }
        }

        /// <summary>
        /// Physics records the part still selected (and brings back a type "1" part's Rg) before
        /// the canvas switches Physics and the drawing to the new part.
        /// </summary>
        public PartItem SelectedPart
        {
            get { return _selectedPart; }
            set
            {
                if (value != null && Set(() => SelectedPart, ref _selectedPart, value))
                {
                    _physics.UpdateSwitchPart(_selectedPart);
                    _canvas.SelectedPartId = _selectedPart.PartId;
                }
            }
        }

        #endregion Public properties

        /// <summary>
        /// Selects the stored part the same way the user would; an unknown id changes nothing.
        /// </summary>
        public void PopulateFromSession(Dictionary<string, string> session)
        {
            SelectedPart = _partsList.PartsItemList.FirstOrDefault(p => p.PartId == session["SelectedPartId"]);
        }
    }
}
