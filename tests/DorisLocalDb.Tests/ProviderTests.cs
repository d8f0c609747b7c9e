/*
 * Tests the local certificate database provider end to end on real files. Each test writes a CSV
 * into its own temp folder and imports it. Most tests then reopen the database file in a fresh
 * provider, so assertions read what was persisted and the statistics that opening recomputes.
 * Edits follow the pattern of changing an entity, calling EntryEdited, then SaveChangesAsync.
 * Processing runs fill computed causes and reports. Exports are checked for file naming, column
 * layout, and round trips back through import.
 */
using DorisLocalDb;
using MiniExcelLibs;
using Xunit;

namespace DorisLocalDb.Tests
{
    public class ProviderTests
    {
        /// <summary>
        /// K1 is coded, with a Part 2 duration. K2 has text only and an estimated age. K3 has sex
        /// X, a death date before its birth date, and a whitespace-only text B. Region is not a
        /// certificate field, so it ends up in ExtraFields.
        /// </summary>
        private const string Csv =
            "CertificateKey,Sex,DateBirth,DateDeath,EstimatedAge,CauseOfDeathTextA,CauseOfDeathCodeA,IntervalA,CauseOfDeathCodeB,CauseOfDeathTextB,CauseOfDeathCodePart2,Region\n" +
            "K1,1,1948-03-02,2023-11-20,,,BA41,P2D,BA80,,5A11 (P5Y),North\n" +
            "K2,2,,2024-03-03,P82Y,Pneumonia due to chronic obstructive pulmonary disease,,,,,,South\n" +
            "K3,X,2001-09-09,1999-09-09,P3M,,,,,   ,,East\n";

        /// <summary>
        /// A fresh Guid per test instance keeps each test's files apart.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "dorisdb-" + Guid.NewGuid().ToString("N"));

        private DorisConfig.DorisConfig Config() => new DorisConfig.DorisConfig(folder, Path.Combine(AppContext.BaseDirectory, "conf"));

        /// <summary>
        /// An optional CSV replaces the default rows, and the database is created beside the file
        /// as certificates.dorisdb.
        /// </summary>
        private async Task<DbDeathCertificateProvider> Imported(string csv = Csv)
        {
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "certificates.csv");
            File.WriteAllText(file, csv);
            var provider = new DbDeathCertificateProvider(Config());
            await provider.ImportFromCSVAsync(file, ",", false);
            return provider;
        }

        /// <summary>
        /// Opens the same database file in a new provider, so nothing is read from the first
        /// provider's memory.
        /// </summary>
        private async Task<DbDeathCertificateProvider> Reopened(DbDeathCertificateProvider provider)
        {
            var reopened = new DbDeathCertificateProvider(Config());
            await reopened.OpenDorisDb(provider.DorisDbFullFileName);
            return reopened;
        }

        private static DeathCertificateEntity Certificate(DbDeathCertificateProvider provider, string key) =>
            provider.GetDeathCertificateEntities().Single(c => c.CertificateKey == key);

        [Fact]
        public async Task ImportCsvWithTextToCode()
        {
            var provider = await Imported();
            Assert.Equal(Path.Combine(folder, "certificates.dorisdb"), provider.DorisDbFullFileName);
            Assert.Equal(3, provider.Count);
            Assert.True(provider.DataPreprocessed);
            var k1 = Certificate(provider, "K1");
            Assert.Equal(("BA41", "BA80", "5A11 (P5Y)", "P2D"), (k1.CauseOfDeathCodeA, k1.CauseOfDeathCodeB, k1.CauseOfDeathCodePart2, k1.IntervalA));
            Assert.Equal("North", k1.ExtraFields["Region"]);
            var k2 = Certificate(provider, "K2");
            // K2's single text yields two codes, comma-joined, with one match level per code.
            Assert.Equal(("CA40,CA22", "GoodMatch,GoodMatch"), (k2.ProcessedCauseOfDeathCodeA, k2.ProcessedCauseOfDeathMatchLevelA));
            Assert.True(k2.Preprocessed);
            // The count is per matched code, not per certificate: K2's one text accounts for both.
            Assert.Equal(2, provider.DbSummaryInfo.NoOfTextToCodePerformedWithGoodMatch);
        }

