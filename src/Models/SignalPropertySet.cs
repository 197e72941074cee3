using System;
using System.Drawing;

namespace DiffAmpCalc.Models
{
    /// <summary>
    /// Maintains signal properties and graphic properties for plots on GraphView control.
    /// </summary>
    public class SignalPropertySet
    {
        //Graph labels of input, output, and differential channels.
        public string Id { get; set; }

        //Plus channel signal properties.
        public SignalProperties PlusChannel { get; set; }

        //Minus channel signal properties.
        public SignalProperties MinusChannel { get; set; }

        //Differential channel signal properties.
        public SignalProperties DifferentialChannel { get; set; }

        //Graph maximum y-axis limit
        public double MaximumGraphLimit { get; set; }

        //Graph minimum y-axis limit
        public double MinimumGraphLimit { get; set; }

        //horizontal interval value
        public double HorizontalInterval { get; set; }

        //horizontal width value
        public int HorizontalWidth { get; set; }

        //positive supply voltage
        public double Vcc { get; set; }

        //negative supply voltage
        public double Vee { get; set; }

        //common mode voltage
        public double Vocm { get; set; }

        //display Vcc
        public bool ShowVCC { get; set; }

        //display Vee
        public bool ShowVEE { get; set; }

        //display Vocm
        public bool ShowVOCM { get; set; }

        //Background graph color.
        public KnownColor ChangeBGColor { get; set; }
        //Graph's title
        public string GraphLabel { get; set; }
        //used for graph labels along x axis.
        public bool isInputGraph { get; set; }

        public bool isOutputGraph { get; set; }


        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="id"></param>
        public SignalPropertySet(string id)
        {
            Id = id;
            
            PlusChannel = new SignalProperties();
            MinusChannel = new SignalProperties();
            DifferentialChannel = new SignalProperties();
            MaximumGraphLimit = 5;
            // The default y-axis range runs from -1 to 5.
            MinimumGraphLimit = -1;
            HorizontalInterval = 0;
            Vcc = 0.1;
            Vee = -0.1;
            Vocm = 0;
            ChangeBGColor = KnownColor.Black;
            GraphLabel = "";
            isInputGraph = false;
            isOutputGraph = false;
        }
        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="set"></param>
        public SignalPropertySet(SignalPropertySet set)
        {
            Id = set.Id;
            PlusChannel = new SignalProperties(set.PlusChannel);
            MinusChannel = new SignalProperties(set.MinusChannel);
            DifferentialChannel = new SignalProperties(set.DifferentialChannel);
            MaximumGraphLimit = set.MaximumGraphLimit;
            MinimumGraphLimit = set.MinimumGraphLimit;
            HorizontalInterval = set.HorizontalInterval;
            HorizontalWidth = set.HorizontalWidth;
            Vcc = set.Vcc;
            Vee = set.Vee;
            Vocm = set.Vocm;
            ShowVCC = set.ShowVCC;
            ShowVEE = set.ShowVEE;
            ShowVOCM = set.ShowVOCM;
            ChangeBGColor = set.ChangeBGColor;
            GraphLabel = set.GraphLabel;
            isInputGraph = set.isInputGraph;
            isOutputGraph = set.isOutputGraph;
        }
        /// <summary>
        /// Performs property equality method for all class items including signal source points.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(SignalPropertySet other)
        {
            // Id must be non-null or this throws.
            bool ret = (Id.Equals(other.Id));
            bool plus = PlusChannel.Equals(other.PlusChannel);
            bool minus = MinusChannel.Equals(other.MinusChannel);

            if ((PlusChannel.VAC != null) && (other.PlusChannel.VAC != null))
            {
                plus &= CompareArrayValues(PlusChannel.VAC, other.PlusChannel.VAC);
            }

            if ((MinusChannel.VAC != null) && (other.MinusChannel.VAC != null))
            {
                minus &= CompareArrayValues(MinusChannel.VAC, other.MinusChannel.VAC);
            }

            bool diff = DifferentialChannel.Equals(other.DifferentialChannel);

            if ((DifferentialChannel.VAC != null) && (other.DifferentialChannel.VAC != null))
            {
                diff &= CompareArrayValues(DifferentialChannel.VAC, other.DifferentialChannel.VAC);
            }

            bool max = MaximumGraphLimit.Equals(other.MaximumGraphLimit);
            bool min = MinimumGraphLimit.Equals(other.MinimumGraphLimit);

            // Supply voltages, display flags, color, labels and horizontal settings are drawn too,
            // so they are part of equality.
            bool graph = Vcc.Equals(other.Vcc) & Vee.Equals(other.Vee) & Vocm.Equals(other.Vocm)
                & ShowVCC == other.ShowVCC & ShowVEE == other.ShowVEE & ShowVOCM == other.ShowVOCM
                & ChangeBGColor == other.ChangeBGColor & GraphLabel == other.GraphLabel
                & HorizontalInterval.Equals(other.HorizontalInterval) & HorizontalWidth == other.HorizontalWidth
                & isInputGraph == other.isInputGraph & isOutputGraph == other.isOutputGraph;
            return ret & plus & minus & diff & max & min & graph;
        }
        /// <summary>
        /// Check to see if array values are equal.
        /// </summary>
        /// <param name="array1"></param>
        /// <param name="array2"></param>
        /// <returns></returns>
        private bool CompareArrayValues(double[] array1, double[] array2)
        {
            bool result = true;

            // Arrays of different lengths differ; otherwise each element is compared.
            if (array1.Length != array2.Length)
            {
                return false;
            }
            if(!array1.Equals(null) && !array2.Equals(null))
            {
                for(int i = 0; i < array1.Length; i++)
                {
                    double val1 = array1[i];
                    double val2 = array2[i];

                    result &= (val1 == val2) ? true : false;
                }
            }

            return result;
        }
    }
}
