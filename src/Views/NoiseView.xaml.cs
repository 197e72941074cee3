/*
 * Code-behind for the noise view that reports which textbox lost focus by writing its name to the
 * CanvasViewModel from the service locator, clearing the property first.
 */
using DiffAmpCalc.ViewModel;
using CommonServiceLocator;
using System.Windows;
using System.Windows.Controls;

namespace DiffAmpCalc.Views
{
    /// <summary>
    /// Interaction logic for NoiseView.xaml
    /// </summary>
    public partial class NoiseView : UserControl
    {
        CanvasViewModel _canvas;
        
        public NoiseView()
        {
            _canvas = ServiceLocator.Current.GetInstance<CanvasViewModel>();
            InitializeComponent();
        }

        private void TextboxBlur(object sender, RoutedEventArgs e)
        {
            
            string name = "";
            _canvas.TextboxNameOnblur = "";
            // The name is read by reflection, so the sender must have a public Name property.
            name = (string)sender.GetType().GetProperty("Name").GetValue(sender, null);
            _canvas.TextboxNameOnblur = name;
        }
    }
    }