        [Fact]
        public async Task ImportJsonArray()
        {
            var provider = await Imported();
            // The JSON export is imported back, and the new database takes its name from the JSON
            // file.
            string json = provider.ExportToJson(folder, "export");
            var fromJson = new DbDeathCertificateProvider(Config());
            await fromJson.ImportFromJsonAsync(json, false);
            Assert.Equal(Path.Combine(folder, "export.dorisdb"), fromJson.DorisDbFullFileName);
            Assert.Equal(3, fromJson.Count);
            Assert.Equal("CA40,CA22", Certificate(fromJson, "K2").ProcessedCauseOfDeathCodeA);
            Assert.Equal("5A11 (P5Y)", Certificate(fromJson, "K1").CauseOfDeathCodePart2);
        }

        [Fact]
        public async Task OpenShowsStatisticsOfProcessing()
        {
            var provider = await Imported();
            provider.Process(true);
            provider.ProcessCodEdit(true);
            var reopened = await Reopened(provider);
            Assert.Equal((3, 3, 3), (reopened.Count, reopened.ProcessedCertificates, reopened.ProcessedCodEditCertificates));
            Assert.Equal((ProcessingStatusEnum.Processed, ProcessingStatusEnum.Processed), (reopened.ProcessingStatus, reopened.ProcessingCodEditStatus));
            Assert.Equal((1, 1, 0), (reopened.Rejects, reopened.Errors, reopened.Warnings));
            // 1 counts as Male and 2 as Female, while the unrecognised X counts as Not stated.
            Assert.Equal((1, 1, 1), (reopened.SexCounts["Male"], reopened.SexCounts["Female"], reopened.SexCounts["Not stated"]));
            // Age groups read EstimatedAge only. K2's P82Y gives 80-84 and K3's P3M gives 0, while
            // K1 has dates but no estimated age and lands in Unknown.
            Assert.Equal((1, 1, 1), (reopened.AgeGroupCounts["80-84"], reopened.AgeGroupCounts["0"], reopened.AgeGroupCounts["Unknown"]));
            // Keys are sorted because the dictionary's order is not part of the check.
            Assert.Equal(new[] { "BA80", "CA40" }, reopened.GetUCODStats.Keys.Order());
            Assert.Equal(1, reopened.GetChapterUCODStats.Single(c => c.Key.TheCode() == "11").Value);
            Assert.Equal(1, reopened.GetDorisIssueCounts["DRS-1"]);
            Assert.Equal(1, reopened.CodEditIssues);
            Assert.Equal(1, reopened.GetCodEditReport["SI-CE-2"]);
            // K3 died in 1999 but was born in 2001, which triggers this check.
            Assert.Equal("The date of death is before the date of birth", reopened.GetCodEditReportMessage["SI-CE-2"]);
            var k1 = Certificate(reopened, "K1");
            // Reject is stored as the string "false", not as a bool.
            Assert.Equal(("BA80", "false"), (k1.UnderlyingCauseOfDeathComputed, k1.Reject));
            Assert.Contains("Full report:", k1.Report);
        }

        [Fact]
        public async Task TextToCodeOverAnOpenDatabase()
        {
            var provider = await Imported();
            var k2 = Certificate(provider, "K2");
            k2.CauseOfDeathTextA = "Cerebral ischaemic stroke";
            provider.EntryEdited(k2);
            // The new text must be saved before ProcessTextToCode, which then codes it again.
            await provider.SaveChangesAsync();
            provider.ProcessTextToCode(false);
            Assert.Equal("8B11", Certificate(await Reopened(provider), "K2").ProcessedCauseOfDeathCodeA);
            Assert.Equal(ProcessingStatusEnum.Processed, provider.ProcessingTextToCodeStatus);
        }

