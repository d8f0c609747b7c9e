using DorisRuleEngine.DeathCertificate.CodEdit.Standard;
using DorisRuleEngine.DeathCertificate.Standard;

namespace DCComponents
{
    public partial class CoreDeathCertificateComponent
    {
    }
}
