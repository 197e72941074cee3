namespace DiffAmpCalc.Models
{

    /// <summary>
    /// Defines signal properties for input and output graphics.
    /// </summary>
    public class SignalProperties 
    {
        public double [] VAC { get; set; }
        public double VDC { get; set; }
        public double MaxVoltage { get; set; }
        public double MinVoltage { get; set; }
        public bool ShowVAC { get; set; }
        public bool ShowVDC { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public SignalProperties ()
        {
            // VAC starts null, meaning no waveform yet. Equality checks in SignalPropertySet skip
            // element comparison when either side is null.
            VAC = null;
            VDC = 0;
            MaxVoltage = 0;
            MinVoltage = 0;
        }
        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="props"></param>
        public SignalProperties (SignalProperties props)
        {
            // The VAC array is copied, so the copy keeps these values when the source's array is
            // filled anew.
            VAC = props.VAC != null ? (double[])props.VAC.Clone() : null;
            VDC = props.VDC;
            MinVoltage = props.MinVoltage;
            MaxVoltage = props.MaxVoltage;
            ShowVAC = props.ShowVAC;
            ShowVDC = props.ShowVDC;
        }

        /// <summary>
        /// Compares two different properties for equality.
        /// </summary>
        /// <param name="props"></param>
        /// <returns></returns>
        public bool Equals (SignalProperties props)
        {
            bool result = true;
            
            // Only whether VAC is present is compared here. Element-by-element comparison is done
            // by SignalPropertySet.Equals.
            result = (VAC == null) == (props.VAC == null) ? result : false;
            result = VDC == props.VDC ? result : false;
            result = MinVoltage == props.MinVoltage ? result : false;
            result = MaxVoltage == props.MaxVoltage ? result : false;
            result = ShowVAC == props.ShowVAC ? result : false;
            result = ShowVDC == props.ShowVDC ? result : false;

            return result;
        }
    }
}
