using System.Windows.Controls;

namespace DiffAmpCalc.Views
{
    /// <summary>
    /// Interaction logic for BoundaryView.xaml
    /// </summary>
    public partial class BoundaryView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; its DataContext is the locator's BoundaryViewModel.
        /// </summary>
        public BoundaryView()
        {
            InitializeComponent();
        }
    }
}
