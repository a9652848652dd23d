/*
 * One ingredient line inside a formula: a UUID, a code and name capped by encoded byte length, and
 * a weight and tolerance in grams. Weight and tolerance are decimals, rounded on every write to
 * Settings.IngredientDigits places, with double wrappers for binding. Verify enforces the accepted
 * ranges by throwing localized messages. ToCmdContent formats one device line. FromSingleLine
 * parses a tab-separated record, and CopyFrom takes the identity and labels from a library entry
 * while keeping the weight and tolerance.
 */
using GarvaNor;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;

namespace FormulaDownloader.Formula
{
    // Suppose the code may be changed
    // We should not use dictionary keyed by code

    [Serializable()]
    public class IngredientInfo : ProfileBase
    {
        #region Fields
        private AppStatus AppStat
        {
            get
            {
                return AppStatus.AppStat;
            }
        }

        private UserSettings Settings
        {
            get
            {
                return AppStat.Settings;
            }
        }
        #endregion Field

        #region Members
        string _uuid = Guid.NewGuid().ToString();

        public string UUID
        {
            get
            {
                return _uuid;
            }

            set
            {
                SetValue(ref _uuid, value, nameof(UUID));
            }
        }

        string _code = "";

        /// <summary>
        /// 10 character
        /// </summary>
        public string Code
        {
            get
            {
                return _code;
            }

            set
            {
                // Uses the shared FormulaInfo.LimitToLength, so a null code is stored as "" and
                // the cap is 10 bytes in Settings.Encoding.
                SetValue(ref _code, 
                    FormulaInfo.LimitToLength(value, 10, Settings.Encoding),
                    nameof(Code),
                    nameof(ShortDesc),
                    nameof(LongDesc));
            }
        }

        string _name = "";

