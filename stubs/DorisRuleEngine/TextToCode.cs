// Stand-in for the text-to-code index of the rule-engine library (not served here). Each line's
// text is split into conditions at commas, semicolons and the multi-condition connection phrases,
// tokenized with ICDTextAnalyzers' "icdanalyzer" preset and matched against the tokenized titles of
// the ontology by their shared tokens.
using DorisRuleEngine.DeathCertificate.Standard;
using ICDTextAnalyzers;
using OCT.Base;

namespace DorisRuleEngine.TextToCode
{
    public class TextToCodeConverter
    {
        private static readonly string[] Lines = { "A", "B", "C", "D", "E", "Part2" };
        private readonly Ontology ontology;
        private readonly string confFolder;
        private readonly Dictionary<string, (AnalyzerResourcesRepository Repository, List<(Concept Concept, HashSet<string> Tokens)> Titles)> languages = new();
        private int performed, goodMatch, noMatch, otherMatch;

        public int NoOfTextToCodePerformed => performed;
        public int NoOfTextToCodePerformedWithGoodMatch => goodMatch;
        public int NoOfTextToCodePerformedWithNoMatch => noMatch;
        public int NoOfTextToCodePerformedWithOtherMatch => otherMatch;

        /// <summary>
        /// confFolder holds one analyzer conf folder per language code, as ICDTextAnalyzers reads it.
        /// </summary>
        public TextToCodeConverter(Ontology ontology, string confFolder)
        {
            this.ontology = ontology;
            this.confFolder = confFolder;
        }

        public void ResetStatistics()
        {
            performed = goodMatch = noMatch = otherMatch = 0;
        }

        /// <summary>
        /// Fills each line's ProcessedText, ProcessedConditions (code, URI, title, match level) and
        /// ProcessedMessage from its text. The free-postcoordination flag is not used by the
        /// stand-in. Safe to call from several threads.
        /// </summary>
        public void AddCodeUsingTextualFields(DeathCertificateStandard dc, Language language, bool useFreePostcoordination)
        {
            var (repository, titles) = ForLanguage(language.LanguageCode);
            foreach (string name in Lines)
            {
                Line line = dc.GetLine(name);
                if (line == null || string.IsNullOrWhiteSpace(line.Text))
                {
                    continue;
                }
                line.ProcessedText = line.Text;
                line.ProcessedConditions = new List<Condition>();
                foreach (var segment in Segments(repository, line.Text))
                {
                    var best = titles.Select(t => (t.Concept, t.Tokens, Shared: t.Tokens.Count(segment.Contains)))
                        .OrderByDescending(t => (double)t.Shared / (t.Tokens.Count + segment.Count - t.Shared)).First();
                    string level = best.Shared == 0 ? "NoMatch"
                        : best.Shared == best.Tokens.Count && best.Shared == segment.Count ? "GoodMatch"
                        : best.Shared == best.Tokens.Count ? "MatchHasAdditionalWords"
                        : 2 * best.Shared >= best.Tokens.Count ? "FlexiMatch" : "NoMatch";
                    Interlocked.Increment(ref performed);
                    Interlocked.Increment(ref level == "GoodMatch" ? ref goodMatch : ref level == "NoMatch" ? ref noMatch : ref otherMatch);
                    line.ProcessedConditions.Add(level == "NoMatch"
                        ? new Condition(null, null, null, level)
                        : new Condition(best.Concept.Code, best.Concept.LinearizationURI, best.Concept.Title, level));
                }
                int found = line.ProcessedConditions.Count(c => c.Code != null);
                line.ProcessedMessage = $"{found} of {line.ProcessedConditions.Count} conditions coded";
            }
        }

        /// <summary>
        /// The token sets of the text's conditions: split at ',' and ';', then at each run of
        /// tokens that is a multi-condition connection phrase.
        /// </summary>
        private static IEnumerable<HashSet<string>> Segments(AnalyzerResourcesRepository repository, string text)
        {
            var connections = repository.MulticonditionConnectionsNormalized.Where(c => c != null && c.Length > 0).ToList();
            foreach (string part in text.Split(',', ';'))
            {
                var tokens = repository.TokenizeAsList(part, "icdanalyzer");
                var segment = new HashSet<string>();
                for (int i = 0; i < tokens.Count; i++)
                {
                    var connection = connections.FirstOrDefault(c => i + c.Length <= tokens.Count && c.SequenceEqual(tokens.Skip(i).Take(c.Length)));
                    if (connection != null)
                    {
                        if (segment.Count > 0)
                        {
                            yield return segment;
                        }
                        segment = new HashSet<string>();
                        i += connection.Length - 1;
                        continue;
                    }
                    segment.Add(tokens[i]);
                }
                if (segment.Count > 0)
                {
                    yield return segment;
                }
            }
        }

        private (AnalyzerResourcesRepository Repository, List<(Concept Concept, HashSet<string> Tokens)> Titles) ForLanguage(string languageCode)
        {
            lock (languages)
            {
                if (!languages.TryGetValue(languageCode, out var entry))
                {
                    var repository = new AnalyzerResourcesRepository();
                    repository.InitializeAsync(confFolder, null, languageCode).GetAwaiter().GetResult();
                    var titles = ontology.Entities.Select(c => (c, repository.Tokenize(c.Title, "icdanalyzer"))).Where(t => t.Item2.Count > 0).ToList();
                    entry = (repository, titles);
                    languages[languageCode] = entry;
                }
                return entry;
            }
        }
    }
}
