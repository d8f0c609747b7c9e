using System.Text.Json;
using DorisRuleEngine.DeathCertificate.Standard;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Newtonsoft.Json;
using Radzen;
using DCComponent;
using StructuredView;

namespace DCComponents
{
    public partial class CoreDeathCertificateComponent
    {
    }
}
