/*
 * Checks the Duration type. It covers ISO 8601-style parsing with errors reported through an out
 * parameter, normalisation that carries small units into larger ones, ordering comparisons that
 * answer 9 when a side is empty, intervals and ages between dates, and helpers that attach or
 * strip a duration in parentheses after a Part 2 condition. Parse is the shared helper that fails
 * a test on any parse error.
 */
using Expressions.DurationNS;
using Xunit;

namespace Expressions.Tests
{
    public class DurationTests
    {
        private static Duration Parse(string text)
        {
            var duration = new Duration(text, out FormatException error);
            Assert.Null(error);
            return duration;
        }

        [Fact]
        public void IsoDurations()
        {
            var duration = Parse("P1Y2M10DT2H30M");
            // The 10 days are split into 1 week and 3 days.
            Assert.Equal((1, 2, 1, 3, 2, 30), (duration.Years, duration.Months, duration.Weeks, duration.Days, duration.Hours, duration.Minutes));
            Assert.Equal("P1Y2M1W3DT2H30M", duration.ToString());
            Assert.Equal(-1, Duration.Compare(Parse("P3M"), Parse("P1Y")));
            // From 2020-01-15 to 02-15 is one month, then 14 days to the end of February 2020 (29
            // days) plus 10 more gives 24 days.
            Assert.Equal("P1M24D", Duration.GetPreciseInterval("2020-01-15", "2020-03-10"));
            // The day before the 20th birthday still gives 19.
            Assert.Equal(19, Duration.GetAge("2000-06-15", "2020-06-14"));
            Assert.Equal("P2D", Duration.GetDurationFromPart2Condition("Pneumonia (P2D)"));
        }

        /// <summary>
        /// Each case breaks one rule: units out of order, a repeated unit, a T with no time unit, a
        /// missing P, an unknown unit letter, or D after T.
        /// </summary>
        [Theory]
        [InlineData("P1D2Y")]
        [InlineData("P2M1Y")]
        [InlineData("PT1H2M3H")]
        [InlineData("P5T")]
        [InlineData("1Y")]
        [InlineData("P1P")]
        [InlineData("PT1D")]
        [InlineData("P1X")]
        public void BadTextIsAFormatError(string text)
        {
            var duration = new Duration(text, out FormatException error);
            Assert.NotNull(error);
            Assert.False(duration.IsSet);
            // The constructor without an out parameter gives an unset value instead of throwing.
            Assert.False(new Duration(text).IsSet);
        }

        /// <summary>
        /// The carries shown use 60-minute hours, 24-hour days and 7-day weeks. A 30-day month
        /// gives P6W, 42 days, as 30 + 7 + 5. Twelve months make a year, so P400D comes out as 360
        /// + 30 + 7 + 3. Lowercase letters are accepted, and T tells minutes from months.
        /// </summary>
        [Theory]
        [InlineData("P1MT1M", "P1MT1M")]
        [InlineData("pt90m", "PT1H30M")]
        [InlineData("P13M", "P1Y1M")]
        [InlineData("P6W", "P1M1W5D")]
        [InlineData("P4W3D", "P1M1D")]
        [InlineData("PT25H", "P1DT1H")]
        [InlineData("PT3600S", "PT1H")]
        [InlineData("P400D", "P1Y1M1W3D")]
        public void ParsingNormalisesWithCarries(string text, string expected)
        {
            Assert.Equal(expected, Parse(text).ToString());
        }

        [Fact]
        public void EmptyTextIsUnsetWithoutError()
        {
            var duration = new Duration("", out FormatException error);
            Assert.Null(error);
            Assert.False(duration.IsSet);
            Assert.False(new Duration((string)null).IsSet);
            // An unset duration still prints as the bare "P".
            Assert.Equal("P", duration.ToString());
        }

