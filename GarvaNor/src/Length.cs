/*
 * Models a length as a double value, a unit and a count of decimal digits used when printing.
 * Conversions go through millimetres: each To... method other than ToMilliMetre first converts to
 * mm and then scales, shifting DecimalLength so the printed precision follows the unit change.
 * Arithmetic keeps the left operand's unit, while comparisons and ValueEquals convert both sides
 * to mm and compare the raw doubles. Parse reads text such as "12.50 cm" and keeps the digit count
 * the text shows.
 */
using System;
using System.Globalization;

namespace GarvaNor {
    public class Length
    {
        public enum EUnit {
            /// <summary>
            /// unknow marks an unset unit; Valid is false for it, and ToString then gives an empty
            /// string.
            /// </summary>
            unknow,
            mm,
            cm,
            dm,
            m,
            ft,
            inch
        }

        // DecimalLength
        private int _decimalLength;
        public EUnit Unit {
            get; set;
        }

        public double Value {
            get; set;
        }

        public int DecimalLength {
            get {
                return _decimalLength;
            }
            set {
                _decimalLength = value;
                // Negative values are clamped to 0, so a conversion that lowers the digit count
                // never goes below whole numbers.
                if (_decimalLength < 0) {
                    _decimalLength = 0;
                }
            }
        }

        public bool Valid {
            get {
                if (Unit == EUnit.unknow)
                    return false;
                else
                    return true;
            }
        }
        public string ValueString {
            get {
                // The format has one zero per decimal digit, e.g. DecimalLength 2 gives "0.00",
                // and eps shrinks by a factor of 10 for each digit.
                string format = "0";
                double eps = 0.000001;
                if (DecimalLength != 0) {
                    format += ".";
                    for (int i = 0; i < DecimalLength; i++) {
                        format += "0";
                        eps /= 10;
                    }
                }
                // Adding eps before rounding pushes exact halves up. Math.Round rounds halves to
                // even, so 2.5 with DecimalLength 0 would give 2, but 2.500001 gives 3. It also
                // lifts a value such as 1.005, which is stored a little below, so with 2 digits it
                // prints 1.01.
                return Math.Round(Value + eps, DecimalLength).ToString(format, CultureInfo.InvariantCulture);
            }
            set {
                // The digit count comes from the text, e.g. "12.50" keeps 2 digits even though the
                // parsed double is 12.5. The text always has a decimal point, as the getter writes.
                DecimalLength = CalcDecimalLength(value);
                Value = double.Parse(value, CultureInfo.InvariantCulture);
            }
        }
        public string UnitString {
            get {
                if (!Valid)
                    return "";

                return Unit.ToString();
            }
        }

        public Length() {
        }
        public Length(Length src) {
            Value = src.Value;
            Unit = src.Unit;
            DecimalLength = src.DecimalLength;
        }

        public override string ToString() {
            if (!Valid)
                return "";

            return $"{ValueString} {Unit}";
        }

