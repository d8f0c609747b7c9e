/*
 * Wraps an NCalc expression that must evaluate to a boolean and adds custom functions for reading
 * variables and working with durations. Variables are read only through V('name') for numbers and
 * Vs('name') for strings; a bare identifier throws. Values come from three delegates that the
 * caller assigns after construction and that are read at evaluation time. Unless CheckVariables is
 * overridden to false, each name must first appear in NumericVariables or StringVariables.
 * Duration functions return seconds as doubles, or -1 when the source value is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NCalc;
using Expressions.DurationNS;

namespace Expressions
{
    public class ExpressionEvaluator
    {
        /// <summary>
        /// Kept only to quote the expression text in HasErrors messages.
        /// </summary>
        private string theExpressionString = "";

        private Expression TheExpression { get; set; }
        /// <summary>
        /// A subclass can override this to false to skip the checks that names are defined.
        /// </summary>
        public virtual bool CheckVariables { get { return true; } }
        public HashSet<string> NumericVariables { get; set; } = new HashSet<string>();
        public HashSet<string> StringVariables { get; set; } = new HashSet<string>();
        /// <summary>
        /// Until the caller replaces these defaults, every numeric lookup gives 888, every string
        /// lookup gives null, and every IsSet check gives false.
        /// </summary>
        public Func<string, int> GetValueDelegate { get; set; } = new Func<string, int>((s) => { return 888; });
        public Func<string, string> GetStringValueDelegate { get; set; } = new Func<string, string>((s) => { return null; });
        public Func<string, bool> IsSetValueDelegate { get; set; } = new Func<string, bool>((s) => { return false; });

        public ExpressionEvaluator(string expressionString)
        {
            theExpressionString = expressionString;
            TheExpression = new Expression(expressionString);
            // NCalc calls this handler for each function name in the expression. A name not
            // matched below sets no result.
            TheExpression.EvaluateFunction += delegate (string name, FunctionArgs args)
            {
                if (name == "V")
                {
                    // Each parameter is an NCalc sub-expression, so the name is evaluated and then
                    // cast to string. A non-string argument throws InvalidCastException.
                    if (args.Parameters.Length != 1)
                         throw new ArgumentException("V() function expects one parameter: the variable name ");
                    string variableName = (string)args.Parameters[0].Evaluate();
                    if (CheckVariables && !NumericVariables.Contains(variableName))
                        throw new ArgumentException($"Variable {variableName} is not defined. The defined numeric variables are {string.Join(",", NumericVariables)}");
                    args.Result = GetValueDelegate(variableName);
                }else if (name == "Vs")
                {
                    if (args.Parameters.Length != 1)
                        throw new ArgumentException("Vs() expects one parameter: the variable name");
                    string variableName = (string)args.Parameters[0].Evaluate();
                    if (CheckVariables && !StringVariables.Contains(variableName))
                        throw new ArgumentException($"String variable {variableName} is not defined. The defined string variables are {string.Join(",", StringVariables)}");
                    args.Result = GetStringValueDelegate(variableName);
                }else if (name == "IsSet")
                {
                    if (args.Parameters.Length != 1)
                        throw new ArgumentException("IsSet() expects one parameter: the variable name");
                    string variableName = (string)args.Parameters[0].Evaluate();
                    // IsSet accepts a name from either list.
                    if (CheckVariables && !StringVariables.Union(NumericVariables).Contains(variableName))
                        throw new ArgumentException($"Variable {variableName} is not defined. The defined variables are {string.Join(",", StringVariables.Union(NumericVariables))}");
                    args.Result = IsSetValueDelegate(variableName);
                }else if (name == "CompareDurations")
                {
                    if (args.Parameters.Length != 2)
                        throw new ArgumentException($"CompareDurations() function expects 2 parameters");
                    string durationString1 = (string)args.Parameters[0].Evaluate();
                    string durationString2 = (string)args.Parameters[1].Evaluate();
                    Duration duration1 = new Duration(durationString1, out FormatException error1);
                    if (error1 != null)
                        throw new ArgumentException($"Parameter {durationString1} should be a valid ISO Duration.");
                    Duration duration2 = new Duration(durationString2, out FormatException error2);
                    if (error2 != null)
                        throw new ArgumentException($"Parameter {durationString2} should be a valid ISO Duration.");
                    // Both strings must parse. Compare's result goes back to the expression: -1, 0
                    // or 1, or 9 when a side is empty.
                    args.Result = Duration.Compare(duration1, duration2);
                }else if(name == "CalculateDurationBetweenDatesFromDC"){
                    if (args.Parameters.Length != 2)
                        throw new ArgumentException("CalculateDurationBetweenDatesFromDC() function expects 2 variable name of dates on the death certificate.");
                    string dateVariable1 = (string)args.Parameters[0].Evaluate();
                    string dateVariable2 = (string)args.Parameters[1].Evaluate();
                    if (CheckVariables && !StringVariables.Contains(dateVariable1))
                        throw new ArgumentException("String variable " + dateVariable1 + " is not defined. The defined string variables are " + string.Join(",", StringVariables));
                    if (CheckVariables && !StringVariables.Contains(dateVariable2))
                        throw new ArgumentException("String variable " + dateVariable2 + " is not defined. The defined string variables are " + string.Join(",", StringVariables));

                    // An unset date, or a null value, gives -1 instead of an error, so the
                    // expression can treat the value as missing.
                    if (!IsSetValueDelegate(dateVariable1) || !IsSetValueDelegate(dateVariable2))
                    {
                        args.Result = -1;
                        return;
                    }
                    string date1 = GetStringValueDelegate(dateVariable1);
                    string date2 = GetStringValueDelegate(dateVariable2);
                    if (date1 == null || date2 == null)
                    { 
                        args.Result = -1; 
                        return;
                    }
                    // GetPreciseInterval sorts the dates, so argument order does not matter. Its
                    // text is parsed back so that days are normalized before conversion. Example:
                    // the 15th of January to the 10th of March in a leap year gives "P1M24D",
                    // stored as 1 month, 3 weeks and 3 days, which is 4703400 seconds.
                    string interval = Duration.GetPreciseInterval(date1, date2);
                    Duration duration = new Duration(interval, out FormatException error);
                    if (error != null)
                        throw new ArgumentException($"Parameter {interval} should be a valid ISO Duration.");
                    args.Result = duration.ToTotalSeconds();
                }else if(name == "GetDurationFromDC")
                {
                    if (args.Parameters.Length != 1)
                        throw new ArgumentException("GetDurationFromDC() function expects one parameter: the variable name ");
                    string variableName = (string)args.Parameters[0].Evaluate();
                    if (CheckVariables && !StringVariables.Contains(variableName))
                        throw new ArgumentException($"Variable {variableName} is not defined. The defined variables are {string.Join(",", StringVariables)}");
                    // Only a set variable is parsed. Unset or null values give -1, and text that
                    // is not a valid duration throws.
                    if (IsSetValueDelegate(variableName))
                    {
                        if (GetStringValueDelegate(variableName) == null)
                        { 
                            args.Result = -1;
                            return;
                        }
                        Duration duration = new Duration(GetStringValueDelegate(variableName), out FormatException error);
                        if (error != null)
                            throw new ArgumentException($"Variable {variableName} is not defined.");
                        args.Result = duration.ToTotalSeconds();
                    }
                    else
                    {
                        args.Result = -1;
                    }
                }else if (name == "GetDefinedDuration")
                {
                    if (args.Parameters.Length != 1)
                        throw new ArgumentException($"GetDefinedDuration() function expects one parameter: the duration defined in the ISO_8601.");
                    string durationString = (string)args.Parameters[0].Evaluate();
                    Duration duration = new Duration(durationString, out FormatException error);
                    if (error != null)
                        throw new ArgumentException($"Parameter {durationString} should be a valid ISO Duration.");
                    // Lets an expression compare against a constant. Example: in
                    // GetDurationFromDC('x') > GetDefinedDuration('P1D'), 'x' must hold more than
                    // 86400 seconds, and a missing 'x' gives -1, so the comparison is false.
                    args.Result = duration.ToTotalSeconds();
                }
            };
            // Any plain identifier throws, which routes every variable through the functions above
            // so their checks apply.
            TheExpression.EvaluateParameter += (name, args) => { throw new ArgumentException("Use variable in the V('varName') syntax"); };
        }

        /// <summary>
        /// Checks the syntax first, then evaluates once with the current delegates and casts the
        /// result to bool. Because this trial run calls the delegates, its outcome depends on them.
        /// </summary>
        public (bool, string) HasErrors()
        {
            if (TheExpression.HasErrors())
                return (true, $"could not parse the expression '{theExpressionString}'");
            try
            {
                _ = (bool)TheExpression.Evaluate();
            }
            catch (Exception e)
            {
                // A failed cast to bool is recognized by its message text and reported as a
                // non-boolean expression. Any other message, such as one about an undefined
                // variable, is returned as it is.
                if(e.Message.StartsWith("Unable to cast"))
                {
                    return (true, $"the expression '{theExpressionString}' is not a boolean expression");
                }
                else
                {
                    return (true, e.Message);
                }
            }
            return (false, "");
        }

        /// <summary>
        /// Throws if the result is not a boolean or if a custom function raises an error. HasErrors
        /// reports the same problems without throwing.
        /// </summary>
        public bool Evaluate()
        {
            return (bool)TheExpression.Evaluate();
        }
    }
}
