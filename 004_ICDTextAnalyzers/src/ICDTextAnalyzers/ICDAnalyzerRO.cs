/*
 * Builds the Lucene token chain for Romanian ICD text from a set of on/off switches, and offers
 * named presets of those switches. GetAnalyzer picks a preset and returns a configured instance.
 * Lucene later calls CreateComponents, which wraps the chosen tokenizer in each enabled filter in
 * a fixed order. Every stop-word, synonym and stemmer-exclusion list comes from the repository
 * passed to the constructor, so the flags only decide which of those resources are used.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Snowball;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.Pattern;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Analysis.Synonym;
using Lucene.Net.Tartarus.Snowball.Ext;
using Lucene.Net.Util;

namespace ICDTextAnalyzers
{
    public class ICDAnalyzerRO:ICDAnalyzer
    {
        /// <summary>
        /// Holds the stop words, the four synonym maps and the stemmer exclusion set. It is read on
        /// each CreateComponents call and never modified here.
        /// </summary>
        private readonly AnalyzerResourcesRepository _analyzerResourcesRepo;

        /// <summary>
        /// Built once per instance and shared by every pattern tokenizer this analyzer creates.
        /// </summary>
        private readonly Regex _tokenizerPattern;

        public TokenizerEnum SettingTokenizer { get; set; }

        public bool UseLowerCaseFilter { get; set; }

        public bool UseStopWordsFilter { get; set; }

        /// <summary>
        /// Turns on the synonym map that is matched before WordDelimiterFilter splits tokens, so
        /// its entries see whole hyphenated words.
        /// </summary>
        public bool UseSynonymsWithHyphenFilter { get; set; }

        public bool UseWordDelimeterFilter { get; set; }

        public bool UseSynonymsWithoutHyphenFilter { get; set; }

        public bool UseRomanianStemmerFilter { get; set; }

        public bool UseASCIIFoldingFilter { get; set; }

        public bool UseSynonymBroader { get; set; }

        public bool UseSynonymExpand { get; set; }

        public ICDAnalyzerRO(AnalyzerResourcesRepository analyzerResourcesRepo)
        {
            _analyzerResourcesRepo = analyzerResourcesRepo;
            // The class lists separators: space, punctuation, brackets, quotes and symbols. The
            // ASCII hyphen is not among them, so "a-b c" yields "a-b" and "c". The em dash does
            // split.
            _tokenizerPattern = new Regex("[ ,.;()—/+\\[\\]':>“”%\"<’`?‘=&\'{}#\\\\*\\$~'±„´!…¨\\|]");
        }

        /// <summary>
        /// fieldName is unused, so every field gets the same chain. Each enabled step wraps the
        /// current tail, filterResult ?? source: the first enabled filter wraps the tokenizer, and
        /// each later filter wraps the previous one.
        /// </summary>
        protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
        {

            Tokenizer source;

            TokenStream filterResult = null;

            if (SettingTokenizer == TokenizerEnum.NoHyphenPatternTokenizer)
            {
                // Group -1 puts PatternTokenizer in split mode. Regex matches are the gaps, and
                // the text between them becomes the tokens.
                source = new PatternTokenizer(reader, _tokenizerPattern, -1);
            }
            else if (SettingTokenizer == TokenizerEnum.StandardTokenizer)
            {
                source = new StandardTokenizer(LuceneVersion.LUCENE_48, reader);
            }
            else
            {
                // Any other TokenizerEnum value fails here, before any filter is built.
                throw new Exception(NotSupportedTokenizer);
            }

            if (UseLowerCaseFilter)
            {
                // Lowercasing first means the stop-word lookup that follows compares lowercase
                // forms.
                filterResult = new LowerCaseFilter(LuceneVersion.LUCENE_48, filterResult ?? source);
            }

            if (UseStopWordsFilter)
            {
                filterResult = new StopFilter(LuceneVersion.LUCENE_48, filterResult ?? source, _analyzerResourcesRepo.StopWords);
            }

            if (UseSynonymsWithHyphenFilter)
            {
                // The true argument makes matching case-insensitive. This runs before the
                // delimiter split, so hyphenated entries match the unsplit token.
                filterResult = new SynonymFilter(filterResult ?? source, _analyzerResourcesRepo.SynonymsHyphen, true);
            }

            if (UseWordDelimeterFilter)
            {
                // Splits tokens on intra-word delimiters such as the hyphen and at letter/digit
                // changes: "abc-def" gives "abc" and "def", and "c12" gives "c" and "12". The null
                // argument means no protected words.
                filterResult = new WordDelimiterFilter(LuceneVersion.LUCENE_48,
                    filterResult ?? source,
                    WordDelimiterFlags.GENERATE_WORD_PARTS | 
                    WordDelimiterFlags.GENERATE_NUMBER_PARTS | 
                    WordDelimiterFlags.SPLIT_ON_NUMERICS,
                    null);
            }

            if (UseSynonymsWithoutHyphenFilter)
            {
                // Runs on the split parts, so entries here match words that no longer carry a
                // hyphen.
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

            if (UseRomanianStemmerFilter)
            {
                // Terms in the exclusion set are marked as keywords, so the stemmer below leaves
                // them unchanged. When the set is null, the marker is skipped and every token is
                // stemmed.
                if (_analyzerResourcesRepo.IgnoredFromStemmer != null)
                {
                    filterResult = new SetKeywordMarkerFilter(filterResult ?? source, _analyzerResourcesRepo.IgnoredFromStemmer);
                }
                // Stemming follows all synonym filters. Synonyms are therefore matched on
                // unstemmed words, and the synonyms they inject are stemmed too.
                filterResult = new SnowballFilter(filterResult ?? source, new RomanianStemmer());
            }

            if (UseASCIIFoldingFilter)
            {
                // Folding runs last, so stop words, synonyms and the stemmer all see the original
                // diacritics. Those resources must keep them.
                filterResult = new UnicodeNormalizeFilter(filterResult ?? source);
                filterResult = new ASCIIFoldingFilter(filterResult ?? source);
            }

            // If every filter is off, filterResult is still null here and the tokenizer is the whole chain.
            return new TokenStreamComponents(source, filterResult ?? source);
        }

        /// <summary>
        /// Maps a profile name to a configured analyzer. An unknown name throws. Only the
        /// broader-alternatives profile enables the broader synonyms; expand synonyms never are.
        /// </summary>
        public static ICDAnalyzer GetAnalyzer(string name, AnalyzerResourcesRepository aRep)
        {
            // Names are compared with ==, which is exact and case-sensitive. A null name matches
            // nothing and reaches the final throw.
            if (name == "icdanalyzer")
            {
                return new ICDAnalyzerRO(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymsWithHyphenFilter = true,
                    UseWordDelimeterFilter = true,
                    UseSynonymsWithoutHyphenFilter = true,
                    UseRomanianStemmerFilter = true,
                    UseASCIIFoldingFilter = true
                };
            }

            // This preset keeps ASCII folding but drops synonyms, delimiter splitting and
            // stemming.
            if (name == "icdanalyzerWOSynonyms")
            {
                return new ICDAnalyzerRO(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseASCIIFoldingFilter = true
                };
            }

            // Identical to icdanalyzer, with the broader synonym map added after the no-hyphen
            // map.
            if (name == "icdanalyzer-find-broader-alternatives")
            {
                return new ICDAnalyzerRO(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymsWithHyphenFilter = true,
                    UseWordDelimeterFilter = true,
                    UseSynonymsWithoutHyphenFilter = true,
                    UseSynonymBroader = true,
                    UseRomanianStemmerFilter = true,
                    UseASCIIFoldingFilter = true
                };
            }

            throw new ArgumentException("Could not find the analyzer:" + name);
        }
    }
}