        /// <summary>
        /// Returns a new Length in mm and never changes the original. E.g. 12.34 cm with 2 digits
        /// becomes 123.4 mm with 1 digit, and 5 cm with 0 digits becomes 50 mm with 0, since the
        /// setter clamps -1.
        /// </summary>
        public Length ToMilliMetre() {
            if (Unit == EUnit.mm)
                return new Length(this);

            double multiple = 1;
            int increaseDecimalLength = 0;

            switch (Unit) {
                case EUnit.cm:
                    multiple = 10;
                    increaseDecimalLength = -1;
                    break;
                case EUnit.dm:
                    multiple = 100;
                    increaseDecimalLength = -2;
                    break;
                case EUnit.m:
                    multiple = 1000;
                    increaseDecimalLength = -3;
                    break;
                case EUnit.ft:
                    // Feet and inches get no digit shift, as their factors are not powers of ten.
                    multiple = 304.8;
                    increaseDecimalLength = 0;
                    break;
                case EUnit.inch:
                    multiple = 25.4;
                    increaseDecimalLength = 0;
                    break;
            }
            // An unknow unit falls through the switch with factor 1, so its value is simply
            // relabelled as mm.
            return new Length() { Unit = EUnit.mm, Value = Value * multiple, DecimalLength = DecimalLength + increaseDecimalLength };
        }
        public Length ToCentimetre() {
            if (Unit == EUnit.cm)
                return new Length(this);

            double multiple = 1;
            int increaseDecimalLength = 0;
            // Any unit other than mm, unknow included, goes through ToMilliMetre first and then
            // takes the mm branch of this same method.
            if (Unit == EUnit.mm) {
                multiple = 0.1;
                increaseDecimalLength = 1;
            }
            else
                return ToMilliMetre().ToCentimetre();
            return new Length() { Unit = EUnit.cm, Value = Value * multiple, DecimalLength = DecimalLength + increaseDecimalLength };
        }
        public Length ToDecimetre() {
            if (Unit == EUnit.dm)
                return new Length(this);

            double multiple = 1;
            int increaseDecimalLength = 0;
            if (Unit == EUnit.mm) {
                multiple = 0.01;
                increaseDecimalLength = 2;
            }
            else
                return ToMilliMetre().ToDecimetre();
            return new Length() { Unit = EUnit.dm, Value = Value * multiple, DecimalLength = DecimalLength + increaseDecimalLength };
        }
        public Length ToMetre() {
            if (Unit == EUnit.m)
                return new Length(this);

            double multiple = 1;
            int increaseDecimalLength = 0;
            if (Unit == EUnit.mm) {
                multiple = 0.001;
                increaseDecimalLength = 3;
            }
            else
                return ToMilliMetre().ToMetre();
            return new Length() { Unit = EUnit.m, Value = Value * multiple, DecimalLength = DecimalLength + increaseDecimalLength };
        }
        public Length ToFeet() {
            if (Unit == EUnit.ft)
                return new Length(this);

            double multiple = 1;
            int increaseDecimalLength = 0;
            // Metric factors add one digit per power of ten; feet add 4 and inches add 3. E.g.
            // 1000 mm with 0 digits gives 3.28084 ft with DecimalLength 4, printed as 3.2808.
            if (Unit == EUnit.mm) {
                multiple = 0.00328084;
                increaseDecimalLength = 4;
            }
            else
                return ToMilliMetre().ToFeet();
            return new Length() { Unit = EUnit.ft, Value = Value * multiple, DecimalLength = DecimalLength + increaseDecimalLength };
        }
        public Length ToInch() {
            if (Unit == EUnit.inch)
                return new Length(this);

            double multiple = 1;
            int increaseDecimalLength = 0;
            if (Unit == EUnit.mm) {
                multiple = 0.0393701;
                increaseDecimalLength = 3;
            }
            else
                return ToMilliMetre().ToInch();
            return new Length() { Unit = EUnit.inch, Value = Value * multiple, DecimalLength = DecimalLength + increaseDecimalLength };
        }
        public Length ToUnit(EUnit unit) {
            switch (unit) {
                case EUnit.mm:
                    return ToMilliMetre();
                case EUnit.cm:
                    return ToCentimetre();
                case EUnit.dm:
                    return ToDecimetre();
                case EUnit.m:
                    return ToMetre();
                case EUnit.ft:
                    return ToFeet();
                case EUnit.inch:
                    return ToInch();
            }
            // An unknow target unit is taken as mm, as the comparisons do.
            return ToMilliMetre();
        }
        /// <summary>
        /// Rounds Value to the nearest multiple of res in the current unit, keeping the unit and
        /// DecimalLength; a res of 0 or less returns an unchanged copy. E.g. 12.34 with res 0.5
        /// gives 12.5. A quotient ending in exactly .5 rounds to even.
        /// </summary>
        public Length Round(double res) {
            Length ret = new Length(this);

            if (res <= 0)
                return ret;

            double val = ret.Value;
            val = Math.Round(val / res) * res;

            ret.Value = val;
            return ret;
        }
        /// <summary>
        /// Converts to res's unit, rounds there and takes res's digit count. E.g. 123.4 mm rounded
        /// by 0.5 cm with 1 digit: 123.4 mm becomes 12.34 cm, the 24.68 steps round to 25, giving
        /// 12.5 cm printed as 12.5.
        /// </summary>
        public Length Round(Length res) {
            Length ret = new Length(this);

            if (res == null || res.Value <= 0)
                return ret;

            ret = ret.ToUnit(res.Unit);

            double val = ret.Value;

            val = Math.Round(val / res.Value) * res.Value;
            ret.Value = val;

            ret.DecimalLength = res.DecimalLength;

            return ret;
        }

