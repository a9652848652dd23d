/*
 * Holds one formula: a UUID, a code and name capped by encoded byte length, a volume, a weight
 * unit and a list of IngredientInfo entries, plus derived display strings and a device command
 * line. Setters for code and name cut the value to a byte limit in the current Settings.Encoding
 * before storing it. Each setter also names the derived properties that depend on it, so those are
 * re-announced together. Static helpers cap strings by byte count and add or check a one-byte
 * additive checksum written as two hex digits. Because Ingredients is a plain List, editing it in
 * place needs a NotifyIngredientsChanged call.
 */
using GarvaNor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml.Serialization;

namespace FormulaDownloader.Formula
{
    // Suppose the code may be changed
    // We should not use dictionary keyed by code

    [Serializable()]
    public class FormulaInfo : ProfileBase
    {
        #region Fields
        /// <summary>
        /// Read through the static AppStatus.AppStat on every access, so the Encoding used by the
        /// Code and Name setters is whatever the shared settings hold at that moment.
        /// </summary>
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
        #endregion

        #region AdditionalStatic
        /// <summary>
        /// The maximum number of Ingredients of a Formula.
        /// </summary>
        [XmlIgnore]
        public static int IngredientMax
        {
            get
            {
                return 10;
            }
        }

        /// <summary>
        /// A null text becomes "". Characters are then dropped from the end one at a time until the
        /// encoded size fits. In UTF-8, "aé" is 3 bytes, so a limit of 2 gives "a". The limit
        /// counts bytes, not characters.
        /// </summary>
        public static string LimitToLength(string text, int maxLengthInBytes, Encoding encoding)
        {
            string output = text;
            if (output == null)
            {
                output = "";
            }
            while (encoding.GetByteCount(output) > maxLengthInBytes)
            {
                output = output.Remove(output.Length - 1);
            }

            return output;
        }

        /// <summary>
        /// Sums every byte of the encoded text plus one trailing space, then appends the low byte
        /// of that sum as two uppercase hex digits and then CR LF. In ASCII, "A" gives 0x41 + 0x20
        /// = 0x61, so the result is the bytes of "A 61\r\n".
        /// </summary>
        public static byte[] GetBytesWithCheckSum(string text, Encoding encoding)
        {
            var coll = new List<byte>(encoding.GetBytes(text + " "));

            int ckSum = 0;
            foreach (byte item in coll)
            {
                ckSum += item;
            }
            // The cast keeps only the low 8 bits of the running sum, so a sum of 300 (0x12C) is
            // written as "2C".
            coll.AddRange(encoding.GetBytes(((byte)ckSum).ToString("X2"))); //Byte to 2 digit hex string
            coll.AddRange(encoding.GetBytes("\r\n"));

            return coll.ToArray();
        }

        /// <summary>
        /// Reverses GetBytesWithCheckSum. The last space-separated token of the trimmed text must
        /// be exactly two characters. The bytes summed are the text minus its last two characters,
        /// which keeps the space before the checksum, just as the writer summed text plus " ". The
        /// text is expected to end with the two hex digits, since the summed range is cut from the
        /// untrimmed text. Example: "A 61" sums "A " to 0x61, so the result is true.
        /// </summary>
        public static bool VerifyCheckSum(string text, Encoding encoding)
        {
            string ckSumStr = text?.Trim().Split(' ').LastOrDefault();
            if (ckSumStr == null || ckSumStr.Length != 2 || text.Length < 3)
            {
                return false;
            }

            // A token that is two characters long but not hex makes Byte.Parse throw a
            // FormatException rather than return false.
            byte ckSum = Byte.Parse(ckSumStr, System.Globalization.NumberStyles.HexNumber);

            byte[] textInBytes = encoding.GetBytes(text.Substring(0, text.Length - 2));

            int ckSumTemp = 0;
            foreach (var item in textInBytes)
            {
                ckSumTemp += item;
            }

            if ((byte)ckSumTemp != ckSum)
            {
                return false;
            }

            return true;
        }
        #endregion Static

        #region Members
        /// <summary>
        /// Each new instance gets a fresh GUID string. This value is the formula's identity for
        /// IsTheSameOne, while Code may repeat or change.
        /// </summary>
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

