/*
 * Declares a view model that adds no state or commands beyond ViewModelBase.
 */
using GalaSoft.MvvmLight;

namespace DiffAmpCalc.ViewModel
{
    public class SessionsViewModel : ViewModelBase
    {
        public SessionsViewModel()
        {
        }
    }
}
