/*
 * Code-behind that passes user actions in the canvas view to the CanvasViewModel and Physics
 * objects resolved from the service locator. Textbox blur and Enter handlers publish the control's
 * name to the view model, and for the snap tolerance box also its text. The special-gains selector
 * maps the chosen gain to wire and resistor visibility and records the choice on Physics. The
 * session handlers run a load, save or delete panel through ProcessSessionAction, using the
 * panel's button text as the action, then clear the file name and hide the panel.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using DiffAmpCalc.Models;
using CommonServiceLocator;
using DiffAmpCalc.ViewModel;
using System.Windows.Input;
using System.Text.RegularExpressions;



namespace DiffAmpCalc.Views
{
    /// <summary>
    /// Interaction logic for CanvasView.xaml
    /// </summary>
    public partial class CanvasView : UserControl
    {

        Physics _physics;
        CanvasViewModel _canvas;

        public CanvasView()
        {
            // Both services are resolved before InitializeComponent, so the fields are already set
            // when any handler wired in XAML runs.
            _physics = ServiceLocator.Current.GetInstance<Physics>();                        
            _canvas = ServiceLocator.Current.GetInstance<CanvasViewModel>();
            InitializeComponent();                       
        }
        
        // observes and reports textbox blur event for use by loosefocus property 
        private void TextboxBlur(object sender, RoutedEventArgs e)
        {
            
            string name = "";
            // Clearing the property before assigning means two blurs of the same textbox in a row
            // each move it from empty to the name. The sender must have a public Name property,
            // which reflection reads whatever the control type.
            _canvas.TextboxNameOnblur = "";
            name = (string)sender.GetType().GetProperty("Name").GetValue(sender, null);
            _canvas.TextboxNameOnblur = name;        
        }

        public bool IsPartsWindowAreaClick = false;

                    
        // PARTS SELECT event
        private void PartsSelect_DropDownOpened(object sender, EventArgs e)
        {
                               
                // Each opening of the dropdown flips the parts list between hidden and visible.
                if (PartsList.IsVisible) { PartsList.Visibility = System.Windows.Visibility.Hidden; }
                else { PartsList.Visibility = System.Windows.Visibility.Visible; };
                          
        }
      
        int getSelectedGainIndex(string[] searchList, string searchItem)
        {

            // find selected option for popup parts menu

            int index = -1;

            // The loop does not stop at the first match, so the last equal entry wins: searching
            // "1" in ["1","2","1"] gives 2, and no match gives -1.
            for (int i = 0; i < searchList.Length; i++)
            {
                if (searchList[i] == searchItem)
                {
                    index = i;

                }
            }

            return index;
        }

        /// <summary>
        /// Last gain index looked up by the selector; -1 until a gain has been chosen.
        /// </summary>
        int selectedIndex = -1;

        private void SpecialPartsGainsSelector_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {

            // alter resistors needed to realize special gains

            // A selection change with no added item (LoadGains replaced) leaves the gain as it is.
            if (SpecialPartsGainsSelector.Visibility == Visibility.Visible && e.AddedItems.Count > 0)
            {
                // Positions in InternalGains decide the wiring below: index 0 and index 1 each
                // show one wire set.
                string[] searchGainsList = _physics.InternalGains;

                string searchItem = e.AddedItems[0].ToString();
                selectedIndex = getSelectedGainIndex(searchGainsList, searchItem);            

                // Index 0 shows the Gain1 wires and hides Gain2, index 1 does the reverse, and any
                // other index, including -1 for an unknown item, shows both.
                if(selectedIndex == 0) 
                { 
                    _canvas.ShowWiresHideResistorsGain1 = Visibility.Visible;
                    _canvas.ShowWiresHideResistorsGain2 = Visibility.Hidden;
                } else if(selectedIndex == 1)
                {
                    _canvas.ShowWiresHideResistorsGain1 = Visibility.Hidden;
                    _canvas.ShowWiresHideResistorsGain2 = Visibility.Visible;
                } else
                {
                    _canvas.ShowWiresHideResistorsGain1 = Visibility.Visible;
                    _canvas.ShowWiresHideResistorsGain2 = Visibility.Visible;
                }

                // Marks the parts gain as coming from this selector and stores both the index and
                // the text of the chosen gain.
                _physics.PartsGainValue = "GainsSelection";
                _physics.SpecialPartsSelectedIndex = selectedIndex;
                _physics.SpecialPartsSelectedValue = searchItem;
            }
            
        }

        // SESSION View actions

        private void SessionViewAction_Click(Object sender, RoutedEventArgs e)
        {
            // The button text ("Load", "Save" or "Delete") names the action to perform on the
            // typed or selected file name.
            _canvas.ProcessSessionAction(_canvas.SessionLSDButtonText, _canvas.SaveAsFileName, "");
            _canvas.SaveAsFileName = "";
            _canvas.SessionVisibility = Visibility.Hidden;
            SessionNameListBox.SelectedValue = null;
        }

        private void SessionViewCancel_Click(Object sender, RoutedEventArgs e)
        {
            _canvas.SaveAsFileName = "";
            _canvas.SessionVisibility = Visibility.Hidden;
            SessionNameListBox.SelectedValue = null;
        }

        private void SessionViewListBox_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {      
            switch (_canvas.SessionLSDButtonText)
            {
                case "Load":                
                case "Delete":
                    // Setting SelectedIndex to -1 below raises this handler again with nothing
                    // selected; this check makes that second call do nothing.
                    if (SessionNameListBox.SelectedItems.Count != 0) { 
                        _canvas.SaveAsFileName = e.AddedItems.Count.Equals(0) ? "" : e.AddedItems[0].ToString();
                        SaveAsFileName.SelectionStart = SaveAsFileName.Text.Length;
                        SaveAsFileName.Focus();
                        // Load and Delete act as soon as a name is picked, without waiting for the
                        // action button.
                        _canvas.ProcessSessionAction(_canvas.SessionLSDButtonText, _canvas.SaveAsFileName, "");
                        _canvas.SaveAsFileName = "";
                        _canvas.SessionVisibility = Visibility.Hidden;
                        SessionNameListBox.SelectedIndex = -1;
                    }                    
                    break;
                case "Save":
                default:                                   
                    // For Save, picking a name only copies it into the file name box, and the
                    // action button performs the save.
                    _canvas.SaveAsFileName = e.AddedItems.Count.Equals(0) ? "" : e.AddedItems[0].ToString();
                    SaveAsFileName.SelectionStart = SaveAsFileName.Text.Length;
                    SaveAsFileName.Focus();
                    break;
            }


        }

        private void ValidFilenameCharacters(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[\\\\/:*?\"<>|]"); 
            // Marking the event handled drops typed text that contains any of the characters \ / :
            // * ? " < > |.
            e.Handled = regex.IsMatch(e.Text);
        }

        bool circuitIsThevenized = false;
        private void NegativeSourceRes_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            circuitIsThevenized = _canvas.AltTerm;
            // Inverts the view model's current AltTerm: true passes false to the toggle, and false
            // passes true.
            circuitIsThevenized = (circuitIsThevenized == true) ? false : true;
            _canvas.TerminationResistanceToggle(circuitIsThevenized);
        }
        
        // snap tolerance textbox control

        private void SnapRgToleranceValBlur(object sender, RoutedEventArgs e)
        {
            // The sender must have a public Text property; its value goes to MidRG before the blur
            // is reported.
            _canvas.MidRG = (string)sender.GetType().GetProperty("Text").GetValue(sender, null);
            TextboxBlur(sender, e);           
        }
        
        private void SnapRgToleranceValEnter(object sender, KeyEventArgs e)
        {
            // Enter commits the tolerance the same way a blur does, without leaving the box.
            if (e.Key == Key.Enter)
            {
                _canvas.MidRG = (string)sender.GetType().GetProperty("Text").GetValue(sender, null);
                TextboxBlur(sender, e);
            }
        }
         
    }
}
