/*
 * Runs the same checks for each supported language. Each run writes a throwaway conf folder,
 * initialises AnalyzerResourcesRepository from it and tokenizes sample text through named analyzer
 * presets. WriteConfFolder decides the folder's contents: every language gets a stop word, a
 * synonym rule, a hyphen synonym and a broader-term pair, and some get extra stemmer resources.
 * InitializeAsync must run before Tokenize, TokenizeAsList or GetAnalyzer. It takes the root
 * folder and a language code, and reads that language's files from the subfolder of that name. An
 * unknown language shows up as an error only when tokenizing.
 */
using ICDTextAnalyzers;
using System.Reflection;
using Xunit;

namespace ICDTextAnalyzers.Tests
{
    public class LanguageTests
    {
        /// <summary>
        /// Per language: a stop word, a synonym rule, a text with both and a word that the
        /// language's stemmer changes, and the tokens the "icdanalyzer" preset gives for it.
        /// </summary>
        public static TheoryData<string, string, string, string, string> Languages => new()
        {
            { "en", "the", "copd => emphysema", "the COPD infections", "emphysema infect" },
            { "es", "los", "epoc => enfisema", "los EPOC infecciones", "enfisem infeccion" },
            { "fr", "les", "bpco => emphyseme", "les BPCO infections", "emphysem infection" },
            { "ar", "في", "سكري => داء", "في سكري والمرض", "داء مرض" },
            { "zh", "的", "心梗 => 心肌梗死", "心梗的患者", "心肌梗死 患者" },
            { "de", "der", "copd => emphysem", "der COPD Infektionen", "emphys infektion" },
            { "tr", "ve", "koah => amfizem", "ve KOAH hastalıkları", "amfize hastalik" },
            { "ru", "и", "хобл => эмфизема", "и ХОБЛ инфекции", "эмфизем инфекц" },
            { "pt", "os", "dpoc => enfisema", "os DPOC infecções", "enfisem infecca" },
            { "cs", "a", "chopn => emfyzem", "a CHOPN infekcemi", "emfyh infekk" },
            { "sk", "a", "chpch => emfyzem", "a CHPCH choroby", "emfyzem choroba" },
            { "uz", "va", "xobl => emfizema", "va XOBL kasalliklar", "emfizema kasallik" },
            { "pl", "i", "pochp => rozedma", "i POChP płucach", "rozedma pluca" },
            { "sv", "och", "kol => emfysem", "och KOL infektionerna", "emfysem infektion" },
            { "kk", "және", "өсаа => эмфизема", "және ӨСАА аурулар", "эмфизема ауру" },
            { "fi", "ja", "ktt => keuhkoahtauma", "ja KTT infektioiden", "keuhkoahtaum infektio" },
            { "hy", "և", "թոհ => էմֆիզեմա", "և ԹՈՀ հիվանդությունները", "էմֆիզեմ հիվանդ" },
            { "nl", "de", "copd => emfyseem", "de COPD longen", "emfysem long" },
            { "uk", "і", "хозл => емфізема", "і ХОЗЛ серця", "емфізема серце" },
            { "mn", "ба", "ууатө => эмфизем", "ба УУАТӨ эмгэгүүд", "эмфизем эмгэг" },
            { "et", "ja", "kok => emfüseem", "ja KOK haigustega", "emfuseem haigus" },
            { "it", "il", "bpco => enfisema", "il BPCO infezioni", "enfisem infezion" },
            { "fa", "و", "سکته => انفارکتوس", "و سکته بیماریها", "انفارکتوس بیماری" },
            { "ro", "și", "bpoc => emfizem", "și BPOC infecțiile", "emfiz infect" },
            { "th", "และ", "ปอด => ปอดอักเสบ", "ปอดและหัวใจ", "ปอดอักเสบ หัวใจ" },
            { "ja", "の", "心筋梗塞 => 心臓発作", "心筋梗塞の患者のコンピューター", "心臓発作 患者 コンピュータ" },
            { "la", "et", "morbus => morbus", "Morbus et Cordis", "morbus cordis" },
        };

        [Theory]
        [MemberData(nameof(Languages))]
        public async Task EveryLanguageTokenizesFromALocalConfFolder(string language, string stopWord, string synonym, string text, string expected)
        {
            // Each run gets its own folder, so languages never read each other's files.
            string folder = WriteConfFolder(language, stopWord, synonym);
            var repository = new AnalyzerResourcesRepository();
            await repository.InitializeAsync(folder, null, language);
            string actual = string.Join(" ", repository.TokenizeAsList(text, "icdanalyzer"));
            Assert.Equal(expected, actual);
            // The other two presets must still drop the stop word and give some tokens, but their
            // exact output is not pinned.
            foreach (string preset in new[] { "icdanalyzerWOSynonyms", "icdanalyzer-find-broader-alternatives" })
            {
                var tokens = repository.Tokenize(text, preset);
                Assert.NotEmpty(tokens);
                Assert.DoesNotContain(stopWord, tokens);
            }
            // For zh, th, ja and la the hyphen and broader-term behaviour is left unasserted.
            if (language is not ("zh" or "th" or "ja" or "la"))
            {
                // The hyphen list sees hyphenated words whole (German indexing splits at word
                // boundaries); the broader preset adds broader terms.
                if (language != "de")
                    Assert.Contains("zzq", repository.TokenizeAsList("aa-bb", "icdanalyzer"));
                // The pair qqx,zzb in synonyms_broader.txt is used only by the broader preset, so
                // zzb appears for qqx there and not under icdanalyzer.
                Assert.Contains("zzb", repository.TokenizeAsList("qqx", "icdanalyzer-find-broader-alternatives"));
                Assert.DoesNotContain("zzb", repository.TokenizeAsList("qqx", "icdanalyzer"));
            }
        }

