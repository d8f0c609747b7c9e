/*
 * Builds the Lucene token chain for Russian ICD text from on/off switches, with named presets
 * chosen by GetAnalyzer. CreateComponents picks the tokenizer, then wraps it in each enabled
 * filter in a fixed order: lowercase, stop words, hyphen synonyms, delimiter split, no-hyphen,
 * broader and expand synonyms, then stemming. All word lists come from the repository given to the
 * constructor. Unlike the Romanian chain, no ASCII-folding step exists, so Cyrillic and other
 * letters reach the index unfolded.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.Pattern;
using Lucene.Net.Analysis.Ru;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Analysis.Synonym;
using Lucene.Net.Util;

namespace ICDTextAnalyzers
{
    public class ICDAnalyzerRU : ICDAnalyzer
    {
        /// <summary>
        /// Provides the stop words, synonym maps and stemmer exclusion set. It is only read here.
        /// </summary>
        private readonly AnalyzerResourcesRepository _analyzerResourcesRepo;

        /// <summary>
        /// The same separator class as the other pattern-tokenized analyzers, with no ASCII hyphen.
        /// "a-b c" therefore tokenizes as "a-b" and "c".
        /// </summary>
        private readonly Regex _tokenizerPattern;

        public TokenizerEnum SettingTokenizer { get; set; }

        public bool UseLowerCaseFilter { get; set; }

        public bool UseStopWordsFilter { get; set; }

        public bool UseSynonymsWithHyphenFilter { get; set; }

        public bool UseWordDelimeterFilter { get; set; }

        public bool UseSynonymsWithoutHyphenFilter { get; set; }

        public bool UseRussianStemmerFilter { get; set; }

        public bool UseSynonymBroader { get; set; }

        public bool UseSynonymExpand { get; set; }

        public ICDAnalyzerRU(AnalyzerResourcesRepository analyzerResourcesRepo)
        {
            _analyzerResourcesRepo = analyzerResourcesRepo;
            _tokenizerPattern = new Regex("[ ,.;()—/+\\[\\]':>“”%\"<’`?‘=&\'{}#\\\\*\\$~'±„´!…¨\\|]");
        }

        /// <summary>
        /// fieldName is ignored. Each enabled filter wraps filterResult ?? source, so the chain
        /// grows outward from the tokenizer, and the tokenizer alone is returned when every flag is
        /// false.
        /// </summary>
        protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
        {
            Tokenizer source;

            TokenStream filterResult = null;

            if (SettingTokenizer == TokenizerEnum.NoHyphenPatternTokenizer)
            {
                // The -1 group makes the regex matches act as separators rather than as the tokens
                // themselves.
                source = new PatternTokenizer(reader, _tokenizerPattern, -1);
            }
            else if (SettingTokenizer == TokenizerEnum.StandardTokenizer)
            {
                source = new StandardTokenizer(LuceneVersion.LUCENE_48, reader);
            }
            else
            {
                // Any TokenizerEnum value other than the two handled here stops construction.
                throw new Exception(NotSupportedTokenizer);
            }

            if (UseLowerCaseFilter)
            {
                filterResult = new LowerCaseFilter(LuceneVersion.LUCENE_48, filterResult ?? source);
            }

            if (UseStopWordsFilter)
            {
                filterResult = new StopFilter(LuceneVersion.LUCENE_48, filterResult ?? source, _analyzerResourcesRepo.StopWords);
            }

            if (UseSynonymsWithHyphenFilter)
            {
                // Matched case-insensitively, and before the delimiter split, so hyphenated
                // entries can still match.
                filterResult = new SynonymFilter(filterResult ?? source, _analyzerResourcesRepo.SynonymsHyphen, true);
            }

            if (UseWordDelimeterFilter)
            {
                // Breaks "abc-def" into "abc" and "def" and splits letters from digits, so "c12"
                // gives "c" and "12". The null argument means no protected words.
                filterResult = new WordDelimiterFilter(LuceneVersion.LUCENE_48,
                    filterResult ?? source,
                    WordDelimiterFlags.GENERATE_WORD_PARTS |
                    WordDelimiterFlags.GENERATE_NUMBER_PARTS |
                    WordDelimiterFlags.SPLIT_ON_NUMERICS,
                    null);
            }

            if (UseSynonymsWithoutHyphenFilter)
            {
                // Sees the parts produced by the delimiter split.
                filterResult = new SynonymFilter(filterResult ?? source, _analyzerResourcesRepo.SynonymsNoHyphen, true);
            }

            if (UseSynonymBroader)
            {
                filterResult = new SynonymFilter(filterResult ?? source, _analyzerResourcesRepo.SynonymsBroader, true);
            }

            if (UseSynonymExpand)
            {
                filterResult = new SynonymFilter(filterResult ?? source, _analyzerResourcesRepo.SynonymsExpand, true);
            }

            if (UseRussianStemmerFilter)
            {
                // Without an exclusion set, the keyword marker is skipped and every token reaches
                // the stemmer.
                if (_analyzerResourcesRepo.IgnoredFromStemmer != null)
                {
                    filterResult = new SetKeywordMarkerFilter(filterResult ?? source, _analyzerResourcesRepo.IgnoredFromStemmer);
                }
                // Runs after every synonym filter, so both the original words and the injected
                // synonyms are stemmed. Tokens marked as keywords above pass through unchanged.
                filterResult = new RussianLightStemFilter(filterResult ?? source);
            }

            return new TokenStreamComponents(source, filterResult ?? source);
        }

        /// <summary>
        /// An unknown profile name throws ArgumentException. Only the broader-alternatives profile
        /// enables the broader synonyms; expand synonyms never are.
        /// </summary>
        public static ICDAnalyzer GetAnalyzer(string name, AnalyzerResourcesRepository aRep)
        {
            // Exact, case-sensitive comparison; a null name falls through to the throw.
            if (name == "icdanalyzer")
            {
                return new ICDAnalyzerRU(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymsWithHyphenFilter = true,
                    UseWordDelimeterFilter = true,
                    UseSynonymsWithoutHyphenFilter = true,
                    UseRussianStemmerFilter = true
                };
            }

            if (name == "icdanalyzerWOSynonyms")
            {
                // Only lowercasing and stop-word removal on top of the pattern tokenizer.
                return new ICDAnalyzerRU(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true
                };
            }

            if (name == "icdanalyzer-find-broader-alternatives")
            {
                return new ICDAnalyzerRU(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymsWithHyphenFilter = true,
                    UseWordDelimeterFilter = true,
                    UseSynonymsWithoutHyphenFilter = true,
                    UseSynonymBroader = true,
                    UseRussianStemmerFilter = true
                };
            }

            throw new ArgumentException("Could not find the analyzer:" + name);
        }
    }
}
