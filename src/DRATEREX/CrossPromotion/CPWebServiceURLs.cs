/*
 * Fixed web addresses for the newsletter signup, privacy policy and support pages, compiled into
 * callers as constants.
 */
namespace DRATEREX.CrossPromotion
{
    public class CPWebServiceURLs
    {
        public const string NewsletterURL = "https://newsletter.example/signup";
        public const string PrivacyPolicyURL = "https://studio.example/privacy/";
        public const string SupportURL = "https://support.example/hc/en-us";
    }
}
