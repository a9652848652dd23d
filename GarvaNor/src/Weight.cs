using System;
using System.Globalization;
using System.Linq;

namespace GarvaNor
{
    /// <summary>
    /// A weight with its unit and the number of decimals it is shown with, the counterpart of
    /// Length. ValueString goes on the wire, so it is culture-invariant.
    /// </summary>
    public class Weight
    {
        public enum EUnit
        {
            unknow,
            g,
            kg,
            lb,
            oz
        }

        private int _decimalLength;

        public EUnit Unit { get; set; }

        public double Value { get; set; }

        public int DecimalLength
        {
            get { return _decimalLength; }
            set { _decimalLength = value < 0 ? 0 : value; }
        }

        public bool Valid
        {
            get { return Unit != EUnit.unknow; }
        }

        /// <summary>
        /// Rounded half away from zero, e.g. 4000 with 1 digit gives "4000.0". The setter takes
        /// the digit count from the text, so "12.50" keeps 2 digits.
        /// </summary>
        public string ValueString
        {
            get
            {
                return Math.Round(Value, DecimalLength, MidpointRounding.AwayFromZero)
                    .ToString("F" + DecimalLength, CultureInfo.InvariantCulture);
            }
            set
            {
                DecimalLength = Length.CalcDecimalLength(value);
                Value = double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
            }
        }

        public string UnitString
        {
            get { return Valid ? Unit.ToString() : ""; }
        }

        public override string ToString()
        {
            return Valid ? $"{ValueString} {UnitString}" : "";
        }

        /// <summary>
        /// "4000.0 g". Text that is not a number and a known unit gives an invalid Weight.
        /// </summary>
        public static Weight Parse(string text)
        {
            string[] s = (text ?? "").Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (s.Length != 2)
            {
                return new Weight();
            }
            return Parse(s[0], s[1]);
        }

        /// <summary>
        /// The unit name ignores case; bad input gives an invalid Weight.
        /// </summary>
        public static Weight Parse(string value, string unit)
        {
            string name = Enum.GetNames(typeof(EUnit)).FirstOrDefault(n => string.Equals(n, unit?.Trim(), StringComparison.OrdinalIgnoreCase));
            double number;
            if (name == null || !double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return new Weight();
            }
            return new Weight() { ValueString = value.Trim(), Unit = (EUnit)Enum.Parse(typeof(EUnit), name) };
        }

        private double Grams
        {
            get
            {
                switch (Unit)
                {
                    case EUnit.kg: return Value * 1000;
                    case EUnit.lb: return Value * 453.59237;
                    case EUnit.oz: return Value * 28.349523125;
                    default: return Value;
                }
            }
        }

        /// <summary>
        /// The same mass once both are in grams; an invalid weight equals nothing.
        /// </summary>
        public bool ValueEquals(object obj)
        {
            Weight other = obj as Weight;
            return other != null && Valid && other.Valid && Grams == other.Grams;
        }
    }
}
