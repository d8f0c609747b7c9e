using DCComponent;
using DorisLocalDb;
using DorisRuleEngine.DeathCertificate.Standard;

namespace DCComponentHost;

/// <summary>
/// English labels read from a "key=text" file; a key that is missing shows as itself.
/// </summary>
public class Labels(Dictionary<string, string> texts)
{
    public static Labels Load(string fileName) => new Labels(File.ReadAllLines(fileName)
        .Where(l => l.Contains('=') && !l.StartsWith('#'))
        .ToDictionary(l => l.Substring(0, l.IndexOf('=')).Trim(), l => l.Substring(l.IndexOf('=') + 1).Trim()));

    public string Get(string key) => texts.TryGetValue(key, out string text) ? text : key;
}

/// <summary>
/// What the components ask of their host: labels, titles and URIs from the stand-in ontology, and
/// the text-to-code, rule-engine and cod-edit runs done as DbDeathCertificateProvider does them.
/// Saving marks the shown certificate as edited and saves the database.
/// </summary>
public class HostDependency(DorisConfig.DorisConfig config, DbDeathCertificateProvider provider, Labels labels) : IDCComponentDependency
{
    public DeathCertificateEntity Certificate { get; set; }

    public string LanguageCode => config.TheLanguage.LanguageCode;

    private DorisRuleEngine.EngineSupport Support => config.TheDorisEngine.EngineSupport;

    public string GetTranslation(string key, string languageCode) => labels.Get(key);

    public Task<string> GetTitleFromCode(string code) => Task.FromResult(Support.Classification.Ontology.GetConcept(code?.Split('&', '/')[0])?.Title ?? "");

    public Task<string> GetCodeFromURI(string uri) => Task.FromResult(Support.Classification.Ontology.GetConceptFromUri(uri)?.Code);

    public Task<string> GetLinearizationURIFromCode(string code) => Task.FromResult(Support.Classification.Ontology.GetConcept(code)?.LinearizationURI);

    public void Preprocess(DeathCertificateFlat entity)
    {
        var dcs = DeathCertificateFlat.FromDeathCertificateFlat(entity, Support, false, false, false);
        config.TextToCodeConverter.AddCodeUsingTextualFields(dcs, config.TheLanguage, config.UseFreePostcoordinationMatch);
        entity.UpdateProcessedPart1andPart2(dcs);
    }

    public void Process(DeathCertificateFlat entity)
    {
        var dcs = DeathCertificateFlat.FromDeathCertificateFlat(entity, Support, true, false, false);
        config.TheDorisEngine.Compile(dcs, true, false, true);
        entity.UpdateComputedDorisValues(dcs);
    }

    public void ProcessCodEdit(DeathCertificateFlat entity)
    {
        var dcs = DeathCertificateFlat.FromDeathCertificateFlat(entity, Support, true, false, false);
        config.TheCodEditEngine.Compile(dcs, LanguageCode);
        entity.UpdateComputedCodEditValues(dcs);
    }

    public async Task OnSaving()
    {
        Certificate.Edited = true;
        Certificate.Modified = true;
        provider.EntryEdited(Certificate);
        await provider.SaveChangesAsync();
    }
}
