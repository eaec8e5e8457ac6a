/*
 * Checks the number, time, tag and colour formats that screens show, one sample each.
 */
using Questland;
using UnityEngine;
using Xunit;

namespace GameFramework.Tests
{
    public class StringFormatterTests
    {
        [Fact]
        public void NumbersTimesAndTagsAreWrittenAsTheScreensShowThem()
        {
            Assert.Equal("9999", StringFormatter.BigNumberSymbolicated(9999));
            // 9999 stays as it is, while 12500 becomes "12.5K".
            Assert.Equal("12.5K", 12500.BigNumberSymbolicated());
            Assert.Equal("3M", StringFormatter.BigNumberSymbolicated(3000000L));
            // true adds the plus sign, and thousands are split by a space.
            Assert.Equal("+12 345", StringFormatter.StatNumber(12345, true));
            // 2.499 rounded to 2 digits is 2.50, shown without the trailing zero.
            Assert.Equal("2.5", StringFormatter.Round(2.499f, 2));
            // 93600 + 59 is 1 day, 2 hours and 59 seconds, and only "1d 2h" is shown.
            Assert.Equal("1d 2h", StringFormatter.TimeWithSymbols(93600 + 59));
            Assert.Equal("0h 5m 3s", StringFormatter.TimeWithSymbols(303, false, true, true, true));
            // 3661 is 1 h 1 m 1 s.
            Assert.Equal("01:01:01", StringFormatter.Clock(3661));
            Assert.Equal("2:05", StringFormatter.Stopper(125));
            Assert.Equal("XIV", StringFormatter.ToRoman(14));
            // The color tag pair [ff0000]…[-] becomes a color tag. [x] is not a color and stays as
            // written.
            Assert.Equal("<color=#ff0000>RED</color> [x]", StringFormatter.ConvertTagsFromNguiToUui("[ff0000]RED[-] [x]"));
            Assert.Equal("GET x5 AND 10k GOLD", "GET X5 AND 10K GOLD".FindAndChangeAmountToLowerCase());
            // Green 0.5 is written as 80 hex (128).
            Assert.Equal("#FF8000FF", StringFormatter.GetColorHash(new Color(1f, 0.5f, 0f, 1f)));
        }
    }
}
