/*
 * Builds a French Lucene analysis chain from on/off flags. It starts with a punctuation-splitting
 * pattern tokenizer or the standard tokenizer. In a fixed order it can then add lowercasing, stop
 * words, a hyphen-aware synonym map, word-part splitting, further synonym maps, light stemming
 * with exemptions, and Unicode plus ASCII folding. Resources come from the
 * AnalyzerResourcesRepository passed to the constructor. GetAnalyzer turns three preset names into
 * flag combinations, and CreateComponents reads those flags on each build.
 */
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Fr;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.Pattern;
using Lucene.Net.Util;

namespace ICDTextAnalyzers
{
    /// <summary>
    /// Every flag starts false, so an instance made without GetAnalyzer only tokenizes until
    /// configured.
    /// </summary>
    public class ICDAnalyzerFR : ICDAnalyzer
    {
        /// <summary>
        /// Provides stop words, synonym maps and stemmer exemptions, read on each CreateComponents
        /// call.
        /// </summary>
        private readonly AnalyzerResourcesRepository _analyzerResourcesRepo;
        public TokenizerEnum SettingTokenizer { get; set; }
        public bool UseLowerCaseFilter { get; set; }
        public bool UseStopWordsFilter { get; set; }
        public bool UseSynonymsWithHyphenFilter { get; set; }
        public bool UseWordDelimeterFilter { get; set; }
        public bool UseSynonymsWithoutHyphenFilter { get; set; }
        public bool UseFrenchStemmerFilter { get; set; }
        public bool UseASCIIFoldingFilter { get; set; }
        public bool UseSynonymBroader { get; set; }
        public bool UseSynonymExpand { get; set; }


        /// <summary>
        /// Separators for the pattern tokenizer. Because the apostrophe is included, "l'os" splits
        /// into "l" and "os"; the ASCII hyphen is not, so "wi-fi" stays whole.
        /// </summary>
        private readonly System.Text.RegularExpressions.Regex _tokenizerPattern;

        public ICDAnalyzerFR(AnalyzerResourcesRepository analyzerResourcesRepo)
        {
            _analyzerResourcesRepo = analyzerResourcesRepo;
            _tokenizerPattern = new System.Text.RegularExpressions.Regex(@"[ ,.;()—/+\[\]':>“”%""<’`?‘=&'{}#\\*\$~'±„´!…¨\|]");
        }

