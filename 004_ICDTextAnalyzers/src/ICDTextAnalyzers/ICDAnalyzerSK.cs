/*
 * Builds the Lucene token chain for Slovak ICD text from on/off switches, with named presets
 * chosen by GetAnalyzer. CreateComponents wraps the chosen tokenizer in each enabled filter in a
 * fixed order: lowercase, stop words, hyphen synonyms, delimiter split, further synonym maps,
 * Hunspell stemming, then Unicode normalization and ASCII folding. Word lists come from the
 * repository given to the constructor. The Hunspell dictionary, by contrast, is a static field
 * shared by all instances.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Hunspell;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.Pattern;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Analysis.Synonym;
using Lucene.Net.Util;

namespace ICDTextAnalyzers
{
    public class ICDAnalyzerSK: ICDAnalyzer
    {
        /// <summary>
        /// Source of stop words, synonym maps and the stemmer exclusion set. It is only read here.
        /// </summary>
        private readonly AnalyzerResourcesRepository _analyzerResourcesRepo;

        /// <summary>
        /// Compiled once per instance and reused by every pattern tokenizer it builds.
        /// </summary>
        private readonly Regex _tokenizerPattern;

        public TokenizerEnum SettingTokenizer { get; set; }

        public bool UseLowerCaseFilter { get; set; }

        public bool UseStopWordsFilter { get; set; }

        public bool UseSynonymsWithHyphenFilter { get; set; }

        public bool UseWordDelimeterFilter { get; set; }

        public bool UseSynonymsWithoutHyphenFilter { get; set; }

        public bool UseSlovakStemmerFilter { get; set; }

        public bool UseASCIIFoldingFilter { get; set; }

        public bool UseSynonymBroader { get; set; }

        public bool UseSynonymExpand { get; set; }

        /// <summary>
        /// Static, so one dictionary serves every instance. This class never assigns it and only
        /// reads it when the Slovak stemmer flag is on.
        /// </summary>
        public static Dictionary _hunspellDictionary;

        public ICDAnalyzerSK(AnalyzerResourcesRepository analyzerResourcesRepo)
        {
            _analyzerResourcesRepo = analyzerResourcesRepo;
            // Separators are space, punctuation, brackets, quotes and symbols, but not the ASCII
            // hyphen, so "a-b c" yields "a-b" and "c".
            _tokenizerPattern = new Regex("[ ,.;()—/+\\[\\]':>“”%\"<’`?‘=&\'{}#\\\\*\\$~'±„´!…¨\\|]");
        }

        /// <summary>
        /// fieldName is unused. Each enabled step wraps filterResult ?? source, so the first
        /// enabled filter wraps the tokenizer and later filters wrap their predecessor.
        /// </summary>
        protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
        {

            Tokenizer source;

            TokenStream filterResult = null;

            if (SettingTokenizer == TokenizerEnum.NoHyphenPatternTokenizer)
            {
                // Group -1 selects split mode: matches are separators, and the text between them
                // forms the tokens.
                source = new PatternTokenizer(reader, _tokenizerPattern, -1);
            }
            else if (SettingTokenizer == TokenizerEnum.StandardTokenizer)
            {
                source = new StandardTokenizer(LuceneVersion.LUCENE_48, reader);
            }
            else
            {
                // Fails for any TokenizerEnum value other than the two handled above.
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
                // The true argument matches case-insensitively. It runs before the delimiter
                // split, so hyphenated entries see the whole token.
                filterResult = new SynonymFilter(filterResult ?? source, _analyzerResourcesRepo.SynonymsHyphen, true);
            }

            if (UseWordDelimeterFilter)
            {
                // "abc-def" becomes "abc" and "def", and "c12" becomes "c" and "12". The null
                // argument leaves no words protected from splitting.
                filterResult = new WordDelimiterFilter(LuceneVersion.LUCENE_48,
                    filterResult ?? source,
                    WordDelimiterFlags.GENERATE_WORD_PARTS |
                    WordDelimiterFlags.GENERATE_NUMBER_PARTS |
                    WordDelimiterFlags.SPLIT_ON_NUMERICS,
                    null);
            }

            if (UseSynonymsWithoutHyphenFilter)
            {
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

            if (UseSlovakStemmerFilter)
            {
                if (_analyzerResourcesRepo.IgnoredFromStemmer != null)
                {
                    // Marks excluded terms as keywords so the Hunspell stemmer below skips them.
                    // With a null set, every token is stemmed.
                    filterResult = new SetKeywordMarkerFilter(filterResult ?? source, _analyzerResourcesRepo.IgnoredFromStemmer);
                }
                // Stemming follows the synonym filters, so synonyms match on surface forms and
                // injected synonyms get stemmed.
                filterResult = new HunspellStemFilter(filterResult ?? source, _hunspellDictionary);
            }

            if (UseASCIIFoldingFilter)
            {
                // Placed last, so stop words, synonyms and the dictionary all operate on text with
                // diacritics intact.
                filterResult = new UnicodeNormalizeFilter(filterResult ?? source);
                filterResult = new ASCIIFoldingFilter(filterResult ?? source);
            }

            return new TokenStreamComponents(source, filterResult ?? source);
        }

        public static ICDAnalyzer GetAnalyzer(string name, AnalyzerResourcesRepository aRep)
        {
            // Exact, case-sensitive name matching; a null name reaches the throw below.
            if (name == "icdanalyzer")
            {
                return new ICDAnalyzerSK(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymsWithHyphenFilter = true,
                    UseWordDelimeterFilter = true,
                    UseSynonymsWithoutHyphenFilter = true,
                    UseSlovakStemmerFilter = true,
                    UseASCIIFoldingFilter = true
                };
            }

            if (name == "icdanalyzerWOSynonyms")
            {
                // Unlike icdanalyzer, this preset has no ASCII folding, so diacritics stay in the
                // tokens.
                return new ICDAnalyzerSK(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true
                };
            }

            if (name == "icdanalyzer-find-broader-alternatives")
            {
                // icdanalyzer with the broader synonym map added.
                return new ICDAnalyzerSK(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymsWithHyphenFilter = true,
                    UseWordDelimeterFilter = true,
                    UseSynonymsWithoutHyphenFilter = true,
                    UseSynonymBroader = true,
                    UseSlovakStemmerFilter = true,
                    UseASCIIFoldingFilter = true
                };
            }

            throw new ArgumentException("Could not find the analyzer:" + name);
        }

    }
}
