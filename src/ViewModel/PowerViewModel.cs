/*
 * Shows circuit power and supply current figures from a shared Physics object in display units.
 * The constructor resolves Physics through the service locator and subscribes to Physics
 * notifications. Any message naming the power consumption result pulls fresh values through
 * SetOutputsFromPhysics. That method scales, rounds and labels each figure and pushes them into
 * bindable properties. The total power is also written back into Physics whenever it changes.
 */
using DiffAmpCalc.Models;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;
using System;
using System.Linq;

namespace DiffAmpCalc.ViewModel
{
    public class PowerViewModel : ViewModelBase
    {
        public PowerViewModel()
        {
            _physics = ServiceLocator.Current.GetInstance<Physics>();
            Messenger.Default.Register<NotificationMessage<Physics>>(this, (message) =>
            {
                // This is a substring match on the notification text. A message that mentions
                // PowerConsumption anywhere, alone or among other names, triggers a refresh, and
                // other messages are ignored.
                if (message.Notification.Contains(nameof(_physics.PowerConsumption)))
                {
                    SetOutputsFromPhysics();
                }
            });
        }
        #region storage variables
        /// <summary>
        /// Obtained once in the constructor, read by SetOutputsFromPhysics and written by the
        /// PowerTotal setter.
        /// </summary>
        private Physics _physics;
        private double _pO;
        private double _pPlus;
        private double _pMinus;
        private double _pTotal;
        private string _pUnits;
        private double _iPlus;
        private double _iMinus;
        private string _iUnits;
        private bool _warningBorderPower;
        #endregion
        #region public properties
        /// <summary>
        /// Power consumption Po, in PowerUnits
        /// </summary>
        public double PowerOut
        {
            get { return _pO; }
            set { Set(() => PowerOut, ref _pO, value); }
        }
        /// <summary>
        /// Power consumption of the positive power supply, in PowerUnits
        /// </summary>
        public double PowerPlus
        {
            get { return _pPlus; }
            set { Set(() => PowerPlus, ref _pPlus, value); }
        }
        /// <summary>
        /// Power consumption of the negative power supply, in PowerUnits
        /// </summary>
        public double PowerMinus
        {
            get { return _pMinus; }
            set { Set(() => PowerMinus, ref _pMinus, value); }
        }
        /// <summary>
        /// Total power consumption of the circuit, in PowerUnits
        /// </summary>
        public double PowerTotal
        {
            get { return _pTotal; }
            set { if
                    (Set(() => PowerTotal, ref _pTotal, value) )
                {
                    // Set returns true only when the value changed, so Physics receives the total
                    // only on a change. That total has already been divided by the power scale
                    // factor and rounded.
                    _physics.PowerTotal = _pTotal;
                }
            }
        }
        /// <summary>
        /// Units of power
        /// </summary>
        public string PowerUnits
        {
            get { return _pUnits; }
            set { Set(() => PowerUnits, ref _pUnits, value); }
        }
        /// <summary>
        /// Units of current
        /// </summary>
        public string CurrentUnits
        {
            get { return _iUnits; }
            set { Set(() => CurrentUnits, ref _iUnits, value); }
        }
        /// <summary>
        /// Current drawn by the positive supply, in CurrentUnits
        /// </summary>
        public double CurrentPlus
        {
            get { return _iPlus; }
            set { Set(() => CurrentPlus, ref _iPlus, value); }
        }
        /// <summary>
        /// Current drawn by the negative supply, in CurrentUnits
        /// </summary>
        public double CurrentMinus
        {
            get { return _iMinus; }
            set { Set(() => CurrentMinus, ref _iMinus, value); }
        }
        public void SetOutputsFromPhysics()
        {
            // Scale factors for the chosen units. Dividing a raw value by one expresses it in
            // those units, which the prefix strings below then label.
            double Power = EngineeringScaling.getScaleFactor(_physics.PowerConsumption.Punits);
            double Current = EngineeringScaling.getScaleFactor(_physics.PowerConsumption.Iunits);
            // Powers are rounded to whole units with the default midpoint-to-even rule of
            // Math.Round, so 2.5 becomes 2 and 3.5 becomes 4.
            PowerOut = Math.Round(_physics.PowerConsumption.Po / Power, 0);
            PowerPlus = Math.Round(_physics.PowerConsumption.Pplus / Power, 0);
            PowerMinus = Math.Round(_physics.PowerConsumption.Pminus / Power, 0);
            // The total is summed from the unrounded parts before rounding, so it can differ from
            // the sum of the displayed parts. Three scaled parts of 0.4 each show as 0, but their
            // total of 1.2 shows as 1.
            PowerTotal = Math.Round((_physics.PowerConsumption.Po + _physics.PowerConsumption.Pplus + _physics.PowerConsumption.Pminus) / Power, 0);
            PowerUnits = EngineeringScaling.getPrefix(_physics.PowerConsumption.Punits) + "W";
            // Currents keep one decimal place, unlike the powers.
            CurrentPlus = Math.Round(_physics.PowerConsumption.Iplus / Current, 1);
            CurrentMinus = Math.Round(_physics.PowerConsumption.Iminus / Current, 1);
            CurrentUnits = EngineeringScaling.getPrefix(_physics.PowerConsumption.Iunits) + "A";
            WarningBorderPower = _physics.WarningBorderPower;
        }
        /// <summary>
        /// Show or hide the power warning border
        /// </summary>
        public bool WarningBorderPower
        {
            get { return _warningBorderPower; }
            set { Set(() => WarningBorderPower, ref _warningBorderPower, value); }
        }
        #endregion
    }
}
