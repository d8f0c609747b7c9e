/*
 * Offers subclasses an overridable hook, RenderCentralizedManyValues, that receives an array of
 * available values and may return a string; the base implementation always returns null.
 */
using System.Buffers.Text;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Text.Json;
using DorisRuleEngine.DeathCertificate.Standard;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using Radzen;
using DCComponent;
using DCComponents.DeathCertificate;

namespace DCComponents
{
    public partial class CoreDeathCertificateComponent
    {
        virtual protected string? RenderCentralizedManyValues(string[] availableValues)
        {
            return null;
        }
    }
}
