// Evaluates one rule expression over name=value pairs given on the command line.
// Usage: dotnet run --project examples/ExpressionsExample -- "<expression>" name=value ...
// A whole number is a numeric variable for V(); anything else is a string variable for Vs(),
// IsSet() and the duration functions.
using Expressions;

if (args.Length < 1)
{
    Console.WriteLine("usage: \"<expression>\" name=value ...");
    return 1;
}
var numbers = new Dictionary<string, int>();
var strings = new Dictionary<string, string>();
foreach (string pair in args.Skip(1))
{
    int at = pair.IndexOf('=');
    if (at <= 0)
        continue;
    string name = pair.Substring(0, at);
    string value = pair.Substring(at + 1);
    if (int.TryParse(value, out int number))
        numbers[name] = number;
    else
        strings[name] = value;
}
var evaluator = new ExpressionEvaluator(args[0])
{
    NumericVariables = new HashSet<string>(numbers.Keys),
    StringVariables = new HashSet<string>(strings.Keys),
    GetValueDelegate = name => numbers[name],
    GetStringValueDelegate = name => strings.TryGetValue(name, out string value) ? value : null,
    IsSetValueDelegate = name => numbers.ContainsKey(name) || !string.IsNullOrEmpty(strings.GetValueOrDefault(name)),
};
var (hasErrors, message) = evaluator.HasErrors();
Console.WriteLine(hasErrors ? message : evaluator.Evaluate().ToString());
return hasErrors ? 2 : 0;
