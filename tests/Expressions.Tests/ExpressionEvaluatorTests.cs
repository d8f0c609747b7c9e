/*
 * Checks a boolean rule evaluator that reads named values through delegates the caller supplies.
 * Each test builds an evaluator with Create. It then either asks HasErrors for a (flag, message)
 * pair, where no problem gives (false, ""), or calls Evaluate for the result. Error texts are
 * compared whole or by their start, so their wording and the order in which defined variables are
 * listed are both checked.
 */
using Expressions;
using Xunit;

namespace Expressions.Tests
{
    public class ExpressionEvaluatorTests
    {
        /// <summary>
        /// Builds an evaluator over one numeric variable and five string ones. The name sets tell
        /// the evaluator which names each function may use, and the delegates fetch values only
        /// when Evaluate runs. IsSet is true for age and for any string name whose value is not
        /// null, so Empty counts as defined but unset. A name in neither dictionary makes the
        /// string lookup throw, so an evaluated expression may use only the defined names.
        /// </summary>
        private static ExpressionEvaluator Create(string expression)
        {
            var numbers = new Dictionary<string, int> { ["age"] = 40 };
            var strings = new Dictionary<string, string>
            {
                ["Sex"] = "1",
                ["IntervalA"] = "P3M",
                ["DateBirth"] = "1980-01-15",
                ["DateDeath"] = "2020-03-10",
                ["Empty"] = null,
            };
            return new ExpressionEvaluator(expression)
            {
                NumericVariables = new HashSet<string>(numbers.Keys),
                StringVariables = new HashSet<string>(strings.Keys),
                GetValueDelegate = name => numbers[name],
                GetStringValueDelegate = name => strings[name],
                IsSetValueDelegate = name => numbers.ContainsKey(name) || strings[name] != null,
            };
        }

        [Fact]
        public void RuleOverCertificateValues()
        {
            // Every clause holds with these values. Age 40 is at least 18, and IntervalA P3M is
            // shorter than P1Y. From 1980-01-15 to 2020-03-10 is just over 40 years, so that span
            // beats P40Y. CompareDurations gives 1 here with the longer duration first.
            var evaluator = Create("V('age') >= 18 && Vs('Sex') == '1' && IsSet('IntervalA') && !IsSet('Empty')"
                + " && GetDurationFromDC('IntervalA') < GetDefinedDuration('P1Y')"
                + " && CalculateDurationBetweenDatesFromDC('DateBirth','DateDeath') > GetDefinedDuration('P40Y')"
                + " && CompareDurations('P1Y','P2M') == 1");
            Assert.Equal((false, ""), evaluator.HasErrors());
            Assert.True(evaluator.Evaluate());
            // Age is 40, so this rule is false.
            Assert.False(Create("V('age') < 18").Evaluate());
        }

        /// <summary>
        /// The expected lists show that numeric and string names are reported apart, each in
        /// insertion order. IsSet lists the string names before age, and GetDurationFromDC lists
        /// only string names, so age is undefined for it.
        /// </summary>
        [Theory]
        [InlineData("V('weight') > 1", "Variable weight is not defined. The defined numeric variables are age")]
        [InlineData("Vs('age') == '1'", "String variable age is not defined. The defined string variables are Sex,IntervalA,DateBirth,DateDeath,Empty")]
        [InlineData("IsSet('x')", "Variable x is not defined. The defined variables are Sex,IntervalA,DateBirth,DateDeath,Empty,age")]
        [InlineData("GetDurationFromDC('age') > 1", "Variable age is not defined. The defined variables are Sex,IntervalA,DateBirth,DateDeath,Empty")]
        [InlineData("CalculateDurationBetweenDatesFromDC('DateBirth','x') > 1", "String variable x is not defined. The defined string variables are Sex,IntervalA,DateBirth,DateDeath,Empty")]
        public void UndefinedVariablesNameTheDefinedOnes(string expression, string message)
        {
            Assert.Equal((true, message), Create(expression).HasErrors());
        }

        /// <summary>
        /// Only the start of each message is compared, so text after the stated parameter count is
        /// not pinned.
        /// </summary>
        [Theory]
        [InlineData("V('age','x') > 1", "V() function expects one parameter")]
        [InlineData("Vs() == '1'", "Vs() expects one parameter")]
        [InlineData("IsSet('Sex','age')", "IsSet() expects one parameter")]
        [InlineData("CompareDurations('P1D') == 1", "CompareDurations() function expects 2 parameters")]
        [InlineData("CalculateDurationBetweenDatesFromDC('DateBirth') > 1", "CalculateDurationBetweenDatesFromDC() function expects 2")]
        [InlineData("GetDurationFromDC() > 1", "GetDurationFromDC() function expects one parameter")]
        [InlineData("GetDefinedDuration('P1D','P2D') > 1", "GetDefinedDuration() function expects one parameter")]
        public void WrongArgumentCountsAreErrors(string expression, string messageStart)
        {
            var (hasErrors, message) = Create(expression).HasErrors();
            Assert.True(hasErrors);
            Assert.StartsWith(messageStart, message);
        }

        /// <summary>
        /// A bare name, a numeric result, a cut-off expression and a malformed duration each
        /// produce their own message, which is compared in full.
        /// </summary>
        [Theory]
        [InlineData("age > 18", "Use variable in the V('varName') syntax")]
        [InlineData("V('age') + 1", "the expression 'V('age') + 1' is not a boolean expression")]
        [InlineData("V('age') >", "could not parse the expression 'V('age') >'")]
        [InlineData("CompareDurations('P1D','1D') == 1", "Parameter 1D should be a valid ISO Duration.")]
        [InlineData("GetDefinedDuration('X') > 1", "Parameter X should be a valid ISO Duration.")]
        public void BadExpressionsAreExplained(string expression, string message)
        {
            Assert.Equal((true, message), Create(expression).HasErrors());
        }

        /// <summary>
        /// Unset values give -1 instead of throwing. The span between two dates is the same
        /// whichever date comes first.
        /// </summary>
        [Theory]
        [InlineData("GetDurationFromDC('Empty') == -1")]
        [InlineData("CalculateDurationBetweenDatesFromDC('DateBirth','Empty') == -1")]
        [InlineData("CalculateDurationBetweenDatesFromDC('DateDeath','DateBirth') == CalculateDurationBetweenDatesFromDC('DateBirth','DateDeath')")]
        [InlineData("CompareDurations('P0D','P1D') == 9")]
        public void MissingValuesAndOrderRules(string expression)
        {
            Assert.True(Create(expression).Evaluate());
        }

        [Fact]
        public void SetVariableWithoutValueGivesMinusOne()
        {
            var evaluator = Create("GetDurationFromDC('Empty') == -1");
            // IsSet is forced true here while the string delegate still returns null for Empty, so
            // the -1 comes from the missing value itself and not from the IsSet check.
            evaluator.IsSetValueDelegate = name => true;
            Assert.True(evaluator.Evaluate());
        }
    }
}
