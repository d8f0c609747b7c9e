using DorisRuleEngine.DeathCertificate.Standard;
using Microsoft.AspNetCore.Components;

namespace DCComponents
{
    public partial class CoreDeathCertificateComponent
    {
    }
}
