/*
 * Adds a server certificate check to the process-wide ServicePointManager callback for the
 * lifetime of the object and removes it again on Dispose. The added callback applies
 * ValidateSSLCertificate when the sender is the given request, or to every sender when the request
 * is null. Other senders go to the callback registered before, or, if there was none, are accepted
 * only without policy errors.
 */
using System;
using System.Linq;
using System.Management;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace IXVEVO.BRCU
{
    public class ServerCertificateValidationScope : IDisposable
    {
        static ServerCertificateValidationScope()
        {
            // A zero idle time makes idle service points eligible for removal at once, so later
            // requests are less likely to reuse a connection whose certificate was checked
            // earlier.
            ServicePointManager.MaxServicePointIdleTime = 0;
        }

        private Logger _logger;
        private readonly System.Net.Security.RemoteCertificateValidationCallback _callback;

        /// <summary>
        /// This form leaves _callback null and installs nothing, so its Dispose removes nothing.
        /// </summary>
        public ServerCertificateValidationScope() { }

        public ServerCertificateValidationScope(object request, Logger logger)
        {
            _logger = logger;
            // Captured before the += below; a combined delegate returns the result of its last
            // member, so this scope's answer is the one the caller sees.
            var previous = ServicePointManager.ServerCertificateValidationCallback;
            _callback = (sender, certificate, chain, errors) =>
            {
                if (sender == request || request == null)
                {
                    return ValidateSSLCertificate(sender, certificate, chain, errors);
                }

                return previous != null ?
                    previous(sender, certificate, chain, errors) :
                    (errors == System.Net.Security.SslPolicyErrors.None);
            };
            ServicePointManager.ServerCertificateValidationCallback += _callback;
        }

        public void Dispose()
        {
            if (ServicePointManager.ServerCertificateValidationCallback != null)
            {
                ServicePointManager.ServerCertificateValidationCallback -= _callback;
            }
        }
        public bool ValidateSSLCertificate(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            try
            {
                // Passes on when there are no policy errors, or when chain errors are flagged and
                // no chain status entry reports an error; any other flagged error rejects the
                // certificate.
                if (sslPolicyErrors != System.Net.Security.SslPolicyErrors.None)
                {
                    if ((sslPolicyErrors & System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors) != 0)
                    {
                        if (chain != null && chain.ChainStatus != null)
                        {
                            foreach (X509ChainStatus status in chain.ChainStatus)
                            {
                                if (status.Status != X509ChainStatusFlags.NoError)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                    else
                    {
                        return false;
                    }
                }

                X509Certificate2 cert2 = new X509Certificate2(certificate);

                string subject = cert2.Subject;
                // Substring tests on the lowercased subject: a subject containing any of these
                // fragments anywhere is accepted, and every other subject falls through to false.
                if (subject.ToLowerInvariant().Contains("example-devices") || subject.ToLowerInvariant().Contains("example devices inc") || subject.ToLowerInvariant().Contains(".vendorcorp.example") || subject.ToLowerInvariant().Contains(".vendor.example") || subject.ToLowerInvariant().Contains(".recallprograms.example"))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                // An exception from building or reading the certificate is logged when a logger
                // was supplied, and the method then returns false.
                if (_logger != null)
                {
                    _logger.Log("ValidateSSLCertificate", ex);
                }
            }

            return false;
        }
    }
}
