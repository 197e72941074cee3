using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using GalaSoft.MvvmLight;

namespace DiffAmpCalc.Models
{
    /// <summary>
    /// Loads the whole parts catalogue once, in the constructor. A missing catalogue throws; a row
    /// that does not load is skipped and the rows after it still load.
    /// </summary>
    public class PartsList : ObservableObject
    {
        /// <summary>
        /// The same list instance is returned every time, and callers can change it.
        /// </summary>
        public List<PartItem> PartsItemList
        {
            get
            {
                return _partsItemList;
            }
        }

        private List<PartItem> _partsItemList = new List<PartItem>();
        public PartsList()
        {
            // The data file is looked up beside the executing assembly, not in the working
            // directory.
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            string csvPath = Path.Combine(path, "DiffAmpCalc.csv");

            // Every part gets this same image path, whether or not the file exists.
            string filePath = Path.Combine(path, "document_icon.png");
            // Every line, including any header line, is treated as a data row; a header that
            // does not parse as numbers is skipped like any other row that does not load.
            string[] lines = File.ReadAllLines(csvPath);
            int index = 0;
            foreach (var line in lines)
            {
                try
                {
                    // A plain split on commas, so a quoted field that contains a comma shifts
                    // every column after it.
                    var items = line.Split(',');

                    // Needs at least 28 columns (index 0 to 27). A shorter row throws an index
                    // error, which the catch below swallows, so that row alone is dropped.
                    _partsItemList.Add(new PartItem()
                    {
                        PartId = items.GetValue(0).ToString(),
                        SupplyVsMax = SafeConvert(items.GetValue(1).ToString(), 0d),
                        SupplyVsMin = SafeConvert(items.GetValue(2).ToString(), 0d),                        
                        SupplyIs = SafeConvert(items.GetValue(3).ToString(), 0d),

                        InputRangeVpVnVcc = SafeConvert(items.GetValue(4).ToString(), 0d),
                        InputRangeVocmVcc = SafeConvert(items.GetValue(5).ToString(), 0d),
                        InputRangeVpVnVee = SafeConvert(items.GetValue(6).ToString(), 0d),
                        InputRangeVocmVee = SafeConvert(items.GetValue(7).ToString(), 0d),

                        OutputRangeVoutPVoutNVcc = SafeConvert(items.GetValue(8).ToString(), 0d),
                        OutputRangeVoutPVoutNVee = SafeConvert(items.GetValue(9).ToString(), 0d),
                        SSSpeedMHz = SafeConvert(items.GetValue(10).ToString(), 0d),
                        SSSpeedVperus = SafeConvert(items.GetValue(11).ToString(), 0d),
                        NoiseV = items.GetValue(12).ToString(),
                        NoiseVocm = items.GetValue(13).ToString(),
                        NoiseI = items.GetValue(14).ToString(),
                        BwConstantsMult = items.GetValue(15).ToString(),
                        BwConstantsExp = items.GetValue(16).ToString(),
                        GBW = SafeConvert(items.GetValue(17).ToString(), 0d),
                        Hd2ConstantA = SafeConvert(items.GetValue(18).ToString(), 0d),
                        Hd2ConstantB = SafeConvert(items.GetValue(19).ToString(), 0d),
                        Hd2ConstantM = SafeConvert(items.GetValue(20).ToString(), 0d),
                        Hd3ConstantA = SafeConvert(items.GetValue(21).ToString(), 0d),
                        Hd3ConstantB = SafeConvert(items.GetValue(22).ToString(), 0d),
                        Hd3ConstantM = SafeConvert(items.GetValue(23).ToString(), 0d),
                        ThetaJa = SafeConvert(items.GetValue(24).ToString(), 0d),
                        PartType = items.GetValue(25).ToString(),
                        ProductLink = items.GetValue(26).ToString(),
                        ProductLinkImage = filePath,
                        IsSelected = (index == 0 ? true : false),
                        MinGain = SafeConvert(items.GetValue(27).ToString(), 0d)
                    }
                        );                        
                    // Counts the rows added so far, so that only the first one is marked selected.
                    index++;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Only null or empty text gives the default. Other bad text, for example "n/a", throws a
        /// FormatException. The catalogue's numbers are read with the invariant culture, so "1.5"
        /// is one and a half wherever the program runs.
        /// </summary>
        public static T SafeConvert<T>(string s, T defaultValue)
        {
            if (string.IsNullOrEmpty(s))
                return defaultValue;

            return (T)Convert.ChangeType(s, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
