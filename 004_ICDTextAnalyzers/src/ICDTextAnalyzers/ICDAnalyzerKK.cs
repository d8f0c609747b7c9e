/*
 * Builds a Lucene token chain whose steps are switched on by boolean properties, and returns
 * preset configurations of it by name. GetAnalyzer creates an instance and sets its flags. When
 * Lucene asks for components, CreateComponents builds the tokenizer chosen by SettingTokenizer and
 * wraps it in each enabled filter, always in the same order. The stop words, synonym maps and
 * stemmer exclusions come from the repository given to the constructor. The Hunspell stemming step
 * uses the public static dictionary, which all instances share and which must be assigned before
 * any chain with stemming is built.
 */
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Hunspell;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.Pattern;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Analysis.Synonym;
using Lucene.Net.Util;
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace ICDTextAnalyzers
{
    public class ICDAnalyzerKK : ICDAnalyzer
    {
        /// <summary>
        /// Source of the stop words, the four synonym maps and the set of terms kept from stemming;
        /// it is read each time CreateComponents builds a chain.
        /// </summary>
        private readonly AnalyzerResourcesRepository _analyzerResourcesRepo;
        /// <summary>
        /// Split pattern for the pattern tokenizer: each listed punctuation mark or space ends a
        /// token. The plain hyphen is not in the class, so "covid-19" survives tokenizing as one
        /// token and can still match hyphenated synonym entries.
        /// </summary>
        private readonly Regex _tokenizerPattern = new Regex(@"[ ,.;()—/+\[\]':>“”%\""<’`?‘=&'{}#\\*\$~'±„´!…¨\|]");
        /// <summary>
        /// Static, so one dictionary serves every instance; HunspellStemFilter receives whatever
        /// the field holds at the moment the chain is built.
        /// </summary>
        public static Dictionary _hunspellDictionary;

        /// <summary>
        /// Only NoHyphenPatternTokenizer and StandardTokenizer are handled; any other value makes
        /// CreateComponents throw.
        /// </summary>
        public TokenizerEnum SettingTokenizer { get; set; }
        public bool UseLowerCaseFilter { get; set; }
        public bool UseStopWordsFilter { get; set; }
        public bool UseSynonymsWithHyphenFilter { get; set; }
        public bool UseWordDelimeterFilter { get; set; }
        public bool UseSynonymsWithoutHyphenFilter { get; set; }
        public bool UseKazakhStemmerFilter { get; set; }
        public bool UseASCIIFoldingFilter { get; set; }
        public bool UseSynonymBroader { get; set; }
        public bool UseSynonymExpand { get; set; }

        public ICDAnalyzerKK(AnalyzerResourcesRepository analyzerResourcesRepo)
        {
            _analyzerResourcesRepo = analyzerResourcesRepo;
        }

        /// <summary>
        /// Threads result through each enabled filter: the first enabled filter wraps the
        /// tokenizer, and every later one wraps the previous filter. Because the checks run in a
        /// fixed sequence, the flags choose which filters run but never their order. For example,
        /// "icdanalyzer" on "Covid-19 Pneumonia," gives the tokens "Covid-19" and "Pneumonia",
        /// which are then lowercased and stop-filtered. The hyphen synonyms see "covid-19" whole,
        /// and the word delimiter then splits it into "covid" and "19" for the remaining steps.
        /// </summary>
        protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
        {
            Tokenizer source;
            TokenStream result = null;

            // Set Tokenizer
            if (SettingTokenizer == TokenizerEnum.NoHyphenPatternTokenizer)
            {
                // Group -1 makes the tokenizer split on matches of the pattern instead of
                // returning the matches as tokens.
                source = new PatternTokenizer(reader, _tokenizerPattern, -1);
            }
            else if (SettingTokenizer == TokenizerEnum.StandardTokenizer)
            {
                source = new StandardTokenizer(LuceneVersion.LUCENE_48, reader);
            }
            else
            {
                // Thrown before any filter is created, so an unsupported setting never yields a
                // partial chain.
                throw new Exception(NotSupportedTokenizer);
            }

            // Set Filters
            if (UseLowerCaseFilter)
            {
                // Lowercasing first means every later step compares lower-cased text.
                result = result == null ? new LowerCaseFilter(LuceneVersion.LUCENE_48, source) : new LowerCaseFilter(LuceneVersion.LUCENE_48, result);
            }

            if (UseStopWordsFilter)
            {
                // Stop words are removed before any synonym step sees the stream.
                result = result == null ? new StopFilter(LuceneVersion.LUCENE_48, source, _analyzerResourcesRepo.StopWords) : new StopFilter(LuceneVersion.LUCENE_48, result, _analyzerResourcesRepo.StopWords);
            }

            if (UseSynonymsWithHyphenFilter)
            {
                // Runs before the word delimiter so entries written with a hyphen can match whole
                // tokens; the third argument makes matching ignore case.
                result = result == null ? new SynonymFilter(source, _analyzerResourcesRepo.SynonymsHyphen, true) : new SynonymFilter(result, _analyzerResourcesRepo.SynonymsHyphen, true);
            }

            if (UseWordDelimeterFilter)
            {
                // Splits tokens at non-alphanumeric characters and at letter/digit boundaries,
                // emitting only word and number parts: "covid-19" becomes "covid" and "19", and
                // "b12" becomes "b" and "12". No flag keeps the original token or joins the parts,
                // and the null argument leaves no protected words.
                result = result == null ? new WordDelimiterFilter(LuceneVersion.LUCENE_48, source, WordDelimiterFlags.GENERATE_WORD_PARTS | WordDelimiterFlags.GENERATE_NUMBER_PARTS | WordDelimiterFlags.SPLIT_ON_NUMERICS, null) : new WordDelimiterFilter(LuceneVersion.LUCENE_48, result, WordDelimiterFlags.GENERATE_WORD_PARTS | WordDelimiterFlags.GENERATE_NUMBER_PARTS | WordDelimiterFlags.SPLIT_ON_NUMERICS, null);
            }

            if (UseSynonymsWithoutHyphenFilter)
            {
                // Applied after splitting, so it matches against the separate parts the word
                // delimiter produced.
                result = result == null ? new SynonymFilter(source, _analyzerResourcesRepo.SynonymsNoHyphen, true) : new SynonymFilter(result, _analyzerResourcesRepo.SynonymsNoHyphen, true);
            }

            if (UseSynonymBroader)
            {
                // The broader and expand maps come after the two base maps, so their rules see the
                // stream those maps have already rewritten.
                result = result == null ? new SynonymFilter(source, _analyzerResourcesRepo.SynonymsBroader, true) : new SynonymFilter(result, _analyzerResourcesRepo.SynonymsBroader, true);
            }

            if (UseSynonymExpand)
            {
                result = result == null ? new SynonymFilter(source, _analyzerResourcesRepo.SynonymsExpand, true) : new SynonymFilter(result, _analyzerResourcesRepo.SynonymsExpand, true);
            }

            if (UseKazakhStemmerFilter)
            {
                // Keyword marking has to sit directly in front of the stemmer, which leaves tokens
                // flagged as keywords unchanged; when the set is null, every token reaches the
                // stemmer.
                if (_analyzerResourcesRepo.IgnoredFromStemmer != null)
                {
                    result = result == null ? new SetKeywordMarkerFilter(source, _analyzerResourcesRepo.IgnoredFromStemmer) : new SetKeywordMarkerFilter(result, _analyzerResourcesRepo.IgnoredFromStemmer);
                }
                result = result == null ? new HunspellStemFilter(source, _hunspellDictionary) : new HunspellStemFilter(result, _hunspellDictionary);
            }

            if (UseASCIIFoldingFilter)
            {
                // Folding runs last, so synonym lookup and stemming see accented characters
                // unchanged; here no UnicodeNormalizeFilter is placed in front of it.
                result = result == null ? new ASCIIFoldingFilter(source) : new ASCIIFoldingFilter(result);
            }

            // If no filter is enabled, result is still null here and the tokenizer is the whole chain.
            return new TokenStreamComponents(source, result ?? source);
        }

        /// <summary>
        /// Maps a preset name to a configured instance. Names are matched exactly and
        /// case-sensitively, and any other name, including null, falls through to the
        /// ArgumentException. Flags that a preset does not set stay false, so UseSynonymExpand is
        /// on in none of the presets here.
        /// </summary>
        public static ICDAnalyzer GetAnalyzer(string name, AnalyzerResourcesRepository aRep)
        {
            if (name == "icdanalyzer")
            {
                // Full chain: pattern tokenizer, lowercasing, stop words, both base synonym maps
                // around the word delimiter, stemming and folding.
                return new ICDAnalyzerKK(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymsWithHyphenFilter = true,
                    UseWordDelimeterFilter = true,
                    UseSynonymsWithoutHyphenFilter = true,
                    UseKazakhStemmerFilter = true,
                    UseASCIIFoldingFilter = true
                };
            }
            else if (name == "icdanalyzerWOSynonyms")
            {
                // Only tokenizing, lowercasing and stop-word removal: no synonyms, word splitting,
                // stemming or folding.
                return new ICDAnalyzerKK(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                };
            }
            else if (name == "icdanalyzer-find-broader-alternatives")
            {
                // The settings of "icdanalyzer" plus the broader synonyms; the expand synonyms stay
                // off.
                return new ICDAnalyzerKK(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymsWithHyphenFilter = true,
                    UseWordDelimeterFilter = true,
                    UseSynonymsWithoutHyphenFilter = true,
                    UseSynonymBroader = true,
                    UseKazakhStemmerFilter = true,
                    UseASCIIFoldingFilter = true
                };
            }        

            throw new ArgumentException("Could not find the analyzer:" + name);
        }
    }
}
