/*
 * Checks the Weight and Length value types. It covers parsing text with units, formatting with the
 * stored number of decimals, unit conversion, comparison across units and rounding. Text that
 * cannot be parsed yields an invalid value instead of an exception.
 */
using GarvaNor;
using Xunit;

namespace FormulaDownloader.Tests
{
    public class UnitTests
    {
        [Fact]
        public void WeightParsesFormatsAndCompares()
        {
            Weight w = Weight.Parse("4000.0 g");
            Assert.True(w.Valid);
            // The decimal count is taken from the text, one digit after the point in 4000.0, and
            // formatting keeps it.
            Assert.Equal(1, w.DecimalLength);
            Assert.Equal("4000.0 g", w.ToString());
            Assert.Equal("4000.0", w.ValueString);

            // Unit names match in any case, and 4 kg equals 4000.0 g by value after conversion.
            Assert.True(Weight.Parse("4", "KG").ValueEquals(w));
            Assert.True(Weight.Parse("1 lb").ValueEquals(Weight.Parse("453.59237 g")));
            Assert.True(Weight.Parse("16 oz").ValueEquals(Weight.Parse("1 lb")));
            Assert.False(Weight.Parse("1 oz").ValueEquals(w));

            // ValueString rounds to DecimalLength, and here 2.5 with no decimals gives 3.
            Assert.Equal("3", new Weight { Value = 2.5, DecimalLength = 0, Unit = Weight.EUnit.g }.ValueString);
        }

        [Fact]
        public void WeightParseOfOtherTextIsInvalid()
        {
            foreach (var text in new[] { null, "1.0 stone" })
            {
                Weight w = Weight.Parse(text);
                Assert.False(w.Valid);
                Assert.Equal("", w.ToString());
                Assert.Equal("", w.UnitString);
            }
            // A known unit is not enough when the number itself cannot be parsed.
            Assert.False(Weight.Parse("abc", "g").Valid);
        }

        [Fact]
        public void LengthConvertsRoundsAndCompares()
        {
            Length l = Length.Parse("1.25 cm");
            Length mm = l.ToMilliMetre();
            // Converting 1.25 cm to mm moves the point one place, so two decimals become one and
            // give 12.5 mm.
            Assert.Equal("12.5 mm", mm.ToString());
            Assert.Equal(1, mm.DecimalLength);
            // 1.25 divided by 2.54 is about 0.492126, shown to four decimals as 0.4921.
            Assert.Equal("0.4921 inch", l.ToInch().ToString());
            Assert.True(Length.Parse("1 inch") > Length.Parse("25 mm"));
            Assert.True(Length.Parse("1", "M").ValueEquals(Length.Parse("1000 mm")));
            // Round(5) snaps to a multiple of 5, and 12.5 goes down to 10, not up to 15.
            Assert.Equal(10, Length.Parse("12.5 mm").Round(5).Value);

            // The double nearest 1.005 lies just below it, yet ValueString must still show 1.01 at
            // two decimals.
            Assert.Equal("1.01", new Length { Value = 1.005, DecimalLength = 2, Unit = Length.EUnit.mm }.ValueString);

            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                // Under de-DE, text with a decimal point must still parse and print as 12.50 mm,
                // keeping both decimals.
                Assert.Equal("12.50 mm", Length.Parse("12.50 mm").ToString());
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
