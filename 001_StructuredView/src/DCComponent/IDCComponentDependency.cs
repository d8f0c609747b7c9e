/*
 * Declares the services the component relies on: saving, translation, lookups between codes,
 * titles and URIs, and three processing steps over a flat death certificate entity.
 */
using DorisRuleEngine.DeathCertificate.Standard;

namespace DCComponent;

public interface IDCComponentDependency 
{
    Task OnSaving();
    string GetTranslation(string key, string languageCode);

    Task<string> GetTitleFromCode(string code);

    Task<string> GetCodeFromURI(string uri);

    Task<string> GetLinearizationURIFromCode(string code);

    void Preprocess(DeathCertificateFlat entity);
    void Process(DeathCertificateFlat entity);
    void ProcessCodEdit(DeathCertificateFlat entity);

    string LanguageCode { get; }
}
