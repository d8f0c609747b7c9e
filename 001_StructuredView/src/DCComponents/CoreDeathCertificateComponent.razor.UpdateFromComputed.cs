using DorisCommon.Lib.Converter;
using DorisRuleEngine.AdministrativeData;
using DorisRuleEngine.DeathCertificate.Standard;
using DorisRuleEngine.ReferenceData;
using DorisRuleEngine.RuleCommonAtoms.ConvertedData;
using DorisRuleEngine.RuleCommonAtoms.ReferenceData;
using Microsoft.AspNetCore.Components;

namespace DCComponents
{
    public partial class CoreDeathCertificateComponent
    {
    }
}
