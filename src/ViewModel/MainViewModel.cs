using System;
using System.Configuration;
using System.IO;
using System.Windows.Media;
using DiffAmpCalc.Models;
using DiffAmpCalc.Services;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CommonServiceLocator;
using Microsoft.Win32;
using System.Windows;
using System.Printing;
using System.Windows.Controls;
using System.Diagnostics;

namespace DiffAmpCalc.ViewModel
{
    /// <summary>
    /// All collaborators are resolved through ServiceLocator in the constructor, so they must be
    /// registered before this view model is created.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        private ISessionService _sessionService;
        private Physics _physics;
        private CanvasViewModel _canvas;

        public RelayCommand LoadSessionCommand { get; private set; }
        public RelayCommand SaveSessionCommand { get; private set; }
        public RelayCommand DeleteSessionCommand { get; private set; }
        public RelayCommand InstructionsCommand { get; private set; }
        public RelayCommand AltNCommand { get; private set; }
        public RelayCommand WindowClosingCommand { get; private set; }
        public RelayCommand WindowLoadedCommand { get; private set; }
        public RelayCommand ResetToDefaultsCommand { get; private set; }
        public RelayCommand<Visual> NewCommand { get; private set; }
        public RelayCommand<Visual> OpenCommand { get; private set; }
        public RelayCommand<Visual> SaveCommand { get; private set; }
        public RelayCommand<Visual> PrintCommand { get; private set; }
        public RelayCommand<Visual> ExitCommand { get; private set; }

        public MainViewModel()
        {
            _sessionService = ServiceLocator.Current.GetInstance<ISessionService>();
            _physics = ServiceLocator.Current.GetInstance<Physics>();
            _canvas = ServiceLocator.Current.GetInstance<CanvasViewModel>();

            LoadSessionCommand = new RelayCommand(LoadSession);
            SaveSessionCommand = new RelayCommand(SaveSession);
            DeleteSessionCommand = new RelayCommand(DeleteSession);
            InstructionsCommand = new RelayCommand(Instructions);
            AltNCommand = new RelayCommand(DoAltNCommand);
            WindowLoadedCommand = new RelayCommand(LoadAutoSave);
            WindowClosingCommand = new RelayCommand(AutoSaveAndCloseWindow);
            ResetToDefaultsCommand = new RelayCommand(ResetToDefaults);

            NewCommand = new RelayCommand<Visual>(New);
            OpenCommand = new RelayCommand<Visual>(Open);
            SaveCommand = new RelayCommand<Visual>(Save);
            PrintCommand = new RelayCommand<Visual>(Print);
            ExitCommand = new RelayCommand<Visual>(Exit);
        }

