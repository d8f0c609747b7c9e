using System;
using System.IO;
using System.Text.RegularExpressions;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Cz;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.Pattern;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Analysis.Synonym;
using Lucene.Net.Analysis.Util;
using Lucene.Net.Util;
using StopFilter = Lucene.Net.Analysis.Core.StopFilter;
using LowerCaseFilter = Lucene.Net.Analysis.Core.LowerCaseFilter;

namespace ICDTextAnalyzers
{
    /// <summary>
    ///     The Analyzer which performs linguistic preprocessing of czech text
    /// </summary>
    public class ICDAnalyzerCS : ICDAnalyzer
    {
        /// <summary>
        /// Supplies the stop word set, the synonym maps and the stemmer exclusion set; every
        /// enabled filter reads from it when a pipeline is built.
        /// </summary>
        private readonly AnalyzerResourcesRepository _analyzerResourcesRepo;
        /// <summary>
        /// Splits on spaces and punctuation but not on hyphens, so hyphenated terms stay whole; the
        /// -1 group argument makes the matches separators.
        /// </summary>
        private readonly Regex _tokenizerPattern;

        //These settings are changed by the static method GetAnalyzer so that the desired analyzers can be provided
        public TokenizerEnum SettingTokenizer { get; set; }
        /// <summary>
        /// Each flag adds one filter; the filters always run in the fixed order of
        /// CreateComponents, whatever order the flags are set in.
        /// </summary>
        public bool UseLowerCaseFilter { get; set; }
        public bool UseStopWordsFilter { get; set; }
        public bool UseSynonymsWithHyphenFilter { get; set; }
        public bool UseWordDelimeterFilter { get; set; }
        public bool UseSynonymsWithoutHyphenFilter { get; set; }
        public bool UseCzechStemmerFilter { get; set; }
        public bool UseASCIIFoldingFilter { get; set; }
        public bool UseSynonymBroader { get; set; }

        public bool UseSynonymExpand { get; set; }

        /// <summary>
        /// The repository is stored as given; a preset that enables a filter needs the matching
        /// resource present when the pipeline is built.
        /// </summary>
        public ICDAnalyzerCS(AnalyzerResourcesRepository analyzerResourcesRepo)
        {
            _analyzerResourcesRepo = analyzerResourcesRepo;
            _tokenizerPattern = new Regex("[ ,.;()—/+\\[\\]':>“”%\"<’`?‘=&'{}#\\\\*\\$~'±„´!…¨\\|]");
        }

