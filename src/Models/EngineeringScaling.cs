/*
 * Maps an engineering exponent, a multiple of 3 from -9 to 9, to its multiplier and one-letter
 * prefix through a fixed static table. Both lookups scan the table for an exact exponent match and
 * share no other state. An exponent outside the table, such as 2 or 12, gives 0.0 from
 * getScaleFactor and null from getPrefix.
 */
namespace DiffAmpCalc.Models
{
    public class EngineeringScaling
    {
        public EngineeringScaling(int e, double m, string p)
        {
            Exponent = e;
            Multiplier = m;
            Prefix = p;
        }

        /// <summary>
        /// Exponent 0 pairs with multiplier 1 and an empty prefix.
        /// </summary>
        private static EngineeringScaling[] _engineeringScales =
        {
            new EngineeringScaling(9,1000000000,"G"),
            new EngineeringScaling(6,1000000,"M"),
            new EngineeringScaling(3,1000,"k"),
            new EngineeringScaling(0,1,""),
            new EngineeringScaling(-3,.001,"m"),
            new EngineeringScaling(-6,.000001,"u"),
            new EngineeringScaling(-9,.000000001,"n")
        };

        public int Exponent { get; set; }
        public double Multiplier { get; set; }
        public string Prefix { get; set; }

        public static double getScaleFactor(int exponent)
        {
            for (int i = 0; i < _engineeringScales.Length; i++)
            {
                if (exponent == _engineeringScales[i].Exponent)
                    return _engineeringScales[i].Multiplier;
            }
            return 0.0;
        }

        public static string getPrefix(int exponent)
        {
            for (int i = 0; i < _engineeringScales.Length; i++)
            {
                if (exponent == _engineeringScales[i].Exponent)
                    return _engineeringScales[i].Prefix;
            }
            return null;
        }
    }
}