        [Fact]
        public async Task ProcessOnlyUnprocessedOrEdited()
        {
            var provider = await Imported();
            provider.Process(true);
            var k1 = Certificate(provider, "K1");
            // Dropping line B and marking the entity edited makes K1 eligible for another run with
            // false.
            k1.CauseOfDeathCodeB = null;
            k1.Edited = true;
            provider.EntryEdited(k1);
            await provider.SaveChangesAsync();
            provider.ProcessCodEdit(false);
            provider.Process(false);
            var reopened = await Reopened(provider);
            // Only line A is left, so the recomputed cause follows it. Processing then clears the
            // Edited flag.
            Assert.Equal("BA41", Certificate(reopened, "K1").UnderlyingCauseOfDeathComputed);
            Assert.False(Certificate(reopened, "K1").Edited);
            // K2 keeps the result of the first full run.
            Assert.Equal("CA40", Certificate(reopened, "K2").UnderlyingCauseOfDeathComputed);
        }

        [Fact]
        public async Task ExportsUnderUnusedNames()
        {
            var provider = await Imported();
            provider.Process(true);
            string csv = await provider.ExportToCsv(folder, "certificates");
            // certificates.csv already exists as the import source, so the export takes the _2
            // suffix.
            Assert.Equal(Path.Combine(folder, "certificates_2.csv"), csv);
            Assert.Equal(3, provider.RecordsInFileBeingExported);
            // The export writes its own column order, which differs from the imported CSV.
            Assert.Contains("K2,,,,,2,,2024-03-03,P82Y,Pneumonia due to chronic obstructive pulmonary disease", File.ReadAllText(csv));
            string excel = await provider.ExportToExcel(folder, "certificates");
            var rows = MiniExcel.Query(excel, useHeaderRow: true).Cast<IDictionary<string, object>>().ToList();
            Assert.Equal(new object[] { "K1", "K2", "K3" }, rows.Select(r => r["CertificateKey"]));
            Assert.Equal("BA80", rows[0]["UnderlyingCauseOfDeathComputed"]);
            string json = provider.ExportToJson(folder, "certificates");
            // The JSON export writes each code as an object with a Code property.
            Assert.Contains("\"Code\": \"BA41\"", File.ReadAllText(json));
            string anacod = provider.ExportToAnacod(folder, "certificates");
            // _2 is now taken by the CSV export, so the Anacod file gets _3.
            Assert.Equal(Path.Combine(folder, "certificates_3.csv"), anacod);
            // Rows are numbered from 1, and sex is 1, 2 or 9. K1's age of 75 comes from its dates,
            // K2's 82 from P82Y, and K3's P3M rounds down to 0, with X written as 9.
            Assert.Equal(new[] { "ID,ICD,Sex,Age", "1,BA80,1,75", "2,CA40,2,82", "3,MH2Y,9,0" }, File.ReadAllLines(anacod));
        }

        [Fact]
        public async Task EditAndSave()
        {
            var provider = await Imported();
            var k3 = Certificate(provider, "K3");
            k3.Sex = "2";
            provider.EntryEdited(k3);
            await provider.SaveChangesAsync();
            Assert.Equal("2", Certificate(await Reopened(provider), "K3").Sex);
            // The entity is already tracked after the first save, so a change inside ExtraFields
            // is saved without calling EntryEdited again.
            k3.ExtraFields["Region"] = "West";
            await provider.SaveChangesAsync();
            Assert.Equal("West", Certificate(await Reopened(provider), "K3").ExtraFields["Region"]);
        }

