using System;
using System.IO;
using System.Text.RegularExpressions;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.En;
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
    ///  The Analyzer which performs linguistic preprocessing of english texts
    /// </summary>
    public class ICDAnalyzerEN : ICDAnalyzer
    {
        /// <summary>
        /// Supplies the stop word set, the synonym maps and the stemmer exclusion set for every
        /// enabled filter.
        /// </summary>
        private readonly AnalyzerResourcesRepository _analyzerResourcesRepo;                 
        /// <summary>
        /// Splits on spaces and punctuation but not on hyphens; it includes the apostrophe, so "'s"
        /// is already split off when this tokenizer is used.
        /// </summary>
        private readonly Regex _tokenizerPattern;

        //These settings are changed by the static method GetAnalyzer so that the desired analyzers can be provided
        public TokenizerEnum SettingTokenizer { get; set; }
        /// <summary>
        /// When set, this filter always reads straight from the tokenizer, so it must stay the
        /// first filter in the chain.
        /// </summary>
        public bool UseEnglishPossesiveFilter { get; set; }
        public bool UseLowerCaseFilter { get; set; }
        public bool UseStopWordsFilter { get; set; }
        public bool UseSynonymsWithHyphenFilter { get; set; }
        public bool UseWordDelimeterFilter { get; set; }
        public bool UseSynonymsWithoutHyphenFilter { get; set; }
        /// <summary>
        /// Turns on Porter stemming, preceded by keyword marking when an exclusion set exists.
        /// </summary>
        public bool UseEnglishStemmerFilter { get; set; }
        public bool UseASCIIFoldingFilter { get; set; }
        public bool UseSynonymBroader { get; set; }
        public bool UseSynonymExpand { get; set; }

        /// <summary>
        /// The tokenizer pattern is built once per analyzer and reused for every pipeline.
        /// </summary>
        public ICDAnalyzerEN( AnalyzerResourcesRepository analyzerResourcesRepo)
        {
            _analyzerResourcesRepo = analyzerResourcesRepo;
            _tokenizerPattern = new Regex("[ ,.;()—/+\\[\\]':>“”%\"<’`?‘=&'{}#\\\\*\\$~'±„´!…¨\\|]");
        }

        /// <summary>
        /// Lucene Analyzer method
        ///     </summary>
        protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
        {
            // The tokenizer is kept apart from result so it can be handed to TokenStreamComponents
            // as the source.
            Tokenizer source;
            // Null until a filter is added; "result ?? source" chains each filter onto the
            // previous one.
            TokenStream result = null;
            //Tokenizers create a TokenStream consisting only of the tokens in there input - (source)
            if (SettingTokenizer == TokenizerEnum.NoHyphenPatternTokenizer)
                source = new PatternTokenizer(reader, _tokenizerPattern, -1);
            else if (SettingTokenizer == TokenizerEnum.StandardTokenizer)
                source = new StandardTokenizer(LuceneVersion.LUCENE_48, reader);
            else
                throw new Exception(NotSupportedTokenizer);

            //Filters then modify or add to the TokenStream before returning

            //English Possesive filter, Removes trailing 's, similar to a stopFilter, only it code wise more like a token filter
            // As it removes tokens 
            if (UseEnglishPossesiveFilter)
                result = new EnglishPossessiveFilter(LuceneVersion.LUCENE_48, source);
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
            if (UseEnglishStemmerFilter)
            {
                //Word that should not be stemmed
                if (_analyzerResourcesRepo.IgnoredFromStemmer != null)
                {
                    // Keyword-marked words pass through the Porter stemmer unchanged, so this
                    // marking must stay ahead of it.
                    result = new SetKeywordMarkerFilter(result ?? source, _analyzerResourcesRepo.IgnoredFromStemmer);
                }
                // The stemmer runs after all synonym filters, so synonyms are matched against
                // unstemmed words.
                result = new PorterStemFilter(result ?? source);
            }
            // Folding runs last, so synonym lists and the stemmer see accented forms.
            if (UseASCIIFoldingFilter)
            {
                result = new UnicodeNormalizeFilter(result ?? source);
                result = new ASCIIFoldingFilter(result ?? source);
            }

            // With every flag off, result is null here, and the tokenizer is the whole chain.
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
                return new ICDAnalyzerEN(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseEnglishPossesiveFilter = true,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymsWithHyphenFilter = true,
                    UseWordDelimeterFilter = true,
                    UseSynonymsWithoutHyphenFilter = true,
                    UseEnglishStemmerFilter = true,
                    UseASCIIFoldingFilter = true
                };
            }

            // No synonyms and no stemming, but accents are folded.
            if (name == "icdanalyzerWOSynonyms") //This analyzer is used when we need to have dirty output from input. For //ICDAnalyzerHelper.Analyze()
            {
                return new ICDAnalyzerEN(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseEnglishPossesiveFilter = true,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseASCIIFoldingFilter = true
                };
            }

            // Applies only the no-hyphen synonym list, with no hyphen list and no word splitting
            // first.
            if (name == "icdanalyzer_nodelim_synonym")
            {
                return new ICDAnalyzerEN(aRep)
                {
                    SettingTokenizer = TokenizerEnum.StandardTokenizer,
                    UseEnglishPossesiveFilter = true,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymsWithoutHyphenFilter = true,
                    UseEnglishStemmerFilter = true,
                    UseASCIIFoldingFilter = true
                };
            }

            // Applies broader synonyms after the no-hyphen list and before stemming.
            if (name == "icdanalyzer-find-broader-alternatives") //This analyzer is used to find broader synonyms
            {
                return new ICDAnalyzerEN(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseEnglishPossesiveFilter = true,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymsWithHyphenFilter = true,
                    UseWordDelimeterFilter = true,
                    UseSynonymsWithoutHyphenFilter = true,
                    UseSynonymBroader = true,
                    UseEnglishStemmerFilter = true,
                    UseASCIIFoldingFilter = true
                };
            }

            // The only preset that applies the expand synonym list; there is no stemming, so the
            // list is matched against unstemmed words.
            if (name == "icdanalyzerWOStemmer")
            {
                return new ICDAnalyzerEN(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseEnglishPossesiveFilter = true,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymExpand = true,
                    UseASCIIFoldingFilter = true
                };
            }

            // Like "icdanalyzerWOSynonyms" but with Porter stemming added.
            if (name == "icdanalyzerWOSynonymsWithStemmer")
            {
                return new ICDAnalyzerEN(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseEnglishPossesiveFilter = true,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseEnglishStemmerFilter = true,
                    UseASCIIFoldingFilter = true
                };
            }

            // Reached for any unknown name, including null.
            throw new ArgumentException("Could not find the analyzer:" + name);
        }

        /// <summary>
        /// Adds nothing beyond the base class disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
