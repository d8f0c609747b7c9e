/*
 * Builds the Lucene token chain for Swedish ICD text from on/off switches, with named presets
 * chosen by GetAnalyzer. CreateComponents picks the tokenizer and then wraps it in each enabled
 * filter in a fixed order. Hyphen-aware synonyms run before the delimiter split, other synonym
 * maps after it, then the Swedish light stemmer, and finally Unicode normalization and ASCII
 * folding. All word lists come from the repository given to the constructor.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.Pattern;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Analysis.Sv;
using Lucene.Net.Analysis.Synonym;
using Lucene.Net.Util;

namespace ICDTextAnalyzers
{
    public class ICDAnalyzerSV : ICDAnalyzer
    {
        /// <summary>
        /// Supplies the stop words, synonym maps and stemmer exclusion set, and is only read here.
        /// </summary>
        private readonly AnalyzerResourcesRepository _analyzerResourcesRepo;

        /// <summary>
        /// Built once in the constructor and shared by every pattern tokenizer of this instance.
        /// </summary>
        private readonly Regex _tokenizerPattern;

        public TokenizerEnum SettingTokenizer { get; set; }

        public bool UseLowerCaseFilter { get; set; }

        public bool UseStopWordsFilter { get; set; }

        public bool UseSynonymsWithHyphenFilter { get; set; }

        public bool UseWordDelimeterFilter { get; set; }

        public bool UseSynonymsWithoutHyphenFilter { get; set; }

        public bool UseSwedishStemmerFilter { get; set; }

        public bool UseASCIIFoldingFilter { get; set; }

        public bool UseSynonymBroader { get; set; }

        public bool UseSynonymExpand { get; set; }

        public ICDAnalyzerSV(AnalyzerResourcesRepository analyzerResourcesRepo)
        {
            _analyzerResourcesRepo = analyzerResourcesRepo;
            // The character class omits the ASCII hyphen, so "a-b c" gives the tokens "a-b" and
            // "c". The em dash and the other listed symbols split.
            _tokenizerPattern = new Regex("[ ,.;()—/+\\[\\]':>“”%\"<’`?‘=&\'{}#\\\\*\\$~'±„´!…¨\\|]");
        }

        /// <summary>
        /// fieldName is ignored. Each step wraps filterResult ?? source, which is the tokenizer
        /// until the first enabled filter replaces it.
        /// </summary>
        protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
        {

            Tokenizer source;

            TokenStream filterResult = null;

            if (SettingTokenizer == TokenizerEnum.NoHyphenPatternTokenizer)
            {
                // With group -1, regex matches are separators and the text between them becomes
                // the tokens.
                source = new PatternTokenizer(reader, _tokenizerPattern, -1);
            }
            else if (SettingTokenizer == TokenizerEnum.StandardTokenizer)
            {
                source = new StandardTokenizer(LuceneVersion.LUCENE_48, reader);
            }
            else
            {
                // Any TokenizerEnum value besides these two throws before a chain exists.
                throw new Exception(NotSupportedTokenizer);
            }

            if (UseLowerCaseFilter)
            {
                // Lowercasing comes first, so the stop-word lookup compares lowercase forms.
                filterResult = new LowerCaseFilter(LuceneVersion.LUCENE_48, filterResult ?? source);
            }

            if (UseStopWordsFilter)
            {
                filterResult = new StopFilter(LuceneVersion.LUCENE_48, filterResult ?? source, _analyzerResourcesRepo.StopWords);
            }

            if (UseSynonymsWithHyphenFilter)
            {
                // Case-insensitive matching. It runs before the delimiter split, so entries can
                // contain the hyphen.
                filterResult = new SynonymFilter(filterResult ?? source, _analyzerResourcesRepo.SynonymsHyphen, true);
            }

            if (UseWordDelimeterFilter)
            {
                // Splits at delimiters and at letter/digit changes: "abc-def" gives "abc" and
                // "def", and "c12" gives "c" and "12". No protected words.
                filterResult = new WordDelimiterFilter(LuceneVersion.LUCENE_48,
                    filterResult ?? source,
                    WordDelimiterFlags.GENERATE_WORD_PARTS |
                    WordDelimiterFlags.GENERATE_NUMBER_PARTS |
                    WordDelimiterFlags.SPLIT_ON_NUMERICS,
                    null);
            }

            if (UseSynonymsWithoutHyphenFilter)
            {
                // Operates on the parts the delimiter filter produced.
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

            if (UseSwedishStemmerFilter)
            {
                if (_analyzerResourcesRepo.IgnoredFromStemmer != null)
                {
                    // Excluded terms become keywords, which the stemmer below leaves unchanged.
                    // With a null set, every token is stemmed.
                    filterResult = new SetKeywordMarkerFilter(filterResult ?? source, _analyzerResourcesRepo.IgnoredFromStemmer);
                }
                // Runs after every synonym filter, so injected synonyms are stemmed as well.
                filterResult = new SwedishLightStemFilter(filterResult ?? source);
            }

            if (UseASCIIFoldingFilter)
            {
                // Last in the chain, so every earlier lookup sees the original Swedish letters
                // with their diacritics.
                filterResult = new UnicodeNormalizeFilter(filterResult ?? source);
                filterResult = new ASCIIFoldingFilter(filterResult ?? source);
            }

            return new TokenStreamComponents(source, filterResult ?? source);
        }

        /// <summary>
        /// An unknown profile name throws. Only the broader-alternatives profile enables the broader
        /// synonyms; expand synonyms stay off in every profile.
        /// </summary>
        public static ICDAnalyzer GetAnalyzer(string name, AnalyzerResourcesRepository aRep)
        {
            // Exact, case-sensitive comparison; null matches no branch.
            if (name == "icdanalyzer")
            {
                return new ICDAnalyzerSV(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymsWithHyphenFilter = true,
                    UseWordDelimeterFilter = true,
                    UseSynonymsWithoutHyphenFilter = true,
                    UseSwedishStemmerFilter = true,
                    UseASCIIFoldingFilter = true
                };
            }

            if (name == "icdanalyzerWOSynonyms")
            {
                // This preset has no folding, so diacritics stay in the tokens.
                return new ICDAnalyzerSV(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true
                };
            }

            if (name == "icdanalyzer-find-broader-alternatives")
            {
                // Same as icdanalyzer, with the broader synonym map added.
                return new ICDAnalyzerSV(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymsWithHyphenFilter = true,
                    UseWordDelimeterFilter = true,
                    UseSynonymsWithoutHyphenFilter = true,
                    UseSynonymBroader = true,
                    UseSwedishStemmerFilter = true,
                    UseASCIIFoldingFilter = true
                };
            }

            throw new ArgumentException("Could not find the analyzer:" + name);
        }

    }
}