        /// <summary>
        /// Builds the chain in a fixed order, with each stage wrapping "filter ?? source", the most
        /// recent stage or the tokenizer. fieldName is ignored. Reordering stages changes results,
        /// since synonym and stop lookups rely on lowercasing having run and on stemming not yet
        /// having run.
        /// </summary>
        protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
        {
            Tokenizer? source = null;
            TokenStream? filter = null;
            if (SettingTokenizer == TokenizerEnum.NoHyphenPatternTokenizer)
            {
                // Group -1 treats regex matches as separators and emits the text between them as
                // tokens.
                source = new PatternTokenizer(reader, _tokenizerPattern, -1);
            }
            else if (SettingTokenizer == TokenizerEnum.StandardTokenizer)
            {
                source = new Lucene.Net.Analysis.Standard.StandardTokenizer(LuceneVersion.LUCENE_48, reader);
            }
            else
            {
                // Thrown when a stream is built for a TokenizerEnum value that has no branch here.
                throw new Exception(NotSupportedTokenizer);
            }

            if (UseLowerCaseFilter)
            {
                filter = new LowerCaseFilter(LuceneVersion.LUCENE_48, filter ?? source);
            }
            if (UseStopWordsFilter)
            {
                // Stop words are compared after lowercasing.
                filter = new StopFilter(LuceneVersion.LUCENE_48, filter ?? source, _analyzerResourcesRepo.StopWords);
            }
            if (UseSynonymsWithHyphenFilter)
            {
                // The true argument ignores case. It has to run before WordDelimiterFilter removes
                // hyphens from tokens.
                filter = new Lucene.Net.Analysis.Synonym.SynonymFilter(filter ?? source, _analyzerResourcesRepo.SynonymsHyphen, true);
            }
            if (UseWordDelimeterFilter)
            {
                // Emits parts only: "j2se" becomes "j", "2", "se", and the original token is
                // dropped; null means no protected words.
                filter = new Lucene.Net.Analysis.Miscellaneous.WordDelimiterFilter(LuceneVersion.LUCENE_48, filter ?? source,
                    Lucene.Net.Analysis.Miscellaneous.WordDelimiterFlags.GENERATE_WORD_PARTS | // "Wi-Fi" => "Wi","Fi"
                    Lucene.Net.Analysis.Miscellaneous.WordDelimiterFlags.GENERATE_NUMBER_PARTS | // "500-42" => "500","42"
                    Lucene.Net.Analysis.Miscellaneous.WordDelimiterFlags.SPLIT_ON_NUMERICS, // "j2se" => "j","2","se"
                    null);
            }
            if (UseSynonymsWithoutHyphenFilter)
            {
                // Entries in this map match the already-split parts.
                filter = new Lucene.Net.Analysis.Synonym.SynonymFilter(filter ?? source, _analyzerResourcesRepo.SynonymsNoHyphen, true);
            }
            // Only the broader-alternatives preset turns on the broader synonyms.
            if (UseSynonymBroader)
            {
                filter = new Lucene.Net.Analysis.Synonym.SynonymFilter(filter ?? source, _analyzerResourcesRepo.SynonymsBroader, true);
            }
            // GetAnalyzer never sets UseSynonymExpand; only a caller that sets it gets this map.
            if (UseSynonymExpand)
            {
                filter = new Lucene.Net.Analysis.Synonym.SynonymFilter(filter ?? source, _analyzerResourcesRepo.SynonymsExpand, true);
            }
            if (UseFrenchStemmerFilter)
            {
                // A null set means no exemptions, so all tokens are stemmed.
                if (_analyzerResourcesRepo.IgnoredFromStemmer != null)
                {
                    // Keyword-marked tokens are skipped by FrenchLightStemFilter.
                    filter = new SetKeywordMarkerFilter(filter ?? source, _analyzerResourcesRepo.IgnoredFromStemmer);
                }
                // Stemming comes after the synonym maps, so synonyms are matched on full words and
                // the injected ones are stemmed.
                filter = new FrenchLightStemFilter(filter ?? source);
            }
            if (UseASCIIFoldingFilter)
            {
                // Normalization runs before folding; folding then turns "é" into "e", so accented
                // and unaccented spellings meet.
                filter = new UnicodeNormalizeFilter(filter ?? source);
                filter = new ASCIIFoldingFilter(filter ?? source);
            }

            // If no stage is enabled, the tokenizer's output is returned directly.
            return new TokenStreamComponents(source, filter ?? source);
        }

        /// <summary>
        /// Unknown names throw. The broader-alternatives preset sets the flags of "icdanalyzer"
        /// plus the broader synonyms.
        /// </summary>
        public static ICDAnalyzer GetAnalyzer(string name, AnalyzerResourcesRepository aRep)
        {
            // Case-sensitive exact comparison; each call creates a new instance.
            if (name == "icdanalyzer")
            {
                return new ICDAnalyzerFR(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymsWithHyphenFilter = true,
                    UseWordDelimeterFilter = true,
                    UseSynonymsWithoutHyphenFilter = true,
                    UseFrenchStemmerFilter = true,
                    UseASCIIFoldingFilter = true
                };
            }
            else if (name == "icdanalyzerWOSynonyms")
            {
                // No synonyms, splitting or stemming; only lowercase, stop words and folding.
                return new ICDAnalyzerFR(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseASCIIFoldingFilter = true
                };
            }
            else if (name == "icdanalyzer-find-broader-alternatives")
            {
                return new ICDAnalyzerFR(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymsWithHyphenFilter = true,
                    UseWordDelimeterFilter = true,
                    UseSynonymsWithoutHyphenFilter = true,
                    UseSynonymBroader = true,
                    UseFrenchStemmerFilter = true,
                    UseASCIIFoldingFilter = true
                };
            }
            else throw new ArgumentException("Could not find the analyzer:" + name);
        }

    }
}
