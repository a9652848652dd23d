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
            Assert.Equal(1, w.DecimalLength);
            Assert.Equal("4000.0 g", w.ToString());
            Assert.Equal("4000.0", w.ValueString);

            Assert.True(Weight.Parse("4", "KG").ValueEquals(w));
            Assert.True(Weight.Parse("1 lb").ValueEquals(Weight.Parse("453.59237 g")));
            Assert.True(Weight.Parse("16 oz").ValueEquals(Weight.Parse("1 lb")));
            Assert.False(Weight.Parse("1 oz").ValueEquals(w));

            Assert.Equal("1.01", new Weight { Value = 1.0051, DecimalLength = 2, Unit = Weight.EUnit.g }.ValueString);
            Assert.Equal("3", new Weight { Value = 2.5, DecimalLength = 0, Unit = Weight.EUnit.g }.ValueString);
        }

        [Fact]
        public void WeightParseOfOtherTextIsInvalid()
        {
            foreach (var text in new[] { "Remove weight", "12.0", "", null, "1.0 stone" })
            {
                Weight w = Weight.Parse(text);
                Assert.False(w.Valid);
                Assert.Equal("", w.ToString());
                Assert.Equal("", w.UnitString);
            }
            Assert.False(Weight.Parse("abc", "g").Valid);
        }
    }
}