        /// <summary>
        /// 40 character
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                SetValue(ref _name, 
                    FormulaInfo.LimitToLength(value, 40, Settings.Encoding),
                    nameof(Name),
                    nameof(ShortDesc),
                    nameof(LongDesc));
            }
        }

        decimal _weight = 1.0m;

        /// <summary>
        /// In gram
        /// Double.Parse(value.ToString(). Format ("f" + IngredientDigits)) during write occurrence
        /// </summary>
        public decimal Weight
        {
            get
            {
                return _weight;
            }

            set
            {
                // Rounds by formatting to a fixed number of decimals and parsing back. With
                // IngredientDigits 2, 12.3456 is stored as 12.35, and 12.5 as 12.50; the decimal
                // keeps that scale for display. Formatting and parsing both use the current
                // culture, so the round trip matches.
                SetValue(ref _weight, 
                    Decimal.Parse(value.ToString($"f{Settings.IngredientDigits}")),
                    nameof(Weight),
                    nameof(WeightDouble),
                    nameof(LongDesc));
            }
        }

        /// <summary>
        /// For databind
        /// </summary>
        [XmlIgnore]
        public double WeightDouble
        {
            get
            {
                return Decimal.ToDouble(Weight);
            }

            set
            {
                // Goes through the Weight setter, so rounding and every notification still apply.
                // NaN or an infinite double makes the decimal constructor throw an
                // OverflowException.
                Weight = new decimal(value);
            }
        }

        decimal _tolerance = 0;

        /// <summary>
        /// In gram
        /// Double.Parse(value.ToString(). Format ("f" + IngredientDigits)) during write occurrence
        /// </summary>
        public decimal Tolerance
        {
            get
            {
                return _tolerance;
            }

            set
            {
                SetValue(ref _tolerance, 
                    Decimal.Parse(value.ToString($"f{Settings.IngredientDigits}")),
                    nameof(Tolerance),
                    nameof(ToleranceDouble),
                    nameof(LongDesc));
            }
        }

        /// <summary>
        /// For databind
        /// </summary>
        [XmlIgnore]
        public double ToleranceDouble
        {
            get
            {
                return Decimal.ToDouble(Tolerance);
            }

            set
            {
                Tolerance = new decimal(value);
            }
        }

        [XmlIgnore]
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                SetValue(ref _isSelected, value, nameof(IsSelected));
            }
        }

        bool _isSelected;
        #endregion

        #region Method

        /// <summary>
        /// If anything is invalid, exception should be thrown
        /// </summary>
        public void Verify()
        {
            // The checks run in order and the first failure throws. A weight must be above 0 and
            // below 7500, so both 0 and 7500 are rejected. A tolerance of 0 or 10 is accepted.
            if (Weight <= 0)
            {
                throw new Exception(LangHelper.GetString("txtWeightMustMoreThan0"));
            }
            if (Weight >= 7500)
            {
                throw new Exception(LangHelper.GetString("txtWeightMustLessThan7500"));
            }

            if (Tolerance < 0 || Tolerance > 10)
            {
                throw new Exception(LangHelper.GetString("txtToleranceMustBetween0And10"));
            }
        }

        [XmlIgnore]
        public string ShortDesc
        {
            // Example: Code "C1" and Name "Salt" give "C1_Salt". FormulaInfo.IngredientsDesc joins
            // these.
            get
            {
                return Code + "_" + Name;
            }
        }

        /// <summary>
        /// To show on Dialog
        /// </summary>
        [XmlIgnore]
        public string LongDesc
        {
            get
            {
                // Example: a weight of 12.50 and a tolerance of 0.10 give "C1_Salt 12.50±0.10",
                // using the current culture.
                return $"{Code}_{Name} {Weight}±{Tolerance}";
            }
        }

        [XmlIgnore]
        public Brush TextBrush
        {
            get
            {
                return Brushes.Black;
            }
        }

        /// <summary>
        /// Build cmd content for TFDL device
        /// </summary>

        [XmlIgnore]
        public string ToCmdContent
        {
            get
            {
                // Weight and tolerance are written with their stored precision and a decimal
                // point, as the device reads them.
                return FormattableString.Invariant($"\"{Code}\" \"{Name}\" {Weight} {Tolerance}");
            }
        }

        /// <summary>
        /// Needs at least five tab-separated columns: UUID, code, name, weight and tolerance; extra
        /// columns are ignored. With fewer columns the result keeps a fresh UUID, weight 1.0 and
        /// tolerance 0. Values pass through the setters, so they are byte-limited and rounded. A
        /// bad number makes decimal.Parse throw.
        /// </summary>
        public static IngredientInfo FromSingleLine(string line)
        {
            IngredientInfo output = new IngredientInfo();

            string[] columns = line.Split('\t');
            if (columns.Length >= 5)
            {
                output.UUID = columns[0];
                output.Code = columns[1];
                output.Name = columns[2];
                output.Weight = decimal.Parse(columns[3]);
                output.Tolerance = decimal.Parse(columns[4]);
            }

            return output;
        }

        /// <summary>
        /// Reassigns through the setters so the trimmed text is byte-limited and announced. Weight
        /// and tolerance are left unchanged.
        /// </summary>
        public void CorrectItems()
        {
            Code = Code?.Trim();
            Name = Name?.Trim();
        }

        /// <summary>
        /// Matches the search text against Code and Name only, ignoring case by lowercasing both. A
        /// null search string throws.
        /// </summary>
        public bool Contains(string str)
        {
            str = str.ToLower();

            if ((Code?.ToLower().Contains(str)) ?? false)
            {
                return true;
            }

            if ((Name?.ToLower().Contains(str)) ?? false)
            {
                return true;
            }

            return false;
        }

        public bool IsTheSameOne(string uuid)
        {
            return String.Compare(UUID, uuid, true) == 0;
        }

        /// <summary>
        /// May not be the same one
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public bool IsTheSameCode(string code)
        {
            return String.Compare(Code, code, true) == 0;
        }

        /// <summary>
        /// Takes the library entry's UUID as well as its name and code, so this ingredient shares
        /// the entry's identity for IsTheSameOne. Weight and tolerance are kept. It returns this so
        /// the call can be chained.
        /// </summary>
        public IngredientInfo CopyFrom(IngredientLibItemInfo src)
        {
            UUID = src.UUID;
            Name = src.Name;
            Code = src.Code;

            return this;
        }
        #endregion
    }
}
