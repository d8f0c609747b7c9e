/*
 * Builds a Japanese Lucene analysis chain. It uses morphological tokenization and lowercasing,
 * then optionally stop words, base-form and katakana normalization, and one synonym map taken from
 * the shared AnalyzerResourcesRepository. GetAnalyzer maps three preset names to flag
 * combinations.
 */
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Ja;
using Lucene.Net.Analysis.Ja.Dict;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.Synonym;
using Lucene.Net.Util;

namespace ICDTextAnalyzers
{
    public class ICDAnalyzerJA : ICDAnalyzer
    {
        private readonly AnalyzerResourcesRepository _analyzerResourcesRepo;
        public bool UseStopWordsFilter { get; set; }
        public bool UseSynonymsFilter { get; set; }
        public bool UseSearchTokenizer { get; set; }
        public bool UseNormalizationFilter { get; set; }

        public ICDAnalyzerJA(AnalyzerResourcesRepository analyzerResourcesRepo)
        {
            _analyzerResourcesRepo = analyzerResourcesRepo;
        }

        protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
        {
            TokenStream? filter = null;
            // No user dictionary, punctuation discarded, search mode, which also splits long
            // compounds into their parts. The mode is fixed here.
            var source = new JapaneseTokenizer(reader, null, true, JapaneseTokenizerMode.SEARCH);
            // Lowercasing always runs, so filter is never null below and "filter ?? source" always
            // yields filter.
            filter = new LowerCaseFilter(LuceneVersion.LUCENE_48, source);
            if (UseStopWordsFilter)
            {
                filter = new StopFilter(LuceneVersion.LUCENE_48, filter ?? source, _analyzerResourcesRepo.StopWords);
            }
            if (UseNormalizationFilter)
            {
                // Inflected verbs and adjectives become their dictionary form; the katakana filter
                // then drops a trailing long-vowel mark from longer katakana words so spelling
                // variants meet.
                filter = new JapaneseBaseFormFilter(filter);
                filter = new JapaneseKatakanaStemFilter(filter);
            }
            if (UseSynonymsFilter)
            {
                // Runs after normalization, so entries have to be in base form; it uses the
                // no-hyphen map with case-insensitive matching.
                filter = new SynonymFilter(filter ?? source, _analyzerResourcesRepo.SynonymsNoHyphen, true);
            }

            return new TokenStreamComponents(source, filter ?? source);
        }

        public static ICDAnalyzer GetAnalyzer(string name, AnalyzerResourcesRepository aRep)
        {
            if (name == "icdanalyzer")
            {
                return new ICDAnalyzerJA(aRep)
                {
                    UseNormalizationFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymsFilter = true,
                    UseSearchTokenizer = true
                };
            }
            else if (name == "icdanalyzerWOSynonyms")
            {
                // Lowercasing and stop words only.
                return new ICDAnalyzerJA(aRep)
                {
                    UseStopWordsFilter = true,
                    UseSearchTokenizer = false
                };
            }
            else if (name == "icdanalyzer-find-broader-alternatives")
            {
                // Sets the same flags as icdanalyzer, so the Japanese analyzer applies no broader
                // synonym map.
                return new ICDAnalyzerJA(aRep)
                {
                    UseNormalizationFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymsFilter = true,
                    UseSearchTokenizer = true
                };
            }
            else throw new ArgumentException("Could not find the analyzer:" + name);
        }

    }
}
