using System.Text.Json;
using DorisCommon.Lib.Converter;
using DorisCommon.Lib.Json;
using DorisCommon.Service.Converter.Converter.WordedEntityString;
using DorisRuleEngine.AdministrativeData;
using DorisRuleEngine.DeathCertificate.Standard;
using DorisRuleEngine.ReferenceData;
using DorisRuleEngine.ReferenceData.Other;
using DorisRuleEngine.RuleCommonAtoms.ConvertedData;
using DorisRuleEngine.RuleCommonAtoms.ReferenceData;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Newtonsoft.Json;
using Radzen;
using DCComponent;
using DorisCommon.Lib.Wrapper;
using DorisDumbMapperAndDocumentToCod.ElectronicCertificate;
using StructuredView;

namespace DCComponents
{
    public partial class CoreDeathCertificateComponent
    {
    }
}