        /// <summary>
        /// Lucene Analyzer method
        ///     </summary>
        protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
        {
            Tokenizer source;
            // Stays null until the first enabled filter, and each "result ?? source" chains onto
            // the previous filter or, if none, onto the tokenizer.
            TokenStream result = null;
            //Tokenizers create a TokenStream consisting only of the tokens in there input - (source)
            if (SettingTokenizer == TokenizerEnum.NoHyphenPatternTokenizer)
                source = new PatternTokenizer(reader, _tokenizerPattern, -1);
            else if (SettingTokenizer == TokenizerEnum.StandardTokenizer)
                source = new StandardTokenizer(LuceneVersion.LUCENE_48, reader);
            else
                throw new Exception(NotSupportedTokenizer);

            //Filters then modify or add to the TokenStream before returning

            //LowerCaseFilter: Normalizes token text to lower case.
            if (UseLowerCaseFilter)
                result = new LowerCaseFilter(LuceneVersion.LUCENE_48, result ?? source);
            //StopFilter These are words that are very common in text but dont add any functional meaning and are therefore removed from the stream
            if (UseStopWordsFilter)
                result = new StopFilter(LuceneVersion.LUCENE_48, result ?? source, _analyzerResourcesRepo.StopWords);
            //Apply synonym replacement with the hyphen list
            if (UseSynonymsWithHyphenFilter)
                result = new SynonymFilter(result ?? source, _analyzerResourcesRepo.SynonymsHyphen, true);
            //The Word delimeter filter works on the source terms looking for things like hyphens and numerics
            if (UseWordDelimeterFilter)
                result = new WordDelimiterFilter(LuceneVersion.LUCENE_48, result ?? source,
                    WordDelimiterFlags.GENERATE_WORD_PARTS | WordDelimiterFlags.GENERATE_NUMBER_PARTS |
                    WordDelimiterFlags.SPLIT_ON_NUMERICS, null);
            //With the synonyms output from the previous word delimiter filter we now add synonyms without the hyphen
            if (UseSynonymsWithoutHyphenFilter)
                result = new SynonymFilter(result ?? source, _analyzerResourcesRepo.SynonymsNoHyphen, true);
            //Apply the broader synonyms
            if (UseSynonymBroader)
                result = new SynonymFilter(result ?? source, _analyzerResourcesRepo.SynonymsBroader, true);
            //Apply the expand synonyms, which are only for cz synonyms. The other languages have in list only broader synonyms.
            if (UseSynonymExpand)
                result = new SynonymFilter(result ?? source, _analyzerResourcesRepo.SynonymsExpand, true);
            //Finally the tokens are stemmed so that the different forms of the words are normalized
            if (UseCzechStemmerFilter)
            {
                //Word that should not be stemmed
                if (_analyzerResourcesRepo.IgnoredFromStemmer != null)
                {
                    // Marks the listed words as keywords so the stemmer below leaves them
                    // unchanged; it must come before the stemmer to have any effect.
                    result = new SetKeywordMarkerFilter(result ?? source, _analyzerResourcesRepo.IgnoredFromStemmer);
                }

                // Stemming runs after all synonym filters, so the synonym lists are matched
                // against unstemmed words.
                result = new CzechStemFilter(result ?? source);
            }

            if (UseASCIIFoldingFilter)
            {
                // Unicode normalization runs before ASCII folding so that both composed and
                // decomposed accented letters fold to the same plain form.
                result = new UnicodeNormalizeFilter(result ?? source);
                result = new ASCIIFoldingFilter(result ?? source);
            }

            // If no filter flag is set, result is still null here and the tokenizer is the whole
            // chain.
            return new TokenStreamComponents(source, result ?? source);
        }

        /// <summary>
        /// Provides selectable analyzers with default settings.
        /// </summary>
        /// <param name="name">name of the analyzer</param>
        /// <param name="aRep">Analyzer Resource Repository</param>
        /// <returns>ICD analyzer</returns>
        public static ICDAnalyzer GetAnalyzer(String name, AnalyzerResourcesRepository aRep)
        {
            // Names are matched exactly and are case sensitive; an unknown name reaches the
            // ArgumentException at the end.
            if (name == "icdanalyzer") //This analyzer is used for indexing
            {
                // Broader and expand synonyms stay off in this preset, so only the hyphen and
                // no-hyphen lists are applied.
                return new ICDAnalyzerCS(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymsWithHyphenFilter = true,
                    UseWordDelimeterFilter = true,
                    UseSynonymsWithoutHyphenFilter = true,
                    UseCzechStemmerFilter = true,
                    UseASCIIFoldingFilter = true
                };
            }

            // Only tokenizing, lowercasing and stop word removal: no synonyms, stemming or accent
            // folding, so accents stay in the output.
            if (name == "icdanalyzerWOSynonyms") //This analyzer is used when we need to have dirty output from input. For //ICDAnalyzerHelper.Analyze()
            {
                return new ICDAnalyzerCS(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true
                };
            }

            // The flags of "icdanalyzer" plus the broader synonyms.
            if (name == "icdanalyzer-find-broader-alternatives") //This analyzer is used to find broader synonyms
            {
                return new ICDAnalyzerCS(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymsWithHyphenFilter = true,
                    UseWordDelimeterFilter = true,
                    UseSynonymsWithoutHyphenFilter = true,
                    UseSynonymBroader = true,
                    UseCzechStemmerFilter = true,
                    UseASCIIFoldingFilter = true
                };
            }

            // Every preset name not listed above ends here, including null.
            throw new ArgumentException("Could not find the analyzer:" + name);
        }
    }
}
