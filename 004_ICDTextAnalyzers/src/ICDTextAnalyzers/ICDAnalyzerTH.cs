/*
 * Builds a Thai analyzer: a Thai word-segmenting tokenizer, optionally followed by stop-word
 * removal and one synonym map, with named presets in GetAnalyzer. It has no lowercasing, delimiter
 * splitting, stemming or folding step, and no tokenizer switch.
 */
using System;
using System.IO;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Th;
using Lucene.Net.Analysis.Synonym;
using Lucene.Net.Util;

namespace ICDTextAnalyzers
{
    public class ICDAnalyzerTH : ICDAnalyzer
    {
        private readonly AnalyzerResourcesRepository _analyzerResourcesRepo;

        public bool UseStopWordsFilter { get; set; }

        public bool UseSynonymsFilter { get; set; }

        public ICDAnalyzerTH(AnalyzerResourcesRepository analyzerResourcesRepo)
        {
            _analyzerResourcesRepo = analyzerResourcesRepo;
        }

        /// <summary>
        /// fieldName is ignored, so all fields share this chain.
        /// </summary>
        protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
        {
            TokenStream result = null;
            // ThaiTokenizer splits Thai text into words, which Thai writing does not separate with
            // spaces.
            ThaiTokenizer source = new ThaiTokenizer(reader);

            if (UseStopWordsFilter)
            {
                result = new StopFilter(LuceneVersion.LUCENE_48, result ?? source, _analyzerResourcesRepo.StopWords);;
            }

            if (UseSynonymsFilter)
            {
                // Uses the no-hyphen synonym map, matched case-insensitively, after stop words are
                // removed.
                result = new SynonymFilter(result ?? source, _analyzerResourcesRepo.SynonymsNoHyphen, true);
            }

            // With both filters off, result is null and the tokenizer is the whole chain.
            return new TokenStreamComponents(source, result ?? source);
        }

        public static ICDAnalyzer GetAnalyzer(string name, AnalyzerResourcesRepository aRep)
        {
            if (name == "icdanalyzer")
            {
                return new ICDAnalyzerTH(aRep)
                {
                    UseStopWordsFilter = true,
                    UseSynonymsFilter = true
                };
            }

            if (name == "icdanalyzerWOSynonyms")
            {
                return new ICDAnalyzerTH(aRep)
                {
                    UseStopWordsFilter = true
                };
            }

            // Identical to icdanalyzerWOSynonyms, because this chain has no broader synonym step.
            if (name == "icdanalyzer-find-broader-alternatives")
            {
                return new ICDAnalyzerTH(aRep)
                {
                    UseStopWordsFilter = true
                };
            }

            throw new ArgumentException("Could not find the analyzer:" + name);
        }
    }
}
