// Stand-in for the maker's licence component, which cannot be had here. It checks nothing and
// always refuses: no licence id is ever verified.
namespace Zalvevex.WIF
{
    public class WIFLicense
    {
        public bool VerifyLicense(string licenseId, bool showMessages)
        {
            return false;
        }
    }
}