        [Fact]
        public async Task ExportedCsvImportsAsTheSameCertificates()
        {
            var provider = await Imported();
            string csv = await provider.ExportToCsv(folder, "again");
            var again = new DbDeathCertificateProvider(Config());
            await again.ImportFromCSVAsync(csv, ",", false);
            // Every string property of the flat certificate is compared by reflection, so a field
            // added later is covered without editing the test.
            var fields = typeof(DorisRuleEngine.DeathCertificate.Standard.DeathCertificateFlat).GetProperties().Where(p => p.PropertyType == typeof(string)).ToList();
            foreach (string key in new[] { "K1", "K2", "K3" })
            {
                var before = Certificate(provider, key);
                var after = Certificate(again, key);
                Assert.All(fields, p => Assert.Equal(p.GetValue(before), p.GetValue(after)));
                Assert.Equal(before.ExtraFields["Region"], after.ExtraFields["Region"]);
            }
        }

        [Fact]
        public async Task WhitespaceIsStoredAsNullAndTextMatchIssuesAreFlagged()
        {
            var provider = await Imported(Csv + "K4,1,,,,Acute myocardial infarction of unclear origin,,,,,,\n");
            // The whitespace-only text is stored as null.
            Assert.Null(Certificate(provider, "K3").CauseOfDeathTextB);
            Assert.False(Certificate(provider, "K2").TextMatchHasIssues);
            var k4 = Certificate(provider, "K4");
            // The extra words in K4's text give a weaker match level, which flags the certificate.
            Assert.Equal("MatchHasAdditionalWords", k4.ProcessedCauseOfDeathMatchLevelA);
            Assert.True(k4.TextMatchHasIssues);
            k4.ProcessedCauseOfDeathMatchLevelA = "GoodMatch";
            // Setting a match level does not update the flag; it is recomputed only by this call.
            k4.SetTextMatchHasIssuesField();
            Assert.False(k4.TextMatchHasIssues);
        }

        [Fact]
        public async Task ProcessingStatusFollowsTheCounts()
        {
            var provider = await Imported();
            var reopened = await Reopened(provider);
            // A fresh import has no processed certificates.
            Assert.Equal(ProcessingStatusEnum.UnProcessed, reopened.ProcessingStatus);
            var k1 = Certificate(reopened, "K1");
            k1.Processed = true;
            reopened.EntryEdited(k1);
            await reopened.SaveChangesAsync();
            // Marking one of three certificates processed makes the status partial.
            Assert.Equal(ProcessingStatusEnum.PartiallyProcessed, (await Reopened(provider)).ProcessingStatus);
        }

        [Fact]
        public async Task IssuesCountOncePerCertificateAndUnmappedCodEditIssuesGoToGroup11()
        {
            var provider = await Imported();
            // Builds one tabular report line with the given rule id and message code, and repeats
            // both in OtherMessages.
            string Report(string id, int code) => $"{{\"RuleId\":\"{id}\",\"Message\":\"m {id}\",\"CodeMessage\":{code},\"OtherMessages\":[{{\"Code\":{code},\"Message\":\"other\",\"Id\":\"{id}\"}}]}}";
            // ReportTabular and CE-IssueIds are read back from ExtraFields when the statistics are
            // computed.
            foreach (var (key, tabular, issues) in new[]
            {
                ("K1", Report("R1", 1) + "\n" + Report("R1", 2) + "\n" + Report("R0", 0), "BER-CE-1, FER-CE-890,SI-X"),
                ("K2", Report("R1", 2), "SI-X,si-x,SI-Y"),
                ("K3", "", "FER-CE-888"),
            })
            {
                var c = Certificate(provider, key);
                c.ExtraFields = new Dictionary<string, string> { ["ReportTabular"] = tabular, ["CE-IssueIds"] = issues };
                provider.EntryEdited(c);
            }
            await provider.SaveChangesAsync();
            var reopened = await Reopened(provider);
            // R1 appears twice in K1 but counts once per certificate, so K1 and K2 give 2. R0,
            // with message code 0, is not counted.
            Assert.Equal(new Dictionary<string, int> { ["R1"] = 2 }, reopened.GetDorisIssueCounts);
            // K2's SI-X and si-x are one issue. Ids are split on commas and their spaces trimmed,
            // so SI-X counts once in each of K1 and K2.
            Assert.Equal(2, reopened.GetCodEditReport["SI-X"]);
            Assert.Equal(1, reopened.CodEditGeneralReport["DORIS_UI_DashboardCheckGroup8"]);
            Assert.Equal(1, reopened.CodEditGeneralReport["DORIS_UI_DashboardCheckGroup2"]);
            Assert.Equal(2, reopened.CodEditGeneralReport["DORIS_UI_DashboardCheckGroup11"]);
            // Group counts are per certificate, and all three certificates have at least one
            // issue.
            Assert.Equal(3, reopened.CodEditGeneralReport["CertificatesWithIssues"]);
        }

