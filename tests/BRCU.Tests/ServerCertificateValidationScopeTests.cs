/*
 * Tests ServerCertificateValidationScope in two ways: by calling ValidateSSLCertificate directly
 * with two self-signed certificates and chosen policy errors, and through the callback a scope
 * puts on ServicePointManager, which must judge only the request it was made for and be removed on
 * dispose.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace IXVEVO.BRCU.Tests
{
    public class ServerCertificateValidationScopeTests
    {
        // Self-signed, made with openssl: CN=recall.vendor.example and CN=recall.other.test.
        private static readonly X509Certificate2 VendorCertificate = Load("vendor.cer");
        private static readonly X509Certificate2 OtherCertificate = Load("other.cer");

        private static X509Certificate2 Load(string name)
        {
            // The .cer files are expected in a Certificates folder copied beside the test
            // assembly.
            return new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Certificates", name));
        }

        [Fact]
        public void OnlyAVendorSubjectWithNoPolicyErrorPasses()
        {
            ServerCertificateValidationScope scope = new ServerCertificateValidationScope();

            // A null sender and a null chain are enough here, because with no policy error only
            // the subject decides.
            Assert.True(scope.ValidateSSLCertificate(null, VendorCertificate, null, SslPolicyErrors.None));
            Assert.False(scope.ValidateSSLCertificate(null, OtherCertificate, null, SslPolicyErrors.None));
            Assert.False(scope.ValidateSSLCertificate(null, VendorCertificate, null, SslPolicyErrors.RemoteCertificateNameMismatch));
        }

        [Fact]
        public void ChainErrorsPassToTheSubjectRuleOnlyWhenNoChainStatusFails()
        {
            ServerCertificateValidationScope scope = new ServerCertificateValidationScope();
            // A chain that was never built has an empty ChainStatus. Building one for a
            // self-signed certificate that is not in a trusted store gives at least one failing
            // status, as the NotEmpty check confirms.
            X509Chain unbuilt = new X509Chain();
            X509Chain untrusted = new X509Chain();
            untrusted.Build(VendorCertificate);

            Assert.True(scope.ValidateSSLCertificate(null, VendorCertificate, unbuilt, SslPolicyErrors.RemoteCertificateChainErrors));
            Assert.False(scope.ValidateSSLCertificate(null, OtherCertificate, unbuilt, SslPolicyErrors.RemoteCertificateChainErrors));
            Assert.NotEmpty(untrusted.ChainStatus);
            Assert.False(scope.ValidateSSLCertificate(null, VendorCertificate, untrusted, SslPolicyErrors.RemoteCertificateChainErrors));
        }

        [Fact]
        public void ScopeChecksOnlyItsOwnRequestUntilDisposed()
        {
            object request = new object();
            object otherRequest = new object();

            using (new ServerCertificateValidationScope(request, null))
            {
                RemoteCertificateValidationCallback callback = ServicePointManager.ServerCertificateValidationCallback;
                Assert.False(callback(request, OtherCertificate, null, SslPolicyErrors.None));
                // For a different request the callback accepts any certificate that has no policy
                // error, even the other subject, but a policy error still fails it.
                Assert.True(callback(otherRequest, OtherCertificate, null, SslPolicyErrors.None));
                Assert.False(callback(otherRequest, VendorCertificate, null, SslPolicyErrors.RemoteCertificateNameMismatch));
            }

            // This holds only if no callback was set before the scope was made.
            Assert.Null(ServicePointManager.ServerCertificateValidationCallback);
        }
    }
}
