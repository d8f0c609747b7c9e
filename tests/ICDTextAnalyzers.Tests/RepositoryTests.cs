/*
 * Checks what an English AnalyzerResourcesRepository gives for short texts, and the helpers around
 * it. Most tests go through English(), which writes EnglishConf to a fresh temp folder and awaits
 * InitializeAsync with language en. Other tests check the protobuf round trip, zip files found in
 * the conf folder, the synonym-line reader and the zip extraction extension, the last two without
 * a repository.
 */
using ICDTextAnalyzers;
using ProtoBuf;
using System.IO.Compression;
using System.Net;
using UtilityClasses;
using Xunit;

namespace ICDTextAnalyzers.Tests
{
    public class RepositoryTests
    {
        /// <summary>
        /// Every conf file is written as given. So multiconditionconnections.txt has three lines
        /// with the middle one blank, and stemmer_ignore.txt keeps diabetes from being stemmed.
        /// </summary>
        private static readonly Dictionary<string, string> EnglishConf = new()
        {
            ["stopwords.txt"] = "the\nof\nto",
            ["_synonyms_hyphen.txt"] = "post-operative,postoperative",
            ["_synonyms_nohyphen.txt"] = "copd => chronic obstructive pulmonary disease",
            ["synonyms_broader.txt"] = "carcinoma,cancer",
            ["stemmer_ignore.txt"] = "diabetes",
            ["multiconditionconnections.txt"] = "due to\n\nsecondary to the",
        };