        [Fact]
        public void UnusedFileNamesAreNumbered()
        {
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "data.csv");
            // A path that does not exist is returned unchanged.
            Assert.Equal(file, DbDeathCertificateProvider.GetUnusedFileName(file));
            File.WriteAllText(file, "");
            // An existing file gets the _2 suffix before its extension.
            Assert.Equal(Path.Combine(folder, "data_2.csv"), DbDeathCertificateProvider.GetUnusedFileName(file));
            File.WriteAllText(Path.Combine(folder, "data_2.csv"), "");
            Assert.Equal(Path.Combine(folder, "data_3.csv"), DbDeathCertificateProvider.GetUnusedFileName(file));
            string numbered = Path.Combine(folder, "run_2", "data_2.csv");
            Directory.CreateDirectory(Path.GetDirectoryName(numbered)!);
            File.WriteAllText(numbered, "");
            // An existing numeric suffix is raised, giving data_3 rather than data_2_2. The _2 in
            // the directory name is left alone.
            Assert.Equal(Path.Combine(folder, "run_2", "data_3.csv"), DbDeathCertificateProvider.GetUnusedFileName(numbered));
        }

        [Fact]
        public async Task CsvExportHasTheExtraColumnsOfLaterPages()
        {
            // The rows hold only keys, 1001 of them, so the last row falls on a later page than
            // the header's first rows.
            var provider = await Imported("CertificateKey\n" + string.Concat(Enumerable.Range(1, 1001).Select(i => $"K{i}\n")));
            var last = Certificate(provider, "K1001");
            last.ExtraFields = new Dictionary<string, string> { ["Region"] = "North" };
            provider.EntryEdited(last);
            await provider.SaveChangesAsync();
            string[] lines = File.ReadAllLines(await provider.ExportToCsv(folder, "export"));
            Assert.EndsWith(",Region", lines[0]);
            Assert.EndsWith(",North", lines[1001]);
        }

        [Fact]
        public async Task AgeAndSexBucketKeys()
        {
            var provider = await Imported(
                "CertificateKey,Sex,EstimatedAge\nA,M,P4Y11M\nB,F,P5Y\nC,9,P94Y\nD,,P95Y\nE,2,P6M\nF,1,\nG,?,P1W\n");
            var ages = provider.AgeGroupCounts;
            // Every key exists even at zero: the single years 0 to 4, eighteen five-year groups
            // from 5-9 to 90-94, plus 95+ and Unknown.
            Assert.Equal(5 + 18 + 2, ages.Count);
            Assert.Equal((1, 1, 1, 1, 1), (ages["4"], ages["5-9"], ages["90-94"], ages["95+"], ages["Unknown"]));
            // P6M and P1W both round down to age 0.
            Assert.Equal(2, ages["0"]);
            // M and 1 are Male, and F and 2 are Female. 9 is Unknown, while an empty value or ? is
            // Not stated.
            Assert.Equal((2, 2, 1, 2), (provider.SexCounts["Male"], provider.SexCounts["Female"], provider.SexCounts["Unknown"], provider.SexCounts["Not stated"]));
        }
    }
}
