// Tokenizes one text with a named analyzer preset and prints each token with its start and length.
// Usage: dotnet run --project examples/TextAnalyzersExample -- <confFolder or http URL> <languageCode> <analyzerName or -> "<text>"
// The conf folder holds one subfolder per language code; a web folder is cached under ./analyzerresources/.
using ICDTextAnalyzers;

if (args.Length < 4)
{
    Console.WriteLine("usage: <confFolder or http URL> <languageCode> <analyzerName or -> \"<text>\"");
    return 1;
}
var repository = new AnalyzerResourcesRepository();
await repository.InitializeAsync(args[0], null, args[1]);
string analyzerName = args[2] == "-" ? null : args[2];
foreach (TokenWithinText token in repository.TokenizeWithTokenLocations(args[3], analyzerName).TokensList)
{
    Console.WriteLine($"{token.Token}\t{token.Start}\t{token.Length}");
}
return 0;
