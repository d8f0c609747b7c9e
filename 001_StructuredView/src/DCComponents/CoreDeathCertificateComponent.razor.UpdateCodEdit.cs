using DorisRuleEngine.DeathCertificate.Standard;

namespace DCComponents
{
    public partial class CoreDeathCertificateComponent
    {
    }
}
