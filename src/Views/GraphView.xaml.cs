using System.Windows.Controls;

namespace DiffAmpCalc.Views
{
    /// <summary>
    /// Interaction logic for GraphView.xaml
    /// </summary>
    public partial class GraphView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; CanvasView hands in the GraphViewModel as DataContext.
        /// </summary>
        public GraphView()
        {
            InitializeComponent();
        }
    }
}
