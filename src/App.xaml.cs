using System;
using System.Configuration;
using System.IO;
using System.Windows;

namespace DiffAmpCalc
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Creates the session folder before the main window opens: CanvasViewModel lists it in
        /// its constructor. The folder is joined as SessionService joins it.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + ConfigurationManager.AppSettings["RALDARENDirectory"].ToString() + ConfigurationManager.AppSettings["SessionSaveDirectory"].ToString());
            base.OnStartup(e);
        }
    }
}
