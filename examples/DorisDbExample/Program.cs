// Imports a CSV or JSON file of certificates into a new .dorisdb file, runs text-to-code, the rule
// engine and the cod-edit checks, opens the file again and prints its statistics, edits one
// certificate and exports the database.
// Usage: dotnet run --project examples/DorisDbExample -- <certificates.csv or .json> <outputFolder>
using DorisLocalDb;

// Both the input file and the output folder are needed. With fewer arguments the program prints
// its usage and exits with 1, while a full run returns 0.
if (args.Length < 2)
{
    Console.WriteLine("usage: <certificates.csv or .json> <outputFolder>");
    return 1;
}
// A relative path is resolved against the current directory before anything else uses it.
string input = Path.GetFullPath(args[0]);
string output = Path.GetFullPath(args[1]);
// CreateDirectory does nothing when the folder already exists, so a second run reuses it.
Directory.CreateDirectory(output);
string analyzerConf = Path.Combine(AppContext.BaseDirectory, "conf");
var config = new DorisConfig.DorisConfig(output, analyzerConf);

var importer = new DbDeathCertificateProvider(config);
// Only a .json extension, in any case, selects the JSON import. Every other name goes to the CSV
// import with a comma as the delimiter.
if (input.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
    await importer.ImportFromJsonAsync(input, false);
else
    await importer.ImportFromCSVAsync(input, ",", false);
Console.WriteLine($"Imported {importer.Count} certificates into {importer.DorisDbFullFileName}");
importer.ProcessTextToCode(false);
importer.Process(true);
importer.ProcessCodEdit(true);

// A second provider opens the file the importer wrote. The figures printed below come from this
// freshly opened provider, not from the importer.
var provider = new DbDeathCertificateProvider(config);
await provider.OpenDorisDb(importer.DorisDbFullFileName);
Console.WriteLine($"Certificates: {provider.Count}, processed: {provider.ProcessedCertificates}, cod-edit processed: {provider.ProcessedCodEditCertificates}");
Console.WriteLine($"Status: {provider.ProcessingStatus}, cod-edit: {provider.ProcessingCodEditStatus}, preprocessed: {provider.DataPreprocessed}");
Console.WriteLine($"Coded data: {provider.ContainsCodedData}, textual data: {provider.ContainsTextualData}");
Console.WriteLine($"Rejects: {provider.Rejects}, errors: {provider.Errors}, warnings: {provider.Warnings}, cod-edit issues: {provider.CodEditIssues}");
// Only age groups with a count above zero are printed. The sex line below prints every key, zeros
// included.
Console.WriteLine("Age groups: " + string.Join(", ", provider.AgeGroupCounts.Where(a => a.Value > 0).Select(a => $"{a.Key}={a.Value}")));
Console.WriteLine("Sex: " + string.Join(", ", provider.SexCounts.Select(s => $"{s.Key}={s.Value}")));
Console.WriteLine("UC by chapter: " + string.Join(", ", provider.GetChapterUCODStats.Where(c => c.Value > 0).Select(c => $"{c.Key.TheCode()}={c.Value}")));
Console.WriteLine("UC codes: " + string.Join(", ", provider.GetUCODStats.Select(u => $"{u.Key}={u.Value.Count}")));
Console.WriteLine("Rule-engine issues: " + string.Join(", ", provider.GetDorisIssueCounts.Select(i => $"{i.Key}={i.Value} ({provider.GetDorisIssues[i.Key].Message})")));
// GetValueOrDefault leaves a key without a message showing empty parentheses.
Console.WriteLine("Cod-edit report: " + string.Join(", ", provider.GetCodEditReport.Select(i => $"{i.Key}={i.Value} ({provider.GetCodEditReportMessage.GetValueOrDefault(i.Key)})")));
Console.WriteLine("Cod-edit general report: " + string.Join(", ", provider.CodEditGeneralReport.Select(i => $"{i.Key}={i.Value}")));
var summary = provider.DbSummaryInfo;
// DbSummaryInfo may be null. Each ?. then yields null, which prints as nothing, so the line still
// appears with empty counts.
Console.WriteLine($"Text-to-code: {summary?.NoOfTextToCodePerformed} performed, {summary?.NoOfTextToCodePerformedWithGoodMatch} good, {summary?.NoOfTextToCodePerformedWithOtherMatch} other, {summary?.NoOfTextToCodePerformedWithNoMatch} no match");

// First throws on an empty database, so this step needs at least one imported certificate.
var first = provider.GetDeathCertificateEntities().First();
first.Sex = "2";
// The change is flagged and reported through EntryEdited before SaveChangesAsync.
// HostDependency.OnSaving follows the same order.
first.Modified = true;
provider.EntryEdited(first);
await provider.SaveChangesAsync();
Console.WriteLine($"Edited certificate {first.CertificateKey}: sex set to {first.Sex}");

// All exports share the database's base name. The Anacod export appends _anacod so that its file
// name is distinct.
string name = provider.DorisDbFileNameWOExtension;
Console.WriteLine("Exported: " + await provider.ExportToCsv(output, name));
Console.WriteLine("Exported: " + await provider.ExportToExcel(output, name));
// The JSON and Anacod exports are called without await, unlike the CSV and Excel exports above.
Console.WriteLine("Exported: " + provider.ExportToJson(output, name));
Console.WriteLine("Exported: " + provider.ExportToAnacod(output, name + "_anacod"));
return 0;
