/*
 * Builds a Persian Lucene analysis chain from on/off flags. It starts with a punctuation-splitting
 * pattern tokenizer or the standard tokenizer. In a fixed order it can then add lowercasing, stop
 * words, a hyphen-aware synonym map, word-part splitting, further synonym maps, stemming with an
 * exemption list, and Unicode plus ASCII folding. Stop words, synonym maps and exemptions come
 * from the AnalyzerResourcesRepository given to the constructor. GetAnalyzer turns three preset
 * names into flag combinations, and CreateComponents reads those flags whenever it builds a chain.
 */
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Fa;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.Pattern;
using Lucene.Net.Util;

namespace ICDTextAnalyzers
{
    /// <summary>
    /// All flags default to false, so an instance made with new rather than GetAnalyzer runs only
    /// the tokenizer until its flags are set.
    /// </summary>
    public class ICDAnalyzerFA : ICDAnalyzer
    {
        /// <summary>
        /// Holds the stop set, synonym maps and stemmer exemptions; its properties are read on
        /// every CreateComponents call.
        /// </summary>
        private readonly AnalyzerResourcesRepository _analyzerResourcesRepo;
        public TokenizerEnum SettingTokenizer { get; set; }
        public bool UseLowerCaseFilter { get; set; }
        public bool UseStopWordsFilter { get; set; }
        public bool UseSynonymsWithHyphenFilter { get; set; }
        public bool UseWordDelimeterFilter { get; set; }
        public bool UseSynonymsWithoutHyphenFilter { get; set; }
        public bool UsePersianStemmerFilter { get; set; }
        public bool UseASCIIFoldingFilter { get; set; }
        public bool UseSynonymBroader { get; set; }
        public bool UseSynonymExpand { get; set; }


        /// <summary>
        /// Separator set for PatternTokenizer: space plus punctuation marks. The ASCII hyphen is
        /// not in it, so "wi-fi" survives as one token for the hyphen synonym map and is split only
        /// later by WordDelimiterFilter.
        /// </summary>
        private readonly System.Text.RegularExpressions.Regex _tokenizerPattern;

        public ICDAnalyzerFA(AnalyzerResourcesRepository analyzerResourcesRepo)
        {
            _analyzerResourcesRepo = analyzerResourcesRepo;
            _tokenizerPattern = new System.Text.RegularExpressions.Regex(@"[ ,.;()—/+\[\]':>“”%""<’`?‘=&'{}#\\*\$~'±„´!…¨\|]");
        }

