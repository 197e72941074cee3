/*
 * Turns the results held by the shared Physics model into display strings for bindable properties.
 * The constructor takes the Physics instance from the service locator and subscribes to
 * NotificationMessage<Physics>. When a notification's text contains "Recalculate" or
 * "DoAltNCommand", SetOutputsFromPhysics reads the model and assigns every property. Each setter
 * goes through MVVM Light's Set, which raises PropertyChanged only when the value actually
 * differs. The initial "1.0" and "1" field values are shown until the first matching message
 * arrives.
 */
using System;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;
using DiffAmpCalc.Models;

namespace DiffAmpCalc.ViewModel
{
    public class AnalysisViewModel : ViewModelBase
    {
        #region Constructors

        public AnalysisViewModel()
        {
            _physics = ServiceLocator.Current.GetInstance<Physics>();
            Messenger.Default.Register<NotificationMessage<Physics>>(this, message =>
            {
                // The match is by substring, so a notification text that only contains one of
                // these words also triggers a refresh.
                if (message.Notification.Contains("Recalculate") || message.Notification.Contains("DoAltNCommand"))
                {
                    SetOutputsFromPhysics();
                }
            });
        }

        #endregion Constructors
        #region Private fields

        private Physics _physics;
        private string _max3dBBandwidth = "1.0";
        private string _differentialOutputSwing = "1.0";
        private string _differentialOutputNoiseDensity = "1.0";
        private string _rmsDifferentialOutputNoise = "1.0";
        private string _SNR = "1.0";
        private string _HD2_HD3 = "1.0";
        private string _THD_SNDR = "1.0";
        private string _ENOB = "1.0";
        private string _SFDR = "1";

        #endregion Private fields
        #region Private methods

        /// <summary>
        /// Pulls every output from _physics in one pass. It applies numeric formats and sentinel
        /// substitutions, then may blank the distortion figures. The model must already be
        /// recalculated, because this method only reads it.
        /// </summary>
        private void SetOutputsFromPhysics()
        {
            // A value of -1 is a sentinel shown as "N/A". Any other value is turned into a string
            // and handed to Conversion.RoundToSignificantDigits with 3.
            Max3dBBandwidth = _physics.Max3dBBandwidth == -1 ? "N/A" : DiffAmpCalc.Models.Conversion.RoundToSignificantDigits(_physics.Max3dBBandwidth.ToString(), 3);
            // The format "{0:#0.000}" keeps at least one integer digit and exactly three decimals,
            // so 1.5 becomes "1.500".
            DifferentialOutputSwing = string.Format("{0:#0.000}", _physics.DifferentialOutputSwing);
            DifferentialOutputNoiseDensity = string.Format("{0:#0.0}", _physics.DifferentialOutputNoiseDensity);
            // Here -1 also shows "N/A". Above 10000 the decimal is dropped, so 12345.67 becomes
            // "12346", while 123.46 becomes "123.5".
            RmsDifferentialOutputNoise = _physics.RmsDifferentialOutputNoise == -1
                                             ? "N/A"
                                             : _physics.RmsDifferentialOutputNoise > 10000
                                                ? string.Format("{0:#0}", _physics.RmsDifferentialOutputNoise)
                                                : string.Format("{0:#0.0}", _physics.RmsDifferentialOutputNoise);
            // An SNR of exactly zero is shown as "XXXX". Otherwise the value is rounded to a whole
            // number.
            SNR = _physics.SNR.Equals(0) ? "XXXX" : string.Format("{0:#0}", _physics.SNR);

            // These four values are already strings in the model, so they are copied without
            // formatting.
            HD2_HD3 = _physics.HD2_HD3;
            THD_SNDR = _physics.THD_SNDR;
            ENOB = _physics.ENOB;
            SFDR = _physics.SFDR;

            // The distortion figures are blanked when gain is above 4 on a part whose PartType is
            // not "2", or when ENOB is numeric and below 4. The "N/A" check comes before
            // double.Parse, so that literal is never parsed. Every other ENOB string has to be
            // numeric.
            if ((_physics.TargetGain > 4 && _physics.SelectedPart.PartType != "2") || (_physics.ENOB != "N/A" && double.Parse(_physics.ENOB) < 4)) {
                HD2_HD3 = "N/A";
                THD_SNDR = "N/A";
                SFDR = "N/A";
                ENOB = "N/A";
                // ENOB is replaced by "LOW" only when the low-ENOB test caused the blanking. An
                // ENOB of "3.2" shows "LOW", while gain 5 on a non-"2" part with ENOB "6.1" shows
                // "N/A".
                ENOB = ((_physics.ENOB != "N/A" && double.Parse(_physics.ENOB) < 4)) ? "LOW" : ENOB;

                // When the model's DoAltNCommand flag is set, the model's own strings are
                // restored, which undoes the blanking above.
                if (_physics.DoAltNCommand) {
                    HD2_HD3 = _physics.HD2_HD3;
                    THD_SNDR = _physics.THD_SNDR;
                    ENOB = _physics.ENOB;
                    SFDR = _physics.SFDR;
                }
            }
        }

        #endregion Private methods
        #region Public properties

        public string Max3dBBandwidth
        {
            get { return _max3dBBandwidth; }
            set { Set(() => Max3dBBandwidth, ref _max3dBBandwidth, value); }
        }
        public string DifferentialOutputSwing
        {
            get { return _differentialOutputSwing; }
            set { Set(() => DifferentialOutputSwing, ref _differentialOutputSwing, value); }
        }
        public string DifferentialOutputNoiseDensity
        {
            get { return _differentialOutputNoiseDensity; }
            set { Set(() => DifferentialOutputNoiseDensity, ref _differentialOutputNoiseDensity, value); }
        }
        public string RmsDifferentialOutputNoise
        {
            get { return _rmsDifferentialOutputNoise; }
            set { Set(() => RmsDifferentialOutputNoise, ref _rmsDifferentialOutputNoise, value); }
        }
        public string SNR
        {
            get { return _SNR; }
            set { Set(() => SNR, ref _SNR, value); }
        }
        public string HD2_HD3
        {
            get { return _HD2_HD3; }
            set { Set(() => HD2_HD3, ref _HD2_HD3, value); }
        }
        public string THD_SNDR
        {
            get { return _THD_SNDR; }
            set { Set(() => THD_SNDR, ref _THD_SNDR, value); }
        }
        public string ENOB
        {
            get { return _ENOB; }
            set { Set(() => ENOB, ref _ENOB, value); }
        }
        public string SFDR
        {
            get { return _SFDR; }
            set { Set(() => SFDR, ref _SFDR, value); }
        }
        #endregion Public properties

    }
}
