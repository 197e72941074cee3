using System.Windows.Controls;

namespace DiffAmpCalc.Views
{
    /// <summary>
    /// Interaction logic for AnalysisView.xaml
    /// </summary>
    public partial class AnalysisView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; the results shown are set through bindings.
        /// </summary>
        public AnalysisView()
        {
            InitializeComponent();
        }
    }
}
