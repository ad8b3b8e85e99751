/*
 * Answers every MIP consent prompt with a rejection, whatever URL is asked.
 */
using Microsoft.InformationProtection;

namespace ValvaRo.MIP
{
    public class ConsentDelegateImplementation : IConsentDelegate
    {
        public Consent GetUserConsent(string url)
        {
            return Consent.Reject;
        }
    }
}
