using System.Windows;

namespace DiffAmpCalc
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml; the menu, load and close go to MainViewModel.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
