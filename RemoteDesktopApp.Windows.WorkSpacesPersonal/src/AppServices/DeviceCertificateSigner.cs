using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Amazon.CalmeNix;
using EUCRemoteDesktopLib.Services;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices
{
    /// <summary>
    /// WSP-side production implementation of
    /// <see cref="IDeviceCertificateSigner"/>. Matching and signing are independent paths.
    ///
    /// TrySign matches on the X509Chain path-building check: for each certificate with a private key in the
    /// certificate store, build a chain against (store cert + known broker root CAs) and accept only
    /// certs that terminate at a known broker root.
    ///
    /// SignNonce signs the UTF-8 bytes of the received raw nonce as a CMS/PKCS#7 signature with the
    /// same certificate the chain was built from, returning base64 PKCS#7 DER.
    ///
    /// Store iteration: CurrentUser\My first, then LocalMachine\My.
    /// </summary>
    public class DeviceCertificateSigner : IDeviceCertificateSigner
    {
        private const string LogTag = "DeviceCertificateSigner";
        private readonly ILogger _logger;

        /// <param name="logger">Diagnostic logger; must not be null.</param>
        public DeviceCertificateSigner(ILogger logger)
        {
            ThrowIf.Argument.IsNull(logger, nameof(logger));
            _logger = logger;
        }

        /// <inheritdoc />
        public DeviceCertSignResult? TrySign(string nonce, IEnumerable<string> targetRootCertificatesPem)
        {
            // Blank nonces are rejected before any store is opened.
            if (string.IsNullOrWhiteSpace(nonce))
            {
                _logger.Warning("[{Tag}] TrySign called with null, empty, or whitespace-only nonce", LogTag);
                return null;
            }

            List<X509Certificate2> brokerRoots = ParseRootCertificates(targetRootCertificatesPem);
            // With no usable root, no chain could ever match, so the stores are not searched.
            if (brokerRoots.Count == 0)
            {
                _logger.Warning("[{Tag}] No usable broker root CA certificates after PEM parsing", LogTag);
                return null;
            }

            // Parsed X509Certificate2 instances are owned by this call; release them
            // before returning so cert handles are not leaked.
            try
            {
                // Iterate CurrentUser\My first and LocalMachine\My second.
                StoreLocation[] orderedLocations = { StoreLocation.CurrentUser, StoreLocation.LocalMachine };
                foreach (StoreLocation location in orderedLocations)
                {
                    // The first store with a matching certificate wins. A CurrentUser certificate
                    // is preferred over any certificate in LocalMachine.
                    DeviceCertSignResult? match = TrySignFromStore(location, nonce, brokerRoots);
                    if (match != null)
                    {
                        return match;
                    }
                }

                _logger.Warning("[{Tag}] No device certificate chained to a broker root in CurrentUser\\My or LocalMachine\\My", LogTag);
                return null;
            }
            finally
            {
                foreach (X509Certificate2 root in brokerRoots)
                {
                    root.Dispose();
                }
            }
        }

        /// <summary>
        /// Walks one <see cref="StoreName.My"/> store looking for an X.509 certificate with a
        /// private key that chains to any of the supplied broker root certificates, and returns
        /// a ready-to-send DeviceCert block for the first match (CMS signature + chain PEM), or
        /// null if none of the certs match.
        /// </summary>
        private DeviceCertSignResult? TrySignFromStore(
            StoreLocation storeLocation,
            string nonce,
            List<X509Certificate2> rootCerts)
        {
            using var store = new X509Store(StoreName.My, storeLocation);
            try
            {
                store.Open(OpenFlags.OpenExistingOnly);
            }
            catch (Exception ex) when (ex is CryptographicException or System.Security.SecurityException)
            {
                // The store may not be openable for this identity; the caller logs the overall outcome.
                _logger.Info("[{Tag}] Unable to open {Location}\\My: {Message}",
                    LogTag, storeLocation, ex.Message);
                return null;
            }

            // Every certificate from the store collection is disposed in the finally block below,
            // including the one that was matched. The result therefore keeps only the signature
            // and the PEM strings, and no certificate object.
            X509Certificate2Collection certificates = store.Certificates;
            if (certificates == null)
            {
                _logger.Warning("[{Tag}] X509Store.Certificates was null for {Location}\\My", LogTag, storeLocation);
                return null;
            }

            try
            {
                foreach (X509Certificate2 cert in certificates)
                {
                    // Certificates without a private key cannot sign, so they are skipped before
                    // the more expensive chain build.
                    if (!cert.HasPrivateKey)
                    {
                        continue;
                    }

                    using X509Chain? chain = BuildChainToRoot(cert, rootCerts);
                    if (chain == null)
                    {
                        continue;
                    }

                    // A signing failure for one certificate moves on to the next candidate instead
                    // of ending the search.
                    string? signature = SignNonce(nonce, cert);
                    if (signature == null)
                    {
                        continue;
                    }

                    List<string> chainPem = BuildChainPem(chain);
                    _logger.Info(
                        "[{Tag}] Signed nonce with device certificate {Subject} from {Location}",
                        LogTag, cert.Subject, storeLocation);
                    return new DeviceCertSignResult
                    {
                        SignedNonce = signature,
                        CertificateChainPem = chainPem
                    };
                }

                return null;
            }
            finally
            {
                foreach (X509Certificate2 cert in certificates)
                {
                    cert.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds an X509 chain from the leaf cert against the set of known broker root
        /// certificates using AllowUnknownCertificateAuthority; the chain is accepted only
        /// when it terminates at a known broker root.
        /// </summary>
        private X509Chain? BuildChainToRoot(X509Certificate2 leafCert, List<X509Certificate2> rootCerts)
        {
            var chain = new X509Chain();

            if (chain.ChainPolicy == null)
            {
                _logger.Warning("[{Tag}] X509Chain.ChainPolicy was null — skipping leaf", LogTag);
                chain.Dispose();
                return null;
            }
            // Revocation is not checked, so the build needs no network access.
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            // AllowUnknownCertificateAuthority lets Build succeed for roots that are not in the
            // machine trust store. That makes the terminal-root check below the only thing that
            // ties the chain to a broker root.
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;

            if (chain.ChainPolicy.ExtraStore == null)
            {
                _logger.Warning("[{Tag}] X509Chain.ChainPolicy.ExtraStore was null — skipping leaf", LogTag);
                chain.Dispose();
                return null;
            }
            foreach (X509Certificate2 root in rootCerts)
            {
                // The supplied roots are added to ExtraStore so path building can reach them even
                // when they are not installed.
                chain.ChainPolicy.ExtraStore.Add(root);
            }

            try
            {
                bool built = chain.Build(leafCert);
                if (!built)
                {
                    _logger.Debug(
                        "[{Tag}] Chain.Build failed for leaf {Subject} (status={Status})",
                        LogTag, leafCert.Subject, FormatChainStatus(chain));
                    chain.Dispose();
                    return null;
                }

                // Confirm the chain terminates at one of the broker roots.
                if (!ChainTerminatesAtBrokerRoot(chain, rootCerts))
                {
                    _logger.Debug(
                        "[{Tag}] Chain built but terminal root does not match any broker root for leaf {Subject}",
                        LogTag, leafCert.Subject);
                    chain.Dispose();
                    return null;
                }
            }
            catch (CryptographicException ex)
            {
                _logger.Warning(
                    "[{Tag}] Chain.Build threw CryptographicException for leaf {Subject}: {Message}",
                    LogTag, leafCert.Subject, ex.Message);
                chain.Dispose();
                return null;
            }

            return chain;
        }

        private static string FormatChainStatus(X509Chain chain)
        {
            if (chain.ChainStatus == null || chain.ChainStatus.Length == 0)
            {
                return "none";
            }
            // Status flags from all elements are OR-combined into one value for the debug log.
            X509ChainStatusFlags combined = X509ChainStatusFlags.NoError;
            foreach (X509ChainStatus status in chain.ChainStatus)
            {
                combined |= status.Status;
            }
            return combined.ToString();
        }

        /// <summary>
        /// True when the chain's terminal element thumbprint is among the broker root thumbprints.
        /// </summary>
        private static bool ChainTerminatesAtBrokerRoot(X509Chain chain, List<X509Certificate2> rootCerts)
        {
            if (chain.ChainElements.Count == 0)
            {
                return false;
            }
            // The last chain element is the root. Matching by thumbprint accepts a chain only when
            // it ends at one of the supplied broker roots.
            X509ChainElement terminal = chain.ChainElements[chain.ChainElements.Count - 1];
            foreach (X509Certificate2 root in rootCerts)
            {
                if (terminal.Certificate.Thumbprint == root.Thumbprint)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Signs the UTF-8 bytes of the received raw nonce using CMS/PKCS#7 with the supplied
        /// certificate, returning base64-encoded PKCS#7 DER. This intentionally remains
        /// distinct from chain matching.
        /// </summary>
        private string? SignNonce(string nonce, X509Certificate2 cert)
        {
            try
            {
                // The exact UTF-8 bytes of the nonce as received are signed. Trimming or
                // normalising the nonce would change the signature.
                byte[] nonceBytes = Encoding.UTF8.GetBytes(nonce);
                var contentInfo = new ContentInfo(nonceBytes);
                var signedCms = new SignedCms(contentInfo);

                var signer = new CmsSigner(cert);
                // CmsSigner's default certificate inclusion embeds the signer's chain in the CMS,
                // in addition to the separate PEM list.
                signedCms.ComputeSignature(signer);

                // The signature is attached rather than detached, so the encoded CMS also carries
                // the nonce bytes.
                byte[] cmsBytes = signedCms.Encode();
                return Convert.ToBase64String(cmsBytes);
            }
            catch (CryptographicException ex)
            {
                _logger.Warning(
                    "[{Tag}] CMS signing failed for {Subject}: {Message}",
                    LogTag, cert.Subject, ex.Message);
                return null;
            }
        }

        private static List<string> BuildChainPem(X509Chain chain)
        {
            var pemList = new List<string>();
            // The PEMs follow chain order, from leaf to root.
            foreach (X509ChainElement element in chain.ChainElements)
            {
                pemList.Add(PemCertificateConverter.CertificateToPem(element.Certificate));
            }
            return pemList;
        }

        /// <summary>
        /// Parses broker root CA PEM strings into X509Certificate2 objects, dropping
        /// any entry that fails to parse (logs a warning per non-blank failure).
        /// </summary>
        private List<X509Certificate2> ParseRootCertificates(IEnumerable<string> pemStrings)
        {
            var certs = new List<X509Certificate2>();
            foreach (string pem in pemStrings)
            {
                // Unparseable entries are dropped. Blank entries are dropped without a warning.
                X509Certificate2? cert = PemCertificateConverter.TryPemToCertificate(pem);
                if (cert != null)
                {
                    certs.Add(cert);
                }
                else if (!string.IsNullOrWhiteSpace(pem))
                {
                    // Log only that we dropped an entry, without the PEM contents.
                    _logger.Warning("[{Tag}] Skipping malformed broker root CA PEM entry", LogTag);
                }
            }
            return certs;
        }
    }
}
