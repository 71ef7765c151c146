using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace Sellano.vAnalytics.Collector.Exchange
{
    /// <summary>
    /// Has no body, so calling it has no effect on how certificates are validated.
    /// </summary>
    public static class CertificateCallback
    {
        public static void Initialize()
        {
        }

        /// <summary>
        /// Accepts a certificate when there are no policy errors, or when the only chain problems
        /// are untrusted-root statuses on a self-signed certificate. Any policy error without the
        /// chain-error flag, such as a name mismatch alone, is rejected.
        /// </summary>
        static bool CertificateValidationCallBack(
            object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            // If the certificate is a valid, signed certificate, return true.
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
            {
                return true;
            }

            // If there are errors in the certificate chain, look at each error to determine the cause.
            if ((sslPolicyErrors & System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors) != 0)
            {
                if (chain != null && chain.ChainStatus != null)
                {
                    foreach (X509ChainStatus status in chain.ChainStatus)
                    {
                        // A certificate counts as self-signed here when its subject and issuer
                        // strings are equal.
                        if ((certificate.Subject == certificate.Issuer) &&
                           (status.Status == X509ChainStatusFlags.UntrustedRoot))
                        {
                            // Self-signed certificates with an untrusted root are valid. 
                            continue;
                        }
                        else
                        {
                            // Any other status that is not NoError rejects the whole chain at
                            // once, even after earlier statuses were skipped.
                            if (status.Status != X509ChainStatusFlags.NoError)
                            {
                                // If there are any other errors in the certificate chain, the certificate is invalid,
                                // so the method returns false.
                                return false;
                            }
                        }
                    }
                }

                // When processing reaches this line, the only errors in the certificate chain are 
                // untrusted root errors for self-signed certificates. These certificates are valid
                // for default Exchange server installations, so return true.
                return true;
            }
            else
            {
                // In all other cases, return false.
                return false;
            }
        }
    }
}