        /// <summary>
        /// The 10 in the setter is a byte count in Settings.Encoding, so a code made of multi-byte
        /// characters holds fewer than 10 characters.
        /// </summary>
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
                SetValue(ref _code,
                    LimitToLength(value, 10, Settings.Encoding), 
                    nameof(Code),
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
                    LimitToLength(value, 40, Settings.Encoding),
                    nameof(Name),
                    nameof(LongDesc));
            }
        }

        /// <summary>
        /// ScaleTo divides by this value, so it is the base for the weight ratio.
        /// </summary>
        double _volume = 1;
        /// <summary>
        /// In Litre
        /// </summary>
        public double Volume
        {
            get
            {
                return _volume;
            }

            set
            {
                SetValue(ref _volume, value, nameof(Volume), nameof(LongDesc));
            }
        }

        #region WeightUnit

        /// <summary>
        /// ToCmdContent casts the unit to int, so the numeric values here are what the device
        /// receives.
        /// </summary>
        public enum Unit : int
        {
            g = 0,
            oz,
        };

        Unit _weightUnit;

        /// <summary>
        /// A one-element array whose single element has the default value, Unit.g.
        /// </summary>
        [XmlIgnore]
        public Unit[] WeightUnits { get; } = new Unit[1];

        /// <summary>
        /// Also announces both flag properties, so a pair of bound radio buttons refresh together
        /// when the unit changes.
        /// </summary>
        public Unit WeightUnit
        {
            get
            {
                return _weightUnit;
            }

            set
            {
                SetValue(ref _weightUnit, value,
                    nameof(WeightUnit),
                    nameof(IsWeightUnitGram),
                    nameof(IsWeightUnitOunce),
                    nameof(LongDesc));
            }
        }

        /// <summary>
        /// Setting either flag to true selects that unit; false does nothing, so an unchecked
        /// radio button cannot flip the unit back.
        /// </summary>
        [XmlIgnore]
        public bool IsWeightUnitGram
        {
            get
            {
                return (WeightUnit == Unit.g);
            }
            set
            {
                if (value) { WeightUnit = Unit.g; }
            }
        }

        [XmlIgnore]
        public bool IsWeightUnitOunce
        {
            get
            {
                return (WeightUnit == Unit.oz);
            }

            set
            {
                if (value) { WeightUnit = Unit.oz; }
            }
        }
        #endregion

        /// <summary>
        /// Only a whole-list replacement through the setter announces IngredientsDesc and
        /// IngredientCountDesc. Add or Remove on the list itself does not.
        /// </summary>
        List<IngredientInfo> _ingredients = new List<IngredientInfo>();

        public List<IngredientInfo> Ingredients
        {
            get
            {
                return _ingredients;
            }

            set
            {
                SetValue(ref _ingredients, value, nameof(Ingredients), nameof(IngredientsDesc), nameof(IngredientCountDesc));
            }
        }

        /// <summary>
        /// Since ingredients are contained in a list, it is a pity that we cannot capture its change
        /// automatically. We have to call this function manually when some ingredients have changed.
        /// </summary>
        public void NotifyIngredientsChanged()
        {
            NotifyChanged(nameof(Ingredients), nameof(IngredientsDesc), nameof(IngredientCountDesc));
        }
        #endregion

        #region OtherMembers

        /// <summary>
        /// Used only for the UI; it is not written to XML.
        /// </summary>
        [XmlIgnore]
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            
            set
            {
                SetValue(ref _isSelected, value);
            }
        }

        bool _isSelected;

        /// <summary>
        /// To show on Dialog
        /// </summary>
        [XmlIgnore]
        public string LongDesc
        {
            get
            {
                return $"{Code}_{Name} {Volume} L (Unit: {WeightUnit})";
            }
        }

        [XmlIgnore]
        public Brush TextBrush
        {
            get
            {
                return Brushes.DodgerBlue;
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
                // Device line: quoted code and name, volume, then the unit as an integer (g=0,
                // oz=1). Volume always has a decimal point, as the device reads it.
                return FormattableString.Invariant($"\"{Code}\" \"{Name}\" {Volume} {(int)WeightUnit}");
            }
        }

        /// <summary>
        /// Joins each ingredient's ShortDesc with commas and no spaces; an empty list yields "". A
        /// ShortDesc always contains "_", so the first-item check never drops a comma.
        /// </summary>
        [XmlIgnore]
        public string IngredientsDesc
        {
            get
            {
                StringBuilder builder = new StringBuilder();
                foreach (var item in Ingredients)
                {
                    if (builder.Length == 0)
                    {
                        builder.Append(item.ShortDesc);
                    }
                    else
                    {
                        builder.Append("," + item.ShortDesc);
                    }

                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// Example: three ingredients give "3/10". This only shows the count; nothing here enforces
        /// IngredientMax.
        /// </summary>
        [XmlIgnore]
        public string IngredientCountDesc
        {
            get
            {
                return $"{Ingredients.Count}/{IngredientMax}";
            }
        }
        #endregion OtherMembers

        #region Methods
        /// <summary>
        /// Reassigns through the setters, so the trimmed values are byte-limited again and
        /// announced. The formula is trimmed first, then each ingredient.
        /// </summary>
        public void CorrectItems()
        {
            Code = Code?.Trim();
            Name = Name?.Trim();

            foreach (var item in Ingredients)
            {
                item.CorrectItems();
            }
        }

        /// <summary>
        /// The search string is lowercased once and compared with lowercased Code and Name, then
        /// with each ingredient. It stops at the first hit. A null search string throws.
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

            foreach (var item in Ingredients)
            {
                if (item.Contains(str))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// String.Compare with ignoreCase true compares by the current culture; two nulls compare
        /// equal.
        /// </summary>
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
        #endregion

        /// <summary>
        /// scale in volume with an update to gram
        /// </summary>
        /// <param name="volume"></param>
        public void ScaleTo(double volume)
        {
            double ratio = volume / Volume;
            foreach (var item in Ingredients)
            {
                item.WeightDouble *= ratio;
            }
            Volume = volume;
        }
    }
}
