/*
 * Pins the output of a generator seeded with 1234; each test builds a fresh generator so its
 * expectations start from the same sequence, whose first two values are 227 and 152.
 */
using System.Globalization;
using System.Net;
using Network;
using Xunit;

namespace Activation.Tests
{
    public class RandomIpGeneratorTests
    {
        [Fact]
        public void SeedGivesItsMiddleSquareAndMovesOn()
        {
            RandomIpGenerator generator = new RandomIpGenerator(1234);
            Assert.Equal(227, generator.NextValue());
            Assert.Equal(152, generator.NextValue());
        }

        [Fact]
        public void NextBelowStaysUnderItsLimitAndRefusesANegativeOne()
        {
            RandomIpGenerator generator = new RandomIpGenerator(1234);
            // 7 and 2 are the last digits of the first two draws, 227 and 152.
            Assert.Equal(7, generator.NextBelow(10));
            Assert.Equal(2, generator.NextBelow(10));
            Assert.Equal(-1, generator.NextBelow(-1));
        }

        [Fact]
        public void NextInRangeLeavesOutTheUpperBoundAndRefusesBadBounds()
        {
            RandomIpGenerator generator = new RandomIpGenerator(1234);
            Assert.Equal(17, generator.NextInRange(10, 20));
            Assert.Equal(12, generator.NextInRange(10, 20));
            // Equal bounds give the bound itself; a reversed range or a negative lower bound gives
            // -1.
            Assert.Equal(5, generator.NextInRange(5, 5));
            Assert.Equal(-1, generator.NextInRange(20, 10));
            Assert.Equal(-1, generator.NextInRange(-5, 10));
        }

        [Fact]
        public void NextIpAddressSplitsTheDrawIntoBase256Parts()
        {
            long value = 16777216 + 2 * 65536 + 3 * 256 + 4;
            Assert.Equal(IPAddress.Parse("1.2.3.4"), new RandomIpGenerator(1234).NextIpAddress(value, value));
            Assert.Equal(IPAddress.Parse("255.255.255.255"), new RandomIpGenerator(1234).NextIpAddress(4294967295, 4294967295));
            Assert.Equal(IPAddress.Parse("0.0.0.227"), new RandomIpGenerator(1234).NextIpAddress(0, 1000));
        }

        [Fact]
        public void FillRandomBytesChainsFromTheFirstDraw()
        {
            byte[] buffer = new byte[2];
            new RandomIpGenerator(1234).FillRandomBytes(buffer);
            // The first byte equals the second value of the sequence, 152.
            Assert.Equal(new byte[] { 152, 55 }, buffer);
        }

        [Fact]
        public void NextDoubleIsAFractionThatMovesOn()
        {
            RandomIpGenerator generator = new RandomIpGenerator(1234);
            double first = generator.NextDouble();
            double second = generator.NextDouble();
            Assert.Equal(0.152, first);
            Assert.InRange(second, 0, 1);
            Assert.NotEqual(first, second);

            CultureInfo culture = CultureInfo.CurrentCulture;
            // German culture writes decimals with a comma; getting 0.152 again shows the result
            // does not depend on the current culture, which finally restores.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(0.152, new RandomIpGenerator(1234).NextDouble());
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
