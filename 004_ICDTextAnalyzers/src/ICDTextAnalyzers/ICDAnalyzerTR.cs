/*
 * Builds the Lucene token chain for Turkish ICD text from on/off switches, with named presets
 * chosen by GetAnalyzer. CreateComponents wraps the chosen tokenizer in each enabled filter in a
 * fixed order: Turkish-aware lowercasing, stop words, hyphen synonyms, delimiter split, further
 * synonym maps, Snowball Turkish stemming, then Unicode normalization and ASCII folding. All word
 * lists come from the repository given to the constructor.
 */
using System;
using System.IO;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Snowball;
using System.Text.RegularExpressions;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.Pattern;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Analysis.Synonym;
using Lucene.Net.Tartarus.Snowball.Ext;
using Lucene.Net.Analysis.Tr;
using Lucene.Net.Util;

namespace ICDTextAnalyzers
{
    public class ICDAnalyzerTR:ICDAnalyzer
    {
        /// <summary>
        /// Holds stop words, synonym maps and the stemmer exclusion set. It is only read here.
        /// </summary>
        private readonly AnalyzerResourcesRepository _analyzerResourcesRepo;

        /// <summary>
        /// Compiled once per instance and reused by every pattern tokenizer it creates.
        /// </summary>
        private readonly Regex _tokenizerPattern;

        public TokenizerEnum SettingTokenizer { get; set; }

        public bool UseLowerCaseFilter { get; set; }

        public bool UseStopWordsFilter { get; set; }

        public bool UseSynonymsWithHyphenFilter { get; set; }

        public bool UseWordDelimeterFilter { get; set; }

        public bool UseSynonymsWithoutHyphenFilter { get; set; }

        public bool UseTurkishStemmerFilter { get; set; }

        public bool UseASCIIFoldingFilter { get; set; }

        public bool UseSynonymBroader { get; set; }

        public bool UseSynonymExpand { get; set; }

        public ICDAnalyzerTR(AnalyzerResourcesRepository analyzerResourcesRepo)
        {
            _analyzerResourcesRepo = analyzerResourcesRepo;
            // Separators exclude the ASCII hyphen, so "a-b c" yields "a-b" and "c".
            _tokenizerPattern = new Regex("[ ,.;()—/+\\[\\]':>“”%\"<’`?‘=&\'{}#\\\\*\\$~'±„´!…¨\\|]");
        }

        /// <summary>
        /// fieldName is unused. Each enabled filter wraps filterResult ?? source, building the
        /// chain outward from the tokenizer.
        /// </summary>
        protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
        {

            Tokenizer source;

            TokenStream filterResult = null;

            if (SettingTokenizer == TokenizerEnum.NoHyphenPatternTokenizer)
            {
                // Group -1 makes regex matches the separators between tokens.
                source = new PatternTokenizer(reader, _tokenizerPattern, -1);
            }
            else if (SettingTokenizer == TokenizerEnum.StandardTokenizer)
            {
                source = new StandardTokenizer(LuceneVersion.LUCENE_48, reader);
            }
            else
            {
                // Any other TokenizerEnum value stops construction here.
                throw new Exception(NotSupportedTokenizer);
            }

            if (UseLowerCaseFilter)
            {
                filterResult = new TurkishLowerCaseFilter(filterResult ?? source);
            }

            if (UseStopWordsFilter)
            {
                filterResult = new StopFilter(LuceneVersion.LUCENE_48, filterResult ?? source, _analyzerResourcesRepo.StopWords);
            }

            if (UseSynonymsWithHyphenFilter)
            {
                // Case-insensitive and run before the delimiter split, so hyphenated entries match
                // the whole token.
                filterResult = new SynonymFilter(filterResult ?? source, _analyzerResourcesRepo.SynonymsHyphen, true);
            }

            if (UseWordDelimeterFilter)
            {
                // Splits "abc-def" into "abc" and "def" and "c12" into "c" and "12". The null
                // argument leaves no protected words.
                filterResult = new WordDelimiterFilter(LuceneVersion.LUCENE_48,
                    filterResult ?? source,
                    WordDelimiterFlags.GENERATE_WORD_PARTS |
                    WordDelimiterFlags.GENERATE_NUMBER_PARTS |
                    WordDelimiterFlags.SPLIT_ON_NUMERICS,
                    null);
            }

            if (UseSynonymsWithoutHyphenFilter)
            {
                // Matches the parts produced by the delimiter split.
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

            if (UseTurkishStemmerFilter)
            {
                if (_analyzerResourcesRepo.IgnoredFromStemmer != null)
                {
                    // Excluded terms are marked as keywords so the stemmer skips them. With a null
                    // set, everything is stemmed.
                    filterResult = new SetKeywordMarkerFilter(filterResult ?? source, _analyzerResourcesRepo.IgnoredFromStemmer);
                }
                // Follows all synonym filters, so injected synonyms are stemmed too.
                filterResult = new SnowballFilter(filterResult ?? source, new TurkishStemmer());
            }

            if (UseASCIIFoldingFilter)
            {
                // Folding comes last, so all earlier lookups see Turkish letters such as ş and ğ
                // unfolded.
                filterResult = new UnicodeNormalizeFilter(filterResult ?? source);
                filterResult = new ASCIIFoldingFilter(filterResult ?? source);
            }

            return new TokenStreamComponents(source, filterResult ?? source);
        }

        public static ICDAnalyzer GetAnalyzer(string name, AnalyzerResourcesRepository aRep)
        {
            // Exact, case-sensitive comparison; a null name reaches the throw.
            if (name == "icdanalyzer")
            {
                return new ICDAnalyzerTR(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymsWithHyphenFilter = true,
                    UseWordDelimeterFilter = true,
                    UseSynonymsWithoutHyphenFilter = true,
                    UseTurkishStemmerFilter = true,
                    UseASCIIFoldingFilter = true
                };
            }

            if (name == "icdanalyzerWOSynonyms")
            {
                // This preset has no folding, so Turkish letters stay as they are.
                return new ICDAnalyzerTR(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true
                };
            }

            if (name == "icdanalyzer-find-broader-alternatives")
            {
                // icdanalyzer with the broader synonym map added.
                return new ICDAnalyzerTR(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymsWithHyphenFilter = true,
                    UseWordDelimeterFilter = true,
                    UseSynonymsWithoutHyphenFilter = true,
                    UseSynonymBroader = true,
                    UseTurkishStemmerFilter = true,
                    UseASCIIFoldingFilter = true
                };
            }

            throw new ArgumentException("Could not find the analyzer:" + name);
        }
    }
}
