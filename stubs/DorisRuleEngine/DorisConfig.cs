// Stand-in for the configuration of the rule-engine library (namespace DorisConfig, not served
// here): the engines, the text-to-code converter and the settings that DbDeathCertificateProvider
// reads.
using DorisRuleEngine;
using DorisRuleEngine.CodEditEngine;
using DorisRuleEngine.DeathCertificate.Doris;
using DorisRuleEngine.TextToCode;
using OCT.Base;

namespace DorisConfig
{
    public interface IDorisConfig
    {
        Language TheLanguage { get; }
        string ICDVersion { get; }
        bool IsSupportedICDLanguage { get; }
        bool UseFreePostcoordinationMatch { get; }
        string DefaultDatasetFolder { get; }
        DorisEngine TheDorisEngine { get; }
        CodEditProcessor TheCodEditEngine { get; }
        TextToCodeConverter TextToCodeConverter { get; }
    }

    public class DorisConfig : IDorisConfig
    {
        public Language TheLanguage { get; set; } = Language.EN;
        public string ICDVersion { get; set; } = "ICD-11 2024-01";

        /// <summary>
        /// The stand-in ontology has English titles only.
        /// </summary>
        public bool IsSupportedICDLanguage => TheLanguage.LanguageCode == "en";
        public bool UseFreePostcoordinationMatch { get; set; }
        public string DefaultDatasetFolder { get; set; }
        public DorisEngine TheDorisEngine { get; }
        public CodEditProcessor TheCodEditEngine { get; } = new CodEditProcessor();
        public TextToCodeConverter TextToCodeConverter { get; }

        /// <summary>
        /// analyzerConfFolder: the text analyzers' conf folder (one subfolder per language code).
        /// </summary>
        public DorisConfig(string defaultDatasetFolder, string analyzerConfFolder)
        {
            DefaultDatasetFolder = defaultDatasetFolder;
            var support = new EngineSupport { Classification = new Classification { Ontology = Ontology.Load() } };
            TheDorisEngine = new DorisEngine { EngineSupport = support };
            TextToCodeConverter = new TextToCodeConverter(support.Classification.Ontology, analyzerConfFolder);
        }
    }
}
