/*
 * Links the noise inputs and outputs of the UI to the shared Physics model, and saves and restores
 * part of that state through ISessionContributor. Input properties (ambient temperature and the
 * termination-resistor toggle) push their values into Physics from their setters. Output
 * properties are pulled from Physics whenever a NotificationMessage whose text contains
 * "Recalculate" arrives. GetSessionData reads back from Physics. PopulateFromSession assigns
 * through the property setters, so restored values also reach the model.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;
using DiffAmpCalc.Models;
using DiffAmpCalc.Services;
using System.Linq.Expressions;
using System;

namespace DiffAmpCalc.ViewModel
{
    public class NoiseViewModel : ViewModelBase, ISessionContributor
    {

        #region Constructors

        public NoiseViewModel()
        {
            // _physics must be assigned first, because the two default assignments below run
            // through setters that write into it.
            _physics = ServiceLocator.Current.GetInstance<Physics>();
            AmbientTemperature = "25.0";
            // The backing field starts as false, so assigning true counts as a change, and Physics
            // receives true at construction.
            IncludeTerminationResistors = true;
            Messenger.Default.Register<NotificationMessage<Physics>>(this, message =>
                                                                           { 
              if (message.Notification.Contains("Recalculate"))
                   {
                       SetOutputsFromPhysics();
                   }
                });
        }

        #endregion Constructors
        #region Private fields

        private Physics _physics;
        private bool _enableTerminationResistors;
        private bool _includeTerminationResistors;
        private string _gainResistorsLabel;
        private string _ambientTemperature;
        private string _voltageNoise;
        private string _currentNoiseMinus;
        private string _currentNoisePlus;
        private string _gainResistorsNoise;
        private string _feedbackResistorsNoise;
        private string _vocmNoise;
        private bool _warningBorderTemp;

        #endregion Private fields
        #region Private methods

        /// <summary>
        /// Copies the recalculated figures into the bound properties. Each noise value uses
        /// "#,0.0": group separators and one decimal, so 12345.67 becomes "12,345.7" in a culture
        /// that groups with commas.
        /// </summary>
        private void SetOutputsFromPhysics()
        {
            // Reading the flag back from the model does not echo a write, because Set reports no
            // change when the value already matches.
            IncludeTerminationResistors = _physics.IncludeTerminationResistors;
            GainResistorsLabel = _physics.GainResistorsLabel;
            EnableTerminationResistors = _physics.EnableTerminationResistors;
            VoltageNoise = string.Format("{0:#,0.0}", _physics.VoltageNoise);
            CurrentNoiseMinus = string.Format("{0:#,0.0}", _physics.CurrentNoiseMinus);
            CurrentNoisePlus = string.Format("{0:#,0.0}", _physics.CurrentNoisePlus);
            GainResistorsNoise = string.Format("{0:#,0.0}", _physics.GainResistorsNoise);
            FeedbackResistorsNoise = string.Format("{0:#,0.0}", _physics.FeedbackResistorsNoise);
            VocmNoise = string.Format("{0:#,0.0}", _physics.VocmNoise);
            WarningBorderTemp = _physics.WarningBorderTemp;
        }

        #endregion Private methods
        #region Public properties
        public bool EnableTerminationResistors
        {
            get { return _enableTerminationResistors; }
            set { Set(() => EnableTerminationResistors, ref _enableTerminationResistors, value); }
        }

        public bool IncludeTerminationResistors
        {
            get { return _includeTerminationResistors; }
            set
            {
                // Set returns true only on a real change, so the model is written only when the
                // value differs from the stored one.
                if (Set(() => IncludeTerminationResistors, ref _includeTerminationResistors, value))
                {
                    _physics.IncludeTerminationResistors = _includeTerminationResistors;
                }
            }
        }

        public string GainResistorsLabel
        {
            get { return _gainResistorsLabel; }
            set { Set(() => GainResistorsLabel, ref _gainResistorsLabel, value); }
        }

        public string AmbientTemperature
        {
            get { return (_ambientTemperature); }
            set
            {
                double ph;
                // The text is always kept, but the model is updated only when TryParse succeeds in
                // the current culture. If "abc" is entered, it stays displayed while Physics keeps
                // the last valid temperature.
                if (Set(() => AmbientTemperature, ref _ambientTemperature, value))
                {
                    if (double.TryParse(_ambientTemperature, out ph))
                    {
                        _physics.AmbientTemperature = ph;
                    }
                }

            }
        }

        public string VoltageNoise
        {
            get { return _voltageNoise; }
            set { Set(() => VoltageNoise, ref _voltageNoise, value); }
        }
        public string CurrentNoiseMinus
        {
            get { return _currentNoiseMinus; }
            set { Set(() => CurrentNoiseMinus, ref _currentNoiseMinus, value); }
        }
        public string CurrentNoisePlus
        {
            get { return _currentNoisePlus; }
            set { Set(() => CurrentNoisePlus, ref _currentNoisePlus, value); }
        }
        public string GainResistorsNoise
        {
            get { return _gainResistorsNoise; }
            set { Set(() => GainResistorsNoise, ref _gainResistorsNoise, value); }
        }
        public string FeedbackResistorsNoise
        {
            get { return _feedbackResistorsNoise; }
            set { Set(() => FeedbackResistorsNoise, ref _feedbackResistorsNoise, value); }
        }
        public string VocmNoise
        {
            get { return _vocmNoise; }
            set { Set(() => VocmNoise, ref _vocmNoise, value); }
        }
        public bool WarningBorderTemp
        {
            get { return _warningBorderTemp; }
            set { Set(() => WarningBorderTemp, ref _warningBorderTemp, value); }
        }

        #endregion Public properties

        /// <summary>
        /// Values come from _physics rather than from the text field, so unparsed input is saved as
        /// the last valid temperature. For example, 25 is saved as "25.0".
        /// </summary>
        public Dictionary<string, string> GetSessionData()
        {

            return new Dictionary<string, string>
            {

                {"AmbientTemperature", string.Format("{0:#,0.0}", _physics.AmbientTemperature)},
                {"IncludeTerminationResistors", _physics.IncludeTerminationResistors.Equals(true) ? "True":"False"}
            };

        }

        public void PopulateFromSession(Dictionary<string, string> session)
        {
            // If a key is absent, the current temperature is kept, and termination resistors fall
            // back to true. Formatting a string argument with "{0:#,0.0}" leaves the text
            // unchanged, and the setter then parses it into Physics.
            AmbientTemperature = (session.ContainsKey("AmbientTemperature") ? string.Format("{0:#,0.0}", session["AmbientTemperature"]) : AmbientTemperature);
            // "True" in any casing turns termination resistors on; any other stored value turns them off.
            IncludeTerminationResistors = (session.ContainsKey("IncludeTerminationResistors") ? session["IncludeTerminationResistors"].ToUpper() == "TRUE" : true);

        }
    }
}