        private static string WriteEnglishConf()
        {
            string root = Path.Combine(Path.GetTempPath(), "icdta-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "en"));
            foreach (var file in EnglishConf)
            {
                File.WriteAllText(Path.Combine(root, "en", file.Key), file.Value);
            }
            return root;
        }

        private static async Task<AnalyzerResourcesRepository> English()
        {
            var repository = new AnalyzerResourcesRepository();
            await repository.InitializeAsync(WriteEnglishConf(), null, "en");
            return repository;
        }

        [Fact]
        public async Task EnglishPresetsWithTokenLocations()
        {
            var repository = await English();
            var located = repository.TokenizeWithTokenLocations("Infections of the diabetes", "icdanalyzer").TokensList;
            // Offsets point into the raw text. Infections spans 0 for 10 characters, and of and
            // the are removed as stop words. Diabetes starts at 18 (10 + 1 + 2 + 1 + 3 + 1) with
            // length 8 and stays unstemmed.
            Assert.Equal(new[] { ("infect", 0, 10), ("diabetes", 18, 8) }, located.Select(t => (t.Token, t.Start, t.Length)));
            // With no preset, stop words are still dropped but nothing is stemmed.
            Assert.Equal(new[] { "infections", "diabetes" }, repository.TokenizeAsList("Infections of the diabetes", null));
            using var analyzer = repository.GetAnalyzer("icdanalyzerWOSynonymsWithStemmer");
            // The delimiter follows every token, the last one included.
            Assert.Equal("infect|diabetes|", analyzer.TokenizeToDelimetedString("Infections of the diabetes", "|"));
            Assert.Equal("cafe nino", ICDAnalyzer.FoldToASCII("café niño"));
            // Broader alternatives work both ways for the pair carcinoma,cancer, but only under
            // the find-broader-alternatives preset.
            Assert.Contains("cancer", repository.Tokenize("carcinoma", "icdanalyzer-find-broader-alternatives"));
            Assert.Contains("carcinoma", repository.Tokenize("cancer", "icdanalyzer-find-broader-alternatives"));
            Assert.DoesNotContain("cancer", repository.Tokenize("carcinoma", "icdanalyzer"));
        }

        [Fact]
        public async Task MulticonditionConnectionsNormalized()
        {
            var repository = await English();
            var normalized = repository.MulticonditionConnectionsNormalized;
            // One entry per file line. In due to, to is dropped and due is kept; the blank line
            // gives null; and secondary to the becomes the stem secondari.
            Assert.Equal(3, normalized.Length);
            Assert.Equal(new[] { "due" }, normalized[0]);
            Assert.Null(normalized[1]);
            Assert.Equal(new[] { "secondari" }, normalized[2]);
            // The array is built once and the same instance is returned again.
            Assert.Same(normalized, repository.MulticonditionConnectionsNormalized);
        }

        [Fact]
        public async Task SerialisedWithProtobufAndRebuilt()
        {
            var repository = await English();
            using var stream = new MemoryStream();
            // The copy must keep the language code, give the same tokens for the same text and
            // keep the normalized connections.
            Serializer.Serialize(stream, repository);
            stream.Position = 0;
            var copy = Serializer.Deserialize<AnalyzerResourcesRepository>(stream);
            Assert.Equal("en", copy.LanguageCode);
            Assert.Equal(repository.TokenizeAsList("the COPD of diabetes", "icdanalyzer"), copy.TokenizeAsList("the COPD of diabetes", "icdanalyzer"));
            Assert.Equal(new[] { "due" }, copy.MulticonditionConnectionsNormalized[0]);
        }

        [Fact]
        public async Task LocalZipsAreExtractedInPlace()
        {
            string root = WriteEnglishConf();
            string stopwords = Path.Combine(root, "en", "stopwords.txt");
            // The zip sits in the language folder and holds its own stopwords.txt. After
            // InitializeAsync this replaces the stop list, so infections is dropped and the is
            // not.
            using (var zip = ZipFile.Open(Path.Combine(root, "en", "extra.zip"), ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("stopwords.txt").Open()))
            {
                writer.Write("infections");
            }
            var repository = new AnalyzerResourcesRepository();
            await repository.InitializeAsync(root, null, "en");
            Assert.Equal(new[] { "diabetes" }, repository.TokenizeAsList("infections diabetes", null));
        }

        [Fact]
        public void SynonymLineRules()
        {
            var lines = new[] { "heart attack, mi => myocardialinfarction", "cva,stroke,apoplexy", "lonely", "", "a=>b=>c" };
            var map = ElasticStyleSynonymFileReader.GetLuceneSynonymMap(lines, false);
            // Only the outputs count: "myocardialinfarction" and "cva", the first term of a comma list;
            // a single term, a blank line and "a=>b=>c" (three parts) give no rule.
            Assert.Equal(2, map.Words.Count);
            // A null line array throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => ElasticStyleSynonymFileReader.GetLuceneSynonymMap(null, false));
        }

        [Fact]
        public void ZipEntriesOutsideTheFolderAreRefused()
        {
            string folder = Path.Combine(Path.GetTempPath(), "icdta-" + Guid.NewGuid().ToString("N"), "cache");
            Directory.CreateDirectory(folder);
            using var stream = new MemoryStream();
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                zip.CreateEntry("inside.txt");
                // This entry resolves to a sibling folder named cache2, whose path begins with the
                // same text as cache. So the refusal is checked against whole folder names, not a
                // text prefix.
                zip.CreateEntry("../cache2/outside.txt");
            }
            stream.Position = 0;
            using var archive = new ZipArchive(stream);
            // Extraction throws IOException at the outside entry. The inside entry written before
            // it stays, and nothing is created beside the folder.
            Assert.Throws<IOException>(() => archive.MyExtractToDirectory(folder, true));
            Assert.True(File.Exists(Path.Combine(folder, "inside.txt")));
            Assert.False(Directory.Exists(Path.Combine(folder, "..", "cache2")));
        }

        [Fact]
        public void ZipWithAnEmptyDestinationExtractsIntoTheWorkingFolder()
        {
            string name = "icdta-" + Guid.NewGuid().ToString("N") + ".txt";
            using var stream = new MemoryStream();
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                zip.CreateEntry(name);
            }
            stream.Position = 0;
            using var archive = new ZipArchive(stream);
            // An empty destination means the current working folder, so the file is deleted
            // afterwards; its GUID name keeps it from clashing with existing files.
            archive.MyExtractToDirectory("", true);
            Assert.True(File.Exists(name));
            File.Delete(name);
        }
    }
}