        /// <summary>
        /// Counts the characters after the last '.', so "12.50" gives 2 and "12" gives 0; a null
        /// string fails inside the try and also gives 0.
        /// </summary>
        public static int CalcDecimalLength(string value) {
            int length = 0;
            try {
                int i = value.LastIndexOf('.');
                if (i >= 0)
                    length = value.Length - i - 1;
            }
            catch {
            }
            return length;
        }

        public static Length Parse(string length) {
            // Expects the value and unit separated by spaces, e.g. "12.5 cm"; fewer than two parts
            // makes s[1] throw, and any parts after the second are ignored.
            string[] s = length.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return Parse(s[0], s[1]);
        }
        public static Length Parse(string value, string unit) {
            // Unit names match case-insensitively, so MM and mm both parse; an unrecognised name
            // makes Enum.Parse throw.
            return new Length() { ValueString = value, Unit = (EUnit)Enum.Parse(typeof(EUnit), unit, true) };
        }

        public static Length Parse(string value, EUnit unit) {
            return new Length() { ValueString = value, Unit = unit };
        }

        public static Length Zero {
            get {
                return new Length() { Value = 0, Unit = EUnit.mm };
            }
        }

        // 左加右
        public static Length operator +(Length source, Length add) {
            // The result keeps the left unit and the larger digit count after conversion. E.g. 1 m
            // + 5 cm, both with 0 digits: 5 cm becomes 50 mm, then 0.05 m with 3 digits, so the
            // sum is 1.05 m printed as 1.050.
            Length ret = new Length(source);
            add = add.ToUnit(ret.Unit);
            ret.Value += add.Value;

            if (ret.DecimalLength < add.DecimalLength)
                ret.DecimalLength = add.DecimalLength;
            return ret;
        }

        // 左减右
        public static Length operator -(Length source, Length minus) {
            Length ret = new Length(source);
            minus = minus.ToUnit(ret.Unit);
            ret.Value -= minus.Value;

            if (ret.DecimalLength < minus.DecimalLength)
                ret.DecimalLength = minus.DecimalLength;
            return ret;
        }

        // 小于号
        public static bool operator <(Length length1, Length length2) {
            // Comparing in mm makes 1 cm < 11 mm true; a null operand throws.
            length1 = length1.ToMilliMetre();
            length2 = length2.ToMilliMetre();
            if (length1.Value < length2.Value)
                return true;
            else
                return false;
        }

        // 小于或相等号
        public static bool operator <=(Length length1, Length length2) {
            length1 = length1.ToMilliMetre();
            length2 = length2.ToMilliMetre();
            if (length1.Value <= length2.Value)
                return true;
            else
                return false;
        }
        // 大于号
        public static bool operator >(Length length1, Length length2) {
            length1 = length1.ToMilliMetre();
            length2 = length2.ToMilliMetre();
            if (length1.Value > length2.Value)
                return true;
            else
                return false;
        }

        // 大于或相等
        public static bool operator >=(Length length1, Length length2) {
            length1 = length1.ToMilliMetre();
            length2 = length2.ToMilliMetre();
            if (length1.Value >= length2.Value)
                return true;
            else
                return false;
        }
        public override int GetHashCode() {
            // Hashes the ToString text, so both the unit and DecimalLength take part: 1 cm and 10
            // mm hash differently.
            return this.ToString().GetHashCode();
        }

        /// <summary>
        /// Compares the exact doubles in mm, so 1 inch equals 25.4 mm; a null or non-Length obj
        /// throws inside the try and gives false.
        /// </summary>
        public bool ValueEquals(object obj) {
            try {
                Length src = this.ToMilliMetre();
                Length other = ((Length)obj).ToMilliMetre();
                if (src.Value == other.Value) {
                    return true;
                }
            }
            catch {
            }
            return false;
        }

        /// <summary>
        /// Two references to one object, or two nulls, are equal; a single null is not.
        /// </summary>
        public static bool Compare(Length var1, Length var2) {
            if (object.ReferenceEquals(var1, var2)) {
                return true;
            }
            if ((object)var1 == null || (object)var2 == null) {
                return false;
            }

            return var1.ValueEquals(var2);
        }
    }
}
