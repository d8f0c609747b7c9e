using System;
using System.IO;
using System.Text.RegularExpressions;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Es;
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
    ///  The Analyzer which performs linguistic preprocessing of Spanish text
    /// </summary>
    public class ICDAnalyzerES : ICDAnalyzer
    {
        /// <summary>
        /// Supplies the stop word set, the synonym maps and the stemmer exclusion set for every
        /// enabled filter.
        /// </summary>
        private readonly AnalyzerResourcesRepository _analyzerResourcesRepo;
        /// <summary>
        /// Splits on spaces and punctuation but not on hyphens, so hyphenated terms stay one token.
        /// </summary>
        private readonly Regex _tokenizerPattern;

        //These settings are changed by the static method GetAnalyzer so that the desired analyzers can be provided
        public TokenizerEnum SettingTokenizer { get; set; }
        /// <summary>
        /// Each flag adds one filter; the filters run in the fixed order of CreateComponents.
        /// </summary>
        public bool UseLowerCaseFilter { get; set; }
        public bool UseStopWordsFilter { get; set; }
        public bool UseSynonymsWithHyphenFilter { get; set; }
        public bool UseWordDelimeterFilter { get; set; }
        public bool UseSynonymsWithoutHyphenFilter { get; set; }
        public bool UseSpanishStemmerFilter { get; set; }
        public bool UseASCIIFoldingFilter { get; set; }
        public bool UseSynonymBroader { get; set; }
        public bool UseSynonymExpand { get; set; }

        /// <summary>
        /// The pattern is built once here and shared by every pipeline this analyzer creates.
        /// </summary>
        public ICDAnalyzerES(AnalyzerResourcesRepository analyzerResourcesRepo)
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
            // Null until the first filter is added; each later filter wraps "result ?? source".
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
            if (UseSpanishStemmerFilter)
            {
                //Word that should not be stemmed
                if (_analyzerResourcesRepo.IgnoredFromStemmer != null)
                {
                    // Marked words keep their form through the light stemmer; this must come
                    // before it.
                    result = new SetKeywordMarkerFilter(result ?? source, _analyzerResourcesRepo.IgnoredFromStemmer);
                }
                // The light stemmer runs after the synonym filters, so the synonym lists must hold
                // unstemmed forms.
                result = new SpanishLightStemFilter(result ?? source);
            }
            // Folding happens after stemming, so the stemmer still sees accented letters.
            if (UseASCIIFoldingFilter)
            {
                result = new UnicodeNormalizeFilter(result ?? source);
                result = new ASCIIFoldingFilter(result ?? source);
            }

            // With no filter enabled, result is null here and the tokenizer is the whole chain.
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
            // The indexing preset; broader and expand synonyms stay off.
            if (name == "icdanalyzer") //This analyzer is used for indexing
            {
                return new ICDAnalyzerES(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymsWithHyphenFilter = true,
                    UseWordDelimeterFilter = true,
                    UseSynonymsWithoutHyphenFilter = true,
                    UseSpanishStemmerFilter = true,
                    UseASCIIFoldingFilter = true
                };
            }

            // No synonyms and no stemming, but accents are folded.
            if (name == "icdanalyzerWOSynonyms") //This analyzer is used when we need to have dirty output from input. For //ICDAnalyzerHelper.Analyze()
            {
                return new ICDAnalyzerES(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseASCIIFoldingFilter = true
                };
            }

            // The flags of "icdanalyzer" plus the broader synonyms.
            if (name == "icdanalyzer-find-broader-alternatives") //This analyzer is used to find broader synonyms
            {
                return new ICDAnalyzerES(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymsWithHyphenFilter = true,
                    UseWordDelimeterFilter = true,
                    UseSynonymsWithoutHyphenFilter = true,
                    UseSynonymBroader = true,
                    UseSpanishStemmerFilter = true,
                    UseASCIIFoldingFilter = true
                };
            }

            // Reached for any unknown name, including null.
            throw new ArgumentException("Could not find the analyzer:" + name);
        }
    }
}