        /// <summary>
        /// Each enabled stage wraps the one before it; "filter ?? source" picks the previous stage,
        /// or the tokenizer when no stage is enabled yet. fieldName is not read, so every field
        /// gets the same chain. Reordering stages changes matches; for example, stop words and
        /// synonyms see lowercased text only because lowercasing comes first.
        /// </summary>
        protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
        {
            Tokenizer? source = null;
            TokenStream? filter = null;
            if (SettingTokenizer == TokenizerEnum.NoHyphenPatternTokenizer)
            {
                // Group -1 puts PatternTokenizer in split mode: the regex matches separators and
                // the text between them becomes tokens, so "Fracture (femur)" yields "Fracture"
                // and "femur".
                source = new PatternTokenizer(reader, _tokenizerPattern, -1);
            } 
            else if (SettingTokenizer == TokenizerEnum.StandardTokenizer)
            {
                source = new Lucene.Net.Analysis.Standard.StandardTokenizer(LuceneVersion.LUCENE_48, reader);
            }
            else
            {
                // An unhandled enum value fails here, when a token stream is built, not when the
                // analyzer is constructed.
                throw new Exception(NotSupportedTokenizer);
            }
                
            if (UseLowerCaseFilter)
            {
                filter = new LowerCaseFilter(LuceneVersion.LUCENE_48, filter ?? source);
            }
            if (UseStopWordsFilter)
            {
                // Runs after lowercasing, so "The" reaches the stop set as "the".
                filter = new StopFilter(LuceneVersion.LUCENE_48, filter ?? source, _analyzerResourcesRepo.StopWords);
            }
            if (UseSynonymsWithHyphenFilter)
            {
                // The final true makes matching case-insensitive. Running before
                // WordDelimiterFilter lets entries that contain a hyphen match the still-unsplit
                // token.
                filter = new Lucene.Net.Analysis.Synonym.SynonymFilter(filter ?? source, _analyzerResourcesRepo.SynonymsHyphen, true);
            }
            if (UseWordDelimeterFilter)
            {
                // Without PRESERVE_ORIGINAL or a CATENATE flag, "wi-fi" is replaced by "wi" and
                // "fi" only; null means no protected words.
                filter = new Lucene.Net.Analysis.Miscellaneous.WordDelimiterFilter(LuceneVersion.LUCENE_48, filter ?? source, 
                    Lucene.Net.Analysis.Miscellaneous.WordDelimiterFlags.GENERATE_WORD_PARTS | // "Wi-Fi" => "Wi","Fi"
                    Lucene.Net.Analysis.Miscellaneous.WordDelimiterFlags.GENERATE_NUMBER_PARTS | // "500-42" => "500","42"
                    Lucene.Net.Analysis.Miscellaneous.WordDelimiterFlags.SPLIT_ON_NUMERICS, // "j2se" => "j","2","se"
                    null);
            }
            if (UseSynonymsWithoutHyphenFilter)
            {
                // Sees the split parts, so its entries match hyphen-free sequences such as "wi
                // fi".
                filter = new Lucene.Net.Analysis.Synonym.SynonymFilter(filter ?? source, _analyzerResourcesRepo.SynonymsNoHyphen, true);
            }
            // Only the broader-alternatives preset turns on the broader synonyms; the expand
            // synonyms are only used when a caller sets them.
            if (UseSynonymBroader)
            {
                // Receives the synonyms injected by earlier maps as well as the original tokens.
                filter = new Lucene.Net.Analysis.Synonym.SynonymFilter(filter ?? source, _analyzerResourcesRepo.SynonymsBroader, true);
            }
            if (UseSynonymExpand)
            {
                filter = new Lucene.Net.Analysis.Synonym.SynonymFilter(filter ?? source, _analyzerResourcesRepo.SynonymsExpand, true);
            }
            if (UsePersianStemmerFilter)
            {
                // With no exemption set, nothing is marked and every token is stemmed.
                if (_analyzerResourcesRepo.IgnoredFromStemmer != null)
                {
                    // Marks listed tokens as keywords, which PersianStemFilter leaves unchanged;
                    // the marking has to happen before the stemmer.
                    filter = new SetKeywordMarkerFilter(filter ?? source, _analyzerResourcesRepo.IgnoredFromStemmer);
                }
                // Stemming follows all synonym maps, so entries match unstemmed words and injected
                // synonyms are stemmed like any other token.
                filter = new PersianStemFilter(filter ?? source);
            }
            if (UseASCIIFoldingFilter)
            {
                // Normalization runs first; the folding filter then maps letters that have an
                // ASCII equivalent (for example "é" to "e") and passes other characters through
                // unchanged.
                filter = new UnicodeNormalizeFilter(filter ?? source);
                filter = new ASCIIFoldingFilter(filter ?? source);
            }

            // With no flag set, the tokenizer is both the source and the output.
            return new TokenStreamComponents(source, filter ?? source);
        }

        /// <summary>
        /// Unknown names throw rather than fall back to a default. The broader-alternatives preset
        /// sets the flags of "icdanalyzer" plus the broader synonyms.
        /// </summary>
        public static ICDAnalyzer GetAnalyzer(string name, AnalyzerResourcesRepository aRep)
        {
            // Names are compared with exact, case-sensitive string equality; each call returns a
            // new instance sharing the given repository.
            if (name == "icdanalyzer")
            {
                // Full chain: every stage except the broader and expand synonym maps.
                return new ICDAnalyzerFA(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymsWithHyphenFilter = true,
                    UseWordDelimeterFilter = true,
                    UseSynonymsWithoutHyphenFilter = true,
                    UsePersianStemmerFilter = true,
                    UseASCIIFoldingFilter = true
                };
            } 
            else if (name == "icdanalyzerWOSynonyms")
            {
                // No synonyms, word splitting or stemming, so "wi-fi" stays one token and
                // inflected forms are not merged.
                return new ICDAnalyzerFA(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseASCIIFoldingFilter = true
                };
            }
            else if (name == "icdanalyzer-find-broader-alternatives")
            {
                return new ICDAnalyzerFA(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymsWithHyphenFilter = true,
                    UseWordDelimeterFilter = true,
                    UseSynonymsWithoutHyphenFilter = true,
                    UseSynonymBroader = true,
                    UsePersianStemmerFilter = true,
                    UseASCIIFoldingFilter = true
                };
            }
            else throw new ArgumentException("Could not find the analyzer:" + name);
        }

    }
}
