/*
 * Builds a minimal Lucene token chain: a standard tokenizer, optional lowercasing and optional
 * stop-word removal. It accepts several preset names, and every accepted name yields the same
 * configuration, so callers using any of these names get the same plain chain.
 */
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Util;
using System;
using System.IO;

namespace ICDTextAnalyzers
{
    public class ICDAnalyzerLA : ICDAnalyzer
    {
        /// <summary>
        /// Only the stop-word set is read from it; no synonym or stemmer resources are used.
        /// </summary>
        private readonly AnalyzerResourcesRepository _analyzerResourcesRepo;

        /// <summary>
        /// Only StandardTokenizer is supported; NoHyphenPatternTokenizer or any other value makes
        /// CreateComponents throw.
        /// </summary>
        public TokenizerEnum SettingTokenizer { get; set; }
        public bool UseLowerCaseFilter { get; set; }
        public bool UseStopWordsFilter { get; set; }

        public ICDAnalyzerLA(AnalyzerResourcesRepository analyzerResourcesRepo)
        {
            _analyzerResourcesRepo = analyzerResourcesRepo;
        }

        /// <summary>
        /// Lowercasing wraps the tokenizer before stop-word removal, so stop words are compared
        /// against lower-cased tokens. With neither flag set, the tokenizer alone is returned as
        /// the chain.
        /// </summary>
        protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
        {
            Tokenizer source;
            TokenStream result = null;

            // Set Tokenizer
            if (SettingTokenizer == TokenizerEnum.StandardTokenizer)
            {
                source = new StandardTokenizer(LuceneVersion.LUCENE_48, reader);
            }
            else
            {
                // Thrown before any filter exists, so no partial chain is returned.
                throw new Exception(NotSupportedTokenizer);
            }

            // Set Filters
            if (UseLowerCaseFilter)
            {
                result = result == null ? new LowerCaseFilter(LuceneVersion.LUCENE_48, source) : new LowerCaseFilter(LuceneVersion.LUCENE_48, result);
            }

            if (UseStopWordsFilter)
            {
                result = result == null ? new StopFilter(LuceneVersion.LUCENE_48, source, _analyzerResourcesRepo.StopWords) : new StopFilter(LuceneVersion.LUCENE_48, result, _analyzerResourcesRepo.StopWords);
            }
            return new TokenStreamComponents(source, result ?? source);
        }

        /// <summary>
        /// All six accepted names return the same setup: standard tokenizer plus the lowercase and
        /// stop-word filters. Names are matched exactly and case-sensitively, and any other name,
        /// null included, reaches the ArgumentException.
        /// </summary>
        public static ICDAnalyzer GetAnalyzer(string name, AnalyzerResourcesRepository aRep)
        {
            if (name == "icdanalyzer")
            {
                return new ICDAnalyzerLA(aRep)
                {
                    SettingTokenizer = TokenizerEnum.StandardTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true
                };
            }
            else if (name == "icdanalyzerWOSynonyms")
            {
                return new ICDAnalyzerLA(aRep)
                {
                    SettingTokenizer = TokenizerEnum.StandardTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true
                };
            }
            else if (name == "icdanalyzer_nodelim_synonym")
            {
                return new ICDAnalyzerLA(aRep)
                {
                    SettingTokenizer = TokenizerEnum.StandardTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true
                };
            }
            else if (name == "icdanalyzer-find-broader-alternatives")
            {
                return new ICDAnalyzerLA(aRep)
                {
                    SettingTokenizer = TokenizerEnum.StandardTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true
                };
            }
            else if (name == "icdanalyzerWOStemmer")
            {
                return new ICDAnalyzerLA(aRep)
                {
                    SettingTokenizer = TokenizerEnum.StandardTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true
                };
            }
            else if (name == "icdanalyzerWOSynonymsWithStemmer")
            {
                return new ICDAnalyzerLA(aRep)
                {
                    SettingTokenizer = TokenizerEnum.StandardTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true
                };
            }                    

            throw new ArgumentException("Could not find the analyzer:" + name);
        }

        /// <summary>
        /// Only forwards to the base class; the repository given to the constructor is not disposed
        /// here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
