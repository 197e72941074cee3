/*
 * Holds one catalogue row as plain settable fields. The setters store values with no checks and
 * raise no change notification. PartsList builds one instance for each CSV line that loads and
 * fills every property from a fixed column. Numeric columns arrive already parsed, and an empty
 * cell gives 0. The noise and bandwidth-constant columns keep the raw text of the cell. No
 * property derives its value from another, so agreement between fields rests on the catalogue data
 * alone.
 */
using System.Runtime.CompilerServices;
using GalaSoft.MvvmLight;

namespace DiffAmpCalc.Models
{
    /// <summary>
    /// The loader fills an instance through one object initializer, so a row whose parsing throws
    /// is never added in a partly set state.
    /// </summary>
    public class PartItem
    {
        /// <summary>
        /// Column 0, copied verbatim; the loader splits on commas without trimming, so surrounding
        /// spaces stay in the id.
        /// </summary>
        private string _partId;
        /// <summary>
        /// Columns 1 and 2 fill these two limits, and nothing checks that the maximum is at least
        /// the minimum.
        /// </summary>
        private double _supplyVsMax;
        private double _supplyVsMin;

        /// <summary>
        /// Column 3.
        /// </summary>
        private double _supplyIs;

        /// <summary>
        /// Columns 4 to 7 fill the four input-range fields in the order they are declared here.
        /// </summary>
        private double _inputRangeVpVnVcc;
        private double _inputRangeVocmVcc;

        private double _inputRangeVpVnVee;
        private double _inputRangeVocmVee;

        /// <summary>
        /// Columns 8 and 9 fill these, and columns 10 and 11 fill the two speed fields below.
        /// </summary>
        private double _outputRangeVoutPVoutNVcc;
        private double _outputRangeVoutPVoutNVee;
        private double _ssSpeedMHz;
        private double _ssSpeedVperus;
        /// <summary>
        /// Column 12. Column order differs from field order here: NoiseI comes from column 14 and
        /// NoiseVocm from column 13.
        /// </summary>
        private string _noiseV;
        private string _noiseI;
        private string _noiseVocm;
        /// <summary>
        /// Column 26, kept as raw text.
        /// </summary>
        private string _productLink;
        /// <summary>
        /// Not a catalogue column: every loaded part gets the same path to an icon file in the
        /// assembly's folder.
        /// </summary>
        private string _productLinkImage;
        /// <summary>
        /// Columns 15 and 16, kept as text, so the loader accepts any content here, including text
        /// that is not a number.
        /// </summary>
        private string _bwConstantsMult;
        private string _bwConstantsExp;
        /// <summary>
        /// Column 17. Columns 18 to 20 and 21 to 23 fill the A, B and M constants in that order.
        /// </summary>
        private double _gbw;
        private double _hd2ConstantA;
        private double _hd2ConstantB;
        private double _hd2ConstantM;
        private double _hd3ConstantA;
        private double _hd3ConstantB;
        private double _hd3ConstantM;
        /// <summary>
        /// Column 24.
        /// </summary>
        private double _thetaJa;
        /// <summary>
        /// True only for the first row the loader adds. Its counter advances only after a
        /// successful add, so a header line that fails to parse leaves the first data row selected.
        /// </summary>
        private bool _isSelected;
        /// <summary>
        /// Column 25, raw text.
        /// </summary>
        private string _partType;
        /// <summary>
        /// Column 27 is the last column the loader reads, so a row with only 27 columns is dropped
        /// whole.
        /// </summary>
        private double _minGain;

        public string PartId
        {
            get { return _partId; }
            set
            {
                _partId = value;
            }
        }

        public double SupplyVsMax
        {
            get { return _supplyVsMax; }
            set
            {
                _supplyVsMax = value;
            }
        }

        public double SupplyVsMin
        {
            get { return _supplyVsMin; }
            set
            {
                _supplyVsMin = value;
            }
        }

        public double SupplyIs
        {
            get { return _supplyIs; }
            set
            {
                _supplyIs = value;
            }
        }

        public double InputRangeVpVnVcc
        {
            get { return _inputRangeVpVnVcc; }
            set
            {
                _inputRangeVpVnVcc = value;
            }
        }

        public double InputRangeVocmVcc
        {
            get { return _inputRangeVocmVcc; }
            set
            {
                _inputRangeVocmVcc = value;
            }
        }

        public double InputRangeVpVnVee
        {
            get { return _inputRangeVpVnVee; }
            set
            {
                _inputRangeVpVnVee = value;
            }
        }

        public double InputRangeVocmVee
        {
            get { return _inputRangeVocmVee; }
            set
            {
                _inputRangeVocmVee = value;
            }
        }

        public double OutputRangeVoutPVoutNVcc
        {
            get { return _outputRangeVoutPVoutNVcc; }
            set
            {
                _outputRangeVoutPVoutNVcc = value;
            }
        }

        public double OutputRangeVoutPVoutNVee
        {
            get { return _outputRangeVoutPVoutNVee; }
            set
            {
                _outputRangeVoutPVoutNVee = value;
            }
        }

        public double SSSpeedMHz
        {
            get { return _ssSpeedMHz; }
            set
            {
                _ssSpeedMHz = value;
            }
        }

        public double SSSpeedVperus
        {
            get { return _ssSpeedVperus; }
            set
            {
                _ssSpeedVperus = value;
            }
        }

        public string NoiseV
        {
            get { return _noiseV; }
            set
            {
                _noiseV = value;
            }
        }

        public string NoiseI
        {
            get { return _noiseI; }
            set
            {
                _noiseI = value;
            }
        }

        public string NoiseVocm
        {
            get { return _noiseVocm; }
            set
            {
                _noiseVocm = value;
            }
        }

        public string ProductLink
        {
            get { return _productLink; }
            set { _productLink = value; }
        }

        public string ProductLinkImage
        {
            get { return _productLinkImage; }
            set { _productLinkImage = value; }
        }

        public string BwConstantsMult
        {
            get { return _bwConstantsMult; }
            set
            {
                _bwConstantsMult = value;
            }
        }

        public string BwConstantsExp
        {
            get { return _bwConstantsExp; }
            set
            {
                _bwConstantsExp = value;
            }
        }

        public double GBW
        {
            get { return _gbw; }
            set
            {
                _gbw = value;
            }
        }

        public double Hd2ConstantA
        {
            get { return _hd2ConstantA; }
            set
            {
                _hd2ConstantA = value;
            }
        }

        public double Hd2ConstantB
        {
            get { return _hd2ConstantB; }
            set
            {
                _hd2ConstantB = value;
            }
        }

        public double Hd2ConstantM
        {
            get { return _hd2ConstantM; }
            set
            {
                _hd2ConstantM = value;
            }
        }

        public double Hd3ConstantA
        {
            get { return _hd3ConstantA; }
            set
            {
                _hd3ConstantA = value;
            }
        }

        public double Hd3ConstantB
        {
            get { return _hd3ConstantB; }
            set
            {
                _hd3ConstantB = value;
            }
        }

        public double Hd3ConstantM
        {
            get { return _hd3ConstantM; }
            set
            {
                _hd3ConstantM = value;
            }
        }

        public double ThetaJa
        {
            get { return _thetaJa; }
            set
            {
                _thetaJa = value;
            }
        }

        /// <summary>
        /// Setting this on one part does not clear it on the others; nothing here enforces a single
        /// selection.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
            }
        }

        public string PartType
        {
            get { return _partType; }
            set { _partType = value; }
        }

        public double MinGain
        {
            get { return _minGain; }
            set { _minGain = value; }
        }
    }
}
