using System.Buffers.Text;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Text.Json;
using DorisCommon.Lib.Converter;
using DorisCommon.Lib.Json;
using DorisCommon.Service.Converter.Converter.WordedEntityString;
using DorisRuleEngine.AdministrativeData;
using DorisRuleEngine.DeathCertificate.Standard;
using DorisRuleEngine.ReferenceData;
using DorisRuleEngine.RuleCommonAtoms.ConvertedData;
using DorisRuleEngine.RuleCommonAtoms.ReferenceData;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using Radzen;
using DCComponent;
using DCComponents.DeathCertificate;
using DorisCommon.Lib.Wrapper;
using DorisDumbMapperAndDocumentToCod.ElectronicCertificate;

namespace DCComponents
{
    public partial class CoreDeathCertificateComponent
    {
        /// <summary>
        /// Hook for subclasses that takes a set of available values and returns text to render, or
        /// null. The base version always returns null, which means nothing is rendered.
        /// </summary>
        virtual protected string? RenderCentralizedManyValues(string[] availableValues)
        {
            return null;
        }
    }
}
