/*
 * One entry of the ingredient library: a UUID, a code, a name and a free-text remark, each cut to
 * a byte limit in the current Settings.Encoding. Display strings and the selection flag are not
 * written to XML. The search, identity and code-comparison methods work like those on
 * IngredientInfo. IngredientLibrary uses them for uniqueness checks and filtering.
 */
using GarvaNor;
using System;
using System.Collections.Generic;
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
    public class IngredientLibItemInfo : ProfileBase
    {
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

        #region AdditionalInfo
        /// <summary>
        /// Drops characters from the end until the encoded size fits the byte limit. Unlike
        /// FormulaInfo.LimitToLength, it takes the text as given, so the text must not be null.
        /// </summary>
        public static string LimitToLength(string text, int maxLengthInBytes, Encoding encoding)
        {
            string output = text;
            while (encoding.GetByteCount(output) > maxLengthInBytes)
            {
                output = output.Remove(output.Length - 1);
            }

            return output;
        }
        #endregion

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
                    nameof(ShortDesc),
                    nameof(LongDesc));
            }
        }

        string _name = "";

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
                    nameof(ShortDesc),
                    nameof(LongDesc));
            }
        }

        string _remark = "";

        public string Remark
        {
            get
            {
                return _remark;
            }

            set
            {
                // The 80-byte cap counts CR and LF too, since a remark may hold several lines.
                SetValue(ref _remark, 
                    LimitToLength(value, 80, Settings.Encoding),
                    nameof(Remark),
                    nameof(SingleLineRemark),
                    nameof(LongDesc));
            }
        }
        #endregion

        #region AdditionalVisualMembers

        [XmlIgnore]
        public string SingleLineRemark
        {
            get
            {
                // CR and LF are each replaced by a space, so "a\r\nb" becomes "a  b" with two
                // spaces.
                return Remark?.Replace('\r', ' ').Replace('\n', ' ');
            }
        }

        bool _isSelected;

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

        [XmlIgnore]
        public string ShortDesc
        {
            get
            {
                return Code + "_" + Name;
            }
        }

        [XmlIgnore]
        public string LongDesc
        {
            get
            {
                // Example: Code "C1", Name "Salt" and remark "fine grain" give "C1_Salt_fine
                // grain".
                return Code + "_" + Name + "_" + SingleLineRemark;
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
        #endregion

        #region Method

        /// <summary>
        /// Needs at least five tab-separated columns but reads only the first four: UUID, code,
        /// name and remark. With fewer columns the entry keeps a fresh UUID and empty text.
        /// </summary>
        public static IngredientLibItemInfo FromSingleLine(string line)
        {
            IngredientLibItemInfo output = new IngredientLibItemInfo();

            string[] columns = line.Split('\t');
            if (columns.Length >= 5)
            {
                output.UUID = columns[0];
                output.Code = columns[1];
                output.Name = columns[2];
                output.Remark = columns[3];
            }

            return output;
        }

        /// <summary>
        /// Only Code and Name are trimmed; Remark is kept as entered.
        /// </summary>
        public void CorrectItems()
        {
            Code = Code?.Trim();
            Name = Name?.Trim();
        }

        /// <summary>
        /// Searches Code and Name, ignoring case; the remark is not searched.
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
        #endregion
    }
}