        [Fact]
        public void CompareGivesNineForAnEmptySide()
        {
            Assert.Equal(9, Duration.Compare(Parse("P1D"), new Duration()));
            Assert.Equal(9, Duration.Compare(null, Parse("P1D")));
            Assert.Equal(0, Duration.Compare(Parse("P7D"), Parse("P1W")));
            // A parsed "P" is unset, so it counts as empty just like null.
            Assert.Equal(9, Duration.Compare(Parse("PT1S"), Parse("P")));
        }

        [Fact]
        public void BeforeAndAfterComparisons()
        {
            var three = new Duration(days: 3);
            var five = new Duration(days: 5);
            Assert.True(three.OnlyDaysSet());
            Assert.True(three.BeforeDuration(five));
            Assert.True(three.BeforeOrEqualDuration(new Duration(days: 3)));
            Assert.True(five.AfterDuration(three));
            Assert.True(five.AfterOrEqualDuration(five));
            Assert.False(five.BeforeDuration(three));
            Assert.True(Parse("P1M").AfterDuration(Parse("P3W")));
            Assert.False(Parse("P1M").OnlyDaysSet());
            // An unset duration is neither before nor after a set one.
            Assert.False(new Duration().BeforeDuration(five));
            Assert.False(five.AfterOrEqualDuration(new Duration()));
        }

        [Fact]
        public void IntervalsBetweenDates()
        {
            // The 401 days between these dates come out as 365 + 30 + 6, not as calendar months.
            Assert.Equal("P1Y1M6D", Duration.GetInterval("2000-01-01", "2001-02-05"));
            Assert.Equal("P", Duration.GetInterval("2000-01-01", "2000-01-01"));
            Assert.Equal("P1DT2H", Duration.GetInterval("2000-01-01 00:00", "2000-01-02 02:00"));
            // The precise interval does not depend on the order of its two dates.
            Assert.Equal(Duration.GetPreciseInterval("2020-01-15", "2020-03-10"), Duration.GetPreciseInterval("2020-03-10", "2020-01-15"));
            Assert.Equal("P1Y11M", Duration.GetPreciseInterval("2019-03-10", "2021-02-10"));
            Assert.Equal("P3M25D", Duration.GetPreciseInterval("2020-01-15", "2020-05-10"));
            // Starting from a month end, one month reaches the end of February and one more day
            // reaches 03-01.
            Assert.Equal("P1M1D", Duration.GetPreciseInterval("2020-01-31", "2020-03-01"));
            Assert.True(Duration.IsValidInterval("2000-01-01", "2000-01-01"));
            Assert.False(Duration.IsValidInterval("2001-01-01", "2000-01-01"));
            Assert.Equal(20, Duration.GetAge("2000-06-15", "2020-06-15"));
            // 24 × 86400 = 2073600 seconds, so the month contributes the remaining 2629800
            // seconds, 30.4375 days, unlike the 30-day carry used in parsing.
            Assert.Equal(4703400, Parse("P1M24D").ToTotalSeconds());
        }

        [Fact]
        public void Part2ConditionDurationHelpers()
        {
            // Parentheses mark a duration even when they are empty.
            Assert.True(Duration.HasConditionDuration("Pneumonia ()"));
            Assert.False(Duration.HasConditionDuration("Pneumonia"));
            Assert.False(Duration.HasConditionDuration(null));
            Assert.Equal("", Duration.GetDurationFromPart2Condition("Pneumonia"));
            Assert.Equal("Pneumonia", Duration.GetCleanConditionFromPart2ConditionDuration("Pneumonia (P2D)"));
            Assert.Equal("Pneumonia", Duration.GetCleanConditionFromPart2ConditionDuration(" Pneumonia "));
            Assert.Equal("", Duration.GetCleanConditionFromPart2ConditionDuration(null));
            Assert.Equal("Pneumonia (P2D)", Duration.GetConditionWithDuration("Pneumonia", "P2D"));
            // With an empty duration, only the trimmed condition is returned.
            Assert.Equal("Pneumonia", Duration.GetConditionWithDuration(" Pneumonia ", ""));
            Assert.Null(Duration.GetConditionWithDuration(null, null));
        }
    }
}