        [Fact]
        public async Task ChineseTokensEndAtTheLengthOfTheText()
        {
            var repository = new AnalyzerResourcesRepository();
            await repository.InitializeAsync(WriteConfFolder("zh", "的", "a,b"), null, "zh");
            using var analyzer = repository.GetAnalyzer("icdanalyzer");
            // Follows the Lucene token stream contract: Reset before the first IncrementToken, and
            // End after the last, since End sets the final offset read below.
            using var stream = analyzer.GetTokenStream("text", "心梗的患者");
            var offset = stream.AddAttribute<Lucene.Net.Analysis.TokenAttributes.IOffsetAttribute>();
            stream.Reset();
            while (stream.IncrementToken())
            {
            }
            stream.End();
            // The text has five characters, and the final end offset must equal that length.
            Assert.Equal(5, offset.EndOffset);
        }

        [Fact]
        public async Task UnknownLanguageAndAnalyzerAreErrors()
        {
            var english = new AnalyzerResourcesRepository();
            await english.InitializeAsync(WriteConfFolder("en", "the", "a,b"), null, "en");
            // An unknown preset name throws ArgumentException with the name appended. An unknown
            // language initialises without error and throws a plain Exception on the first
            // Tokenize.
            Assert.Equal("Could not find the analyzer:nope", Assert.Throws<ArgumentException>(() => english.Tokenize("x", "nope")).Message);
            var klingon = new AnalyzerResourcesRepository();
            await klingon.InitializeAsync(WriteConfFolder("tlh", "the", "a,b"), null, "tlh");
            Assert.Equal("Language: tlh is not supported", Assert.Throws<Exception>(() => klingon.Tokenize("x", null)).Message);
        }

        /// <summary>
        /// Languages stemmed by Hunspell files in these tests. Each entry gives the file base name,
        /// a dictionary word, the letters the suffix rule strips (0 for none) and the suffix it
        /// adds. So sk turns choroby back into choroba, and kk turns аурулар into ауру.
        /// </summary>
        private static readonly Dictionary<string, (string File, string Word, string Strip, string Suffix)> HunspellWords = new()
        {
            ["kk"] = ("kk_KZ", "ауру", "0", "лар"),
            ["sk"] = ("sk_SK", "choroba", "a", "y"),
            ["uz"] = ("uz_UZ", "kasallik", "0", "lar"),
            ["mn"] = ("mn_MN", "эмгэг", "0", "үүд"),
        };

        private static string WriteConfFolder(string language, string stopWord, string synonym)
        {
            // Makes a fresh GUID folder under the temp path on each call. It returns this root,
            // not the language subfolder, because InitializeAsync takes the root and the language
            // code separately.
            string root = Path.Combine(Path.GetTempPath(), "icdta-" + Guid.NewGuid().ToString("N"));
            string folder = Path.Combine(root, language);
            Directory.CreateDirectory(folder);
            File.WriteAllLines(Path.Combine(folder, "stopwords.txt"), new[] { stopWord });
            File.WriteAllLines(Path.Combine(folder, "_synonyms_nohyphen.txt"), new[] { synonym });
            File.WriteAllLines(Path.Combine(folder, "_synonyms_hyphen.txt"), new[] { "aa-bb => zzq" });
            File.WriteAllLines(Path.Combine(folder, "synonyms_broader.txt"), new[] { "qqx,zzb" });
            if (HunspellWords.TryGetValue(language, out var hunspell))
            {
                // One word and one suffix rule: the suffixed form stems to the word.
                string name = Path.Combine(folder, hunspell.File);
                // In Hunspell affix syntax the header gives flag A, cross products allowed and one
                // rule. The rule strips the given letters and adds the suffix under any condition,
                // which the dot stands for.
                File.WriteAllLines(name + ".aff", new[] { "SET UTF-8", "SFX A Y 1", $"SFX A {hunspell.Strip} {hunspell.Suffix} ." });
                // The .dic file starts with its word count, and /A attaches rule A to the word.
                File.WriteAllLines(name + ".dic", new[] { "1", hunspell.Word + "/A" });
            }
            if (language == "pl")
            {
                // Lines are a tab-separated ending and replacement, after a comment line. The
                // ending ach becomes a, as in płucach to płuca, and ami is removed.
                File.WriteAllLines(Path.Combine(folder, "stemmer_20000.tbl"), new[] { "# ending, replacement", "ach\ta", "ami\t" });
            }
            if (language == "zh")
            {
                // The path of the Chinese resource files comes from an AssemblyMetadata entry
                // keyed JiebaResources on the test assembly; Single throws if there is none or
                // more than one. The files are copied into a Resources subfolder of the language
                // folder.
                string resources = typeof(LanguageTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "JiebaResources").Value;
                Directory.CreateDirectory(Path.Combine(folder, "Resources"));
                foreach (string file in Directory.GetFiles(resources))
                {
                    File.Copy(file, Path.Combine(folder, "Resources", Path.GetFileName(file)));
                }
            }
            return root;
        }
    }
}