        // these 3 methods are command methods for the 
        // Load a Session's LSD button, Save Session's LSD button and Delete Session's LSD button
        // Each button is also a toggle button and clicking it will show or hide the "StackPanel" the belongs to it
        private void LoadSession()
        {
            // SessionLSDButtonText doubles as the record of which panel is open, so this literal
            // must match the text assigned below. Clicking the same button again hides the panel,
            // and clicking another one switches it in place.
            if (_canvas.SessionVisibility.Equals(Visibility.Visible) && _canvas.SessionLSDButtonText.Equals("Load"))
            {
                _canvas.SessionVisibility = Visibility.Hidden;
                return;
            }

            _canvas.SessionVisibility = Visibility.Visible;
            _canvas.SessionLSDButtonText = "Load";
            _canvas.SessionLSDText = "Load a Saved Session";
            _canvas.SessionViewStackPanel1Visibility = Visibility.Collapsed;
            _canvas.SessionViewStackPanel2Visibility = Visibility.Collapsed;
            _canvas.SessionViewStackPanel3Visibility = Visibility.Visible;
        }
        private void SaveSession()
        {
            if (_canvas.SessionVisibility.Equals(Visibility.Visible) && _canvas.SessionLSDButtonText.Equals("Save"))
            {
                _canvas.SessionVisibility = Visibility.Hidden;
                return;
            }

            // Save is the only mode that shows all three stack panels. Load and Delete show only
            // the third.
            _canvas.SessionVisibility = Visibility.Visible;
            _canvas.SessionLSDButtonText = "Save";
            _canvas.SessionLSDText = "Save Session as FileName";
            _canvas.SessionViewStackPanel1Visibility = Visibility.Visible;
            _canvas.SessionViewStackPanel2Visibility = Visibility.Visible;
            _canvas.SessionViewStackPanel3Visibility = Visibility.Visible;
        }
        private void DeleteSession()
        {
            if (_canvas.SessionVisibility.Equals(Visibility.Visible) && _canvas.SessionLSDButtonText.Equals("Delete"))
            {
                _canvas.SessionVisibility = Visibility.Hidden;
                return;
            }

            _canvas.SessionVisibility = Visibility.Visible;
            _canvas.SessionLSDButtonText = "Delete";
            _canvas.SessionLSDText = "Delete a Saved Session";
            _canvas.SessionViewStackPanel1Visibility = Visibility.Collapsed;
            _canvas.SessionViewStackPanel2Visibility = Visibility.Collapsed;
            _canvas.SessionViewStackPanel3Visibility = Visibility.Visible;
        }
        public void Print()
        {
        }
        // Method to show the PDF instruction file
        public void Instructions()
        {
            // This relative name is resolved against the working directory. Starting a document
            // rather than an executable relies on the shell opening it with the associated viewer.
            string instructionsfile = @"Diff-Amp Calculator.pdf";
            Process p = new Process ();
            p.StartInfo.FileName = instructionsfile;
            p.Start();
        }
        public void DoAltNCommand()
        {
            // ENOB is checked against "N/A" before Double.Parse so the short-circuit skips parsing
            // that value. Any other non-numeric ENOB would make Double.Parse throw here.
            if ((_physics.TargetGain > 4.0 && _physics.SelectedPart.PartType != "2") ||
                (_physics.ENOB != "N/A" &&
                Double.Parse(_physics.ENOB) < 4.0))
            {
                // Inside the allowed region each call flips the flag. Outside it the flag is
                // forced false, so it can never stay on when the conditions stop holding.
                _physics.DoAltNCommand = (_physics.DoAltNCommand) ? false : true;
            }
            else
            {
                _physics.DoAltNCommand = false;
            }
        }
        // save a session as AutoSave before closing
        // if the app closes abnormally for some reason
        // the next time the app loads up the AutoSave file can just be reloaded
        public void AutoSaveAndCloseWindow()
        {
            // The name "AutoSave" with an empty folder must match what LoadAutoSave checks, loads
            // and deletes.
            _canvas.ProcessSessionAction("Save", "AutoSave", "");
        }
        // load AutoSave file when Window loads, then delete it; with none, fill every view model
        // from the defaults
        public void LoadAutoSave()
        {
            if (_sessionService.Exists("AutoSave", ""))
            {
                // Loading through the session action reports a file that cannot be read.
                _canvas.ProcessSessionAction("Load", "AutoSave", "");
                // The file is deleted once it has been loaded, so one autosave is restored on only
                // one start; one that cannot be read is not tried again.
                _sessionService.Delete("AutoSave", "");
            }
            else
            {
                ResetToDefaults();
            }
        }
        // reset session to defaults
        private void ResetToDefaults()
        {
            _canvas.ProcessSessionAction("Reset to Defaults","","");
        }
        // psuedo File->New Command
        // New- Reset session to defaults
        public void New(Visual v)
        {
            try
            {
                ResetToDefaults();
            }
            catch (Exception e)
            {
                e.ToString();
            }
        }
        // psuedo File->Open Command
        // Open- Use regular OpenFileDialog on the session files saved in this mode
        // Query which folder the session will be pulled from so if a user
        // decides to override the InitialDirectory the session can still be loaded
        public void Open(Visual v)
        {
            try
            {
                OpenFileDialog d = new OpenFileDialog();
                d.Filter = ConfigurationManager.AppSettings["FileFilter"].ToString();
                // The settings are joined by plain concatenation, so each one must carry its own
                // path separators. A missing setting throws at ToString and ends in the catch
                // below.
                d.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) +
                                            ConfigurationManager.AppSettings["RALDARENDirectory"].ToString() +
                                            ConfigurationManager.AppSettings["SessionSaveDirectory"].ToString();
                d.Title = "Load a Session";
                bool? result = d.ShowDialog();
                if (result == true)
                {
                    string filename = System.IO.Path.GetFileNameWithoutExtension(d.FileName);
                    string ext = System.IO.Path.GetExtension(d.FileName);
                    // The file name and extension are cut out of the full path, leaving the folder
                    // with its trailing separator. For example, C:\S\a.txt gives filename "a", ext
                    // ".txt" and folder "C:\S\".
                    string folder = System.IO.Path.GetFullPath(d.FileName).Replace(filename + ext, "");
                    // An exact string match means the user stayed in the configured folder, so
                    // that folder is passed as configured. Otherwise the folder picked in the
                    // dialog is used.
                    bool bUseInitialDirectory = d.InitialDirectory.Equals(folder);
                    _canvas.PopulateAllFromSession(_sessionService.Load(filename, (bUseInitialDirectory ? d.InitialDirectory : folder)));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format("Load did not complete.\r{0}", ex.Message), "Load Failed", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
        // psuedo File->Save Command
        // Save- Use regular SaveFileDialog on the session files saved in this mode
        // Query which folder the session will be saved to
        public void Save(Visual v)
        {
            try
            {
                SaveFileDialog d = new SaveFileDialog();
                d.Filter = ConfigurationManager.AppSettings["FileFilter"].ToString();
                d.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) +
                                            ConfigurationManager.AppSettings["RALDARENDirectory"].ToString() +
                                            ConfigurationManager.AppSettings["SessionSaveDirectory"].ToString();
                d.Title = "Save the Session";
                bool? result = d.ShowDialog();
                if (result == true)
                {
                    // filename alone is for saving session to the session repository
                    // folder is only to facilitate using a SaveFileDialog path to save the session
                    // to another path
                    string filename = Path.GetFileNameWithoutExtension(d.FileName);
                    string ext = Path.GetExtension(d.FileName);
                    string folder = Path.GetFullPath(d.FileName).Replace(filename + ext, "");
                    bool bUseInitialDirectory = d.InitialDirectory.Equals(folder);
                    _canvas.ProcessSessionAction("Save",filename, (bUseInitialDirectory ? d.InitialDirectory : folder));
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format("Save did not complete.\r{0}", ex.Message), "Save Failed", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
        // psuedo File->Print Command
        public void Print(Visual v)
        {
            FrameworkElement element = null;
            Transform transform = null;
            try
            {
                // The session panel is hidden before printing and stays hidden afterwards.
                if (_canvas.SessionVisibility == Visibility.Visible)
                {
                    _canvas.SessionVisibility = Visibility.Hidden;
                }

                // WPF PrintDialog works. It sets the MainViewBox Region visual to fit on 
                // one orientation and prints on a landscape printer ok
                element = (FrameworkElement)v;
                PrintDialog printDialog = new PrintDialog();
                bool? result = printDialog.ShowDialog();
                if (result == true)
                {
                    // The current transform is kept so the on-screen layout can be restored after
                    // the scaling applied for the printout.
                    transform = element.LayoutTransform;

                    PrintCapabilities capabilities = printDialog.PrintQueue.GetPrintCapabilities(printDialog.PrintTicket);

                    //Get the scale of the visual
                    double pageWidthScale = capabilities.PageImageableArea.ExtentWidth / element.ActualWidth;
                    double pageHeightScale = capabilities.PageImageableArea.ExtentHeight / element.ActualHeight;

                    double scale = Math.Min(pageWidthScale, pageHeightScale);

                    element.LayoutTransform = new ScaleTransform(scale, scale);

                    //Get the size of the printer page
                    Size pageSize = new Size(capabilities.PageImageableArea.ExtentWidth - 10d, // pad out a little 
                                            capabilities.PageImageableArea.ExtentHeight - 10d); // pad out a little 

                    //Update the layout of the visual to the printer page size.
                    element.Measure(pageSize);
                    element.Arrange(new Rect(new Point(capabilities.PageImageableArea.OriginWidth, capabilities.PageImageableArea.OriginHeight), pageSize));

                    // finally display everything on a landscape printer
                    printDialog.PrintTicket.PageOrientation = System.Printing.PageOrientation.Landscape;
                    printDialog.PrintVisual(element, "Printing the DiffAmpCalc MainViewBox element");

                    //Set the transform back to the original transform.
                    element.LayoutTransform = transform;
                }

            }
            catch (Exception ex)
            {
                // A failure after the scaling puts the on-screen layout back as well.
                if (transform != null) { element.LayoutTransform = transform; }
                MessageBox.Show(String.Format("Print did not complete.\r{0}", ex.Message), "Print Failed", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
        // psuedo File->Exit Command
        // WPF Exit- Call Application.Current.MainWindow Close
        public void Exit(Visual v)
        {
            try
            {
                Application.Current.MainWindow.Close();
            }
            catch (Exception e)
            {
                e.ToString();
            }
        }

    }

    // By design, the WPF TextBox does not raise exceptions
    // Here is an easy example of a value range check

    // In order to support unit prefixes in TextBox values, this rule is designed to notice
    // if a TextBox value ends in a unit prefix and allow validation to happen. Here the
    // allowable entries are k (kilo) M (mega) and m (milli) 
    public class RangedDecimalRule : ValidationRule
    {
        /// <summary>
        /// The widest double range is the default, so an unset bound never rejects a parsed value.
        /// </summary>
        private double _minValue = Double.MinValue;
        private double _maxValue = Double.MaxValue;

        public double MinValue
        {
            get { return _minValue; }
            set { _minValue = value; }
        }

        public double MaxValue
        {
            get { return _maxValue; }
            set { _maxValue = value; }
        }

        public RangedDecimalRule()
        {
        }

        public override System.Windows.Controls.ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            double testDouble = 0.0;

            if (!Double.TryParse((string)value, out testDouble))
            {
                for (int i = 0; i < AllowablePrefix.Length; i++)
                {
                    // An empty entry fails TryParse and lands here. Without this check,
                    // Substring(Length - 1) would get -1 and throw, so "" instead falls through to
                    // "Value must be a valid number".
                    if ((string)value != "")
                    {
                        // The comparison is case-sensitive, which is what keeps 'm' (milli) and
                        // 'M' (mega) distinct.
                        if (value.ToString().Substring(value.ToString().Length - 1) == AllowablePrefix[i].ToString())
                        {
                            // A prefixed entry is accepted when its numeric part parses, and its
                            // value is then held to MinValue and MaxValue like a plain number.
                            if (Conversion.CheckValidPrefix(value.ToString()))
                            {
                                return Validate(Conversion.ConvertValue(value.ToString()).ToString("R"), cultureInfo);
                            }
                        }
                    }
                }

                return new System.Windows.Controls.ValidationResult(false, "Value must be a valid number");
            }

            // Both bounds are inclusive. With the default limits, any parsed number passes.
            if ((testDouble < MinValue) || (testDouble > MaxValue))
            {
                return new System.Windows.Controls.ValidationResult(false, "Value must be between " + MinValue + " and " + MaxValue);
            }

            return new System.Windows.Controls.ValidationResult(true, null);
        }
        private static char[] AllowablePrefix = { 'k', 'M', 'm' };
    }
}
