/*
 * Builds a switchable Lucene token chain and returns named presets of it. GetAnalyzer sets the
 * tokenizer choice and the filter flags. CreateComponents turns those flags into a chain, always
 * in the same filter order, drawing stop words, synonym maps and stemmer exclusions from the
 * repository passed to the constructor. Stemming goes through the public static Stempel stemmer,
 * one object shared by all instances, which must be assigned before a chain with stemming is
 * built.
 */
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.Pattern;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Analysis.Stempel;
using Lucene.Net.Analysis.Synonym;
using Lucene.Net.Util;
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace ICDTextAnalyzers
{
    public class ICDAnalyzerPL : ICDAnalyzer
    {
        /// <summary>
        /// Provides stop words, the hyphen, no-hyphen, broader and expand synonym maps, and the
        /// optional set of terms not to stem.
        /// </summary>
        private readonly AnalyzerResourcesRepository _analyzerResourcesRepo;
        /// <summary>
        /// Token separators for the pattern tokenizer; because the plain hyphen is missing,
        /// hyphenated terms pass the tokenizer intact.
        /// </summary>
        private readonly Regex _tokenizerPattern = new Regex(@"[ ,.;()—/+\[\]':>“”%\""<’`?‘=&'{}#\\*\$~'±„´!…¨\|]");
        /// <summary>
        /// Static and shared; every StempelFilter built by any instance receives the object held
        /// here at build time.
        /// </summary>
        public static StempelStemmer _stempelStemmer;

        /// <summary>
        /// Only the pattern and standard tokenizers are accepted; any other value fails in
        /// CreateComponents.
        /// </summary>
        public TokenizerEnum SettingTokenizer { get; set; }
        public bool UseLowerCaseFilter { get; set; }
        public bool UseStopWordsFilter { get; set; }
        public bool UseSynonymsWithHyphenFilter { get; set; }
        public bool UseWordDelimeterFilter { get; set; }
        public bool UseSynonymsWithoutHyphenFilter { get; set; }
        public bool UsePolishStemmerFilter { get; set; }
        public bool UseASCIIFoldingFilter { get; set; }
        public bool UseSynonymBroader { get; set; }
        public bool UseSynonymExpand { get; set; }

        public ICDAnalyzerPL(AnalyzerResourcesRepository analyzerResourcesRepo)
        {
            _analyzerResourcesRepo = analyzerResourcesRepo;
        }

        /// <summary>
        /// Chains the filters by letting each enabled one wrap the current result, starting from
        /// the tokenizer, so the order below never changes. With "icdanalyzer", "Typu-2 cukrzyca,"
        /// becomes "typu-2" and "cukrzyca". Hyphen synonyms may match "typu-2", and the word
        /// delimiter then emits "typu" and "2".
        /// </summary>
        protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
        {
            Tokenizer source;
            TokenStream result = null;

            // Set Tokenizer
            if (SettingTokenizer == TokenizerEnum.NoHyphenPatternTokenizer)
            {
                // Group -1 treats every pattern match as a gap between tokens.
                source = new PatternTokenizer(reader, _tokenizerPattern, -1);
            }
            else if (SettingTokenizer == TokenizerEnum.StandardTokenizer)
            {
                source = new StandardTokenizer(LuceneVersion.LUCENE_48, reader);
            }
            else
            {
                // Nothing has been wrapped yet, so an unsupported setting leaves no partial chain.
                throw new Exception(NotSupportedTokenizer);
            }

            // Set Filters
            if (UseLowerCaseFilter)
            {
                // Gives every later step lower-cased input.
                result = result == null ? new LowerCaseFilter(LuceneVersion.LUCENE_48, source) : new LowerCaseFilter(LuceneVersion.LUCENE_48, result);
            }

            if (UseStopWordsFilter)
            {
                // Stop words are dropped before the synonym maps run.
                result = result == null ? new StopFilter(LuceneVersion.LUCENE_48, source, _analyzerResourcesRepo.StopWords) : new StopFilter(LuceneVersion.LUCENE_48, result, _analyzerResourcesRepo.StopWords);
            }

            if (UseSynonymsWithHyphenFilter)
            {
                // Must come before word splitting so hyphenated entries meet whole tokens; true
                // makes matching case-insensitive.
                result = result == null ? new SynonymFilter(source, _analyzerResourcesRepo.SynonymsHyphen, true) : new SynonymFilter(result, _analyzerResourcesRepo.SynonymsHyphen, true);
            }
            if (UseWordDelimeterFilter)
            {
                // Keeps only word and number parts, split at punctuation and at letter/digit
                // changes, with no original and no joined form; null means nothing is protected.
                result = result == null ? new WordDelimiterFilter(LuceneVersion.LUCENE_48, source, WordDelimiterFlags.GENERATE_WORD_PARTS | WordDelimiterFlags.GENERATE_NUMBER_PARTS | WordDelimiterFlags.SPLIT_ON_NUMERICS, null) : new WordDelimiterFilter(LuceneVersion.LUCENE_48, result, WordDelimiterFlags.GENERATE_WORD_PARTS | WordDelimiterFlags.GENERATE_NUMBER_PARTS | WordDelimiterFlags.SPLIT_ON_NUMERICS, null);
            }

            if (UseSynonymsWithoutHyphenFilter)
            {
                // Sees the split parts rather than the hyphenated originals.
                result = result == null ? new SynonymFilter(source, _analyzerResourcesRepo.SynonymsNoHyphen, true) : new SynonymFilter(result, _analyzerResourcesRepo.SynonymsNoHyphen, true);
            }

            if (UseSynonymBroader)
            {
                // Applied after both base maps, on their rewritten output.
                result = result == null ? new SynonymFilter(source, _analyzerResourcesRepo.SynonymsBroader, true) : new SynonymFilter(result, _analyzerResourcesRepo.SynonymsBroader, true);
            }

            if (UseSynonymExpand)
            {
                result = result == null ? new SynonymFilter(source, _analyzerResourcesRepo.SynonymsExpand, true) : new SynonymFilter(result, _analyzerResourcesRepo.SynonymsExpand, true);
            }

            if (UsePolishStemmerFilter)
            {
                if (_analyzerResourcesRepo.IgnoredFromStemmer != null)
                {
                    // StempelFilter leaves keyword-marked tokens as they are, so listed terms
                    // escape stemming; without a set, every token is stemmed.
                    result = result == null ? new SetKeywordMarkerFilter(source, _analyzerResourcesRepo.IgnoredFromStemmer) : new SetKeywordMarkerFilter(result, _analyzerResourcesRepo.IgnoredFromStemmer);
                }
                result = result == null ? new StempelFilter(source, _stempelStemmer) : new StempelFilter(result, _stempelStemmer);
            }

            if (UseASCIIFoldingFilter)
            {
                // Runs after stemming, so the stemmer gets the unfolded, accented forms.
                result = result == null ? new UnicodeNormalizeFilter(source) : new UnicodeNormalizeFilter(result);
                result = result == null ? new ASCIIFoldingFilter(source) : new ASCIIFoldingFilter(result);
            }

            return new TokenStreamComponents(source, result ?? source);
        }

        /// <summary>
        /// Matches three preset names exactly and case-sensitively; any other input, null included,
        /// ends in ArgumentException. UseSynonymExpand stays false in every preset.
        /// </summary>
        public static ICDAnalyzer GetAnalyzer(string name, AnalyzerResourcesRepository aRep)
        {
            if (name == "icdanalyzer")
            {
                // Everything except the broader and expand synonym maps.
                return new ICDAnalyzerPL(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymsWithHyphenFilter = true,
                    UseWordDelimeterFilter = true,
                    UseSynonymsWithoutHyphenFilter = true,
                    UsePolishStemmerFilter = true,
                    UseASCIIFoldingFilter = true
                };
            }
            else if (name == "icdanalyzerWOSynonyms")
            {
                // Only tokenizing, lowercasing and stop words; no folding, synonyms, word
                // splitting or stemming.
                return new ICDAnalyzerPL(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                };
            }
            else if (name == "icdanalyzer-find-broader-alternatives")
            {
                // The settings of "icdanalyzer" plus the broader synonyms.
                return new ICDAnalyzerPL(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymsWithHyphenFilter = true,
                    UseWordDelimeterFilter = true,
                    UseSynonymsWithoutHyphenFilter = true,
                    UseSynonymBroader = true,
                    UsePolishStemmerFilter = true,
                    UseASCIIFoldingFilter = true
                };
            }

            throw new ArgumentException("Could not find the analyzer:" + name);
        }
    }
}
