// Replacement for Rhino.Licensing (outside code that can't be had): a licence validator written from how this
// project calls it. A licence is an XML document, root <license id="GUID" expiration="..." type="Standard" ...>,
// further root attributes being the licence's own attributes, children such as <name>, and an enveloped RSA XML
// signature over the whole document. It is checked against the public key (<RSAKeyValue>) given to the constructor.
// No licence server, time server or network is contacted; no key is made; an unsigned or foreign licence is refused.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using log4net;

namespace Rhino.Licensing
{
    public abstract class AbstractLicenseValidator
    {
        protected static readonly ILog Log = LogManager.GetLogger(typeof(AbstractLicenseValidator));

        private readonly string publicKey;

        protected AbstractLicenseValidator(string publicKey, bool enableDiscovery = true)
        {
            if (string.IsNullOrEmpty(publicKey)) throw new ArgumentNullException(nameof(publicKey));
            this.publicKey = publicKey;
            EnableDiscovery = enableDiscovery; // kept; no discovery traffic is sent
        }

        protected AbstractLicenseValidator(string publicKey, string licenseServerUrl, Guid clientId)
            : this(publicKey, false)
        {
            LicenseServerUrl = licenseServerUrl; // kept; never contacted
            ClientId = clientId;
        }

        /// <summary>The licence XML; derived classes say where it lives.</summary>
        protected abstract string License { get; set; }

        public bool DisableTimeServersCheck { get; set; }
        public bool EnableDiscovery { get; }
        public string LicenseServerUrl { get; }
        public Guid ClientId { get; }
        public bool FutureChecksDisabled { get; private set; }

        public LicenseType LicenseType { get; private set; }
        public IDictionary<string, string> LicenseAttributes { get; private set; } = new Dictionary<string, string>();
        public DateTime ExpirationDate { get; private set; }
        public Guid UserId { get; private set; }
        public string Name { get; private set; }

        /// <summary>No periodic re-checks are run by this replacement; this only records the wish.</summary>
        public void DisableFutureChecks() => FutureChecksDisabled = true;

        public virtual void RemoveExistingLicense() { }

        public virtual void AssertValidLicense()
        {
            LicenseType = LicenseType.None;
            LicenseAttributes = new Dictionary<string, string>();
            ExpirationDate = default(DateTime);
            UserId = Guid.Empty;
            Name = null;

            string text;
            try { text = License; }
            catch (RhinoLicensingException) { throw; }
            catch (Exception ex) when (ex is FileNotFoundException || ex is DirectoryNotFoundException)
            { throw new LicenseFileNotFoundException("License file not found", ex); }
            catch (Exception ex) { throw Invalid("License could not be read", ex); }

            if (string.IsNullOrWhiteSpace(text)) throw Invalid("License is empty");

            XmlDocument doc;
            try { doc = Load(text); }
            catch (Exception ex) { throw Invalid("License is not well-formed XML", ex); }

            var root = doc.DocumentElement;
            if (root == null || root.LocalName != "license" || root.NamespaceURI.Length != 0)
                throw Invalid("License root element is not <license>");
            if (!HasValidSignature(doc)) throw Invalid("License signature is missing or does not match the public key");

            if (!Guid.TryParse(root.GetAttribute("id"), out var id)) throw Invalid("License id is missing or not a GUID");
            if (!DateTime.TryParse(root.GetAttribute("expiration"), CultureInfo.InvariantCulture,
                    DateTimeStyles.RoundtripKind, out var expiration))
                throw Invalid("License expiration is missing or unreadable");
            var typeName = Array.Find(Enum.GetNames(typeof(LicenseType)),
                n => string.Equals(n, root.GetAttribute("type"), StringComparison.OrdinalIgnoreCase));
            if (typeName == null) throw Invalid("License type is missing or unknown");
            var type = (LicenseType)Enum.Parse(typeof(LicenseType), typeName);
            if (type == LicenseType.Floating)
                throw Invalid("Floating licenses need a license server, which is not contacted");

            ExpirationDate = expiration;
            var expirationUtc = expiration.Kind == DateTimeKind.Local ? expiration.ToUniversalTime() : expiration;
            if (expirationUtc < DateTime.UtcNow)
            {
                Log.WarnFormat("License expired on {0:o}", expiration);
                throw new LicenseExpiredException("Expiration Date : " + expiration.ToString("o", CultureInfo.InvariantCulture));
            }

            var attributes = new Dictionary<string, string>();
            foreach (XmlAttribute attribute in root.Attributes)
            {
                if (attribute.Name == "id" || attribute.Name == "expiration" || attribute.Name == "type" ||
                    attribute.Name == "xmlns" || attribute.Prefix == "xmlns")
                    continue;
                attributes[attribute.Name] = attribute.Value;
            }

            UserId = id;
            Name = (root.SelectSingleNode("name") as XmlElement)?.InnerText;
            LicenseType = type;
            LicenseAttributes = attributes;
        }

        private static XmlDocument Load(string text)
        {
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            var doc = new XmlDocument { XmlResolver = null };
            using (var reader = XmlReader.Create(new StringReader(text), settings))
                doc.Load(reader);
            return doc;
        }

        // Exactly one <Signature> directly under the root, one reference covering the whole document (URI ""),
        // only enveloped/canonicalization transforms, and a signature that checks with the given key (never the
        // key the licence might carry in its own KeyInfo).
        private bool HasValidSignature(XmlDocument doc)
        {
            try
            {
                var signatures = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
                if (signatures.Count != 1 || signatures[0].ParentNode != doc.DocumentElement) return false;

                var signedXml = new SignedXml(doc);
                signedXml.LoadXml((XmlElement)signatures[0]);
                if (signedXml.SignedInfo.References.Count != 1) return false;
                var reference = (Reference)signedXml.SignedInfo.References[0];
                if (reference.Uri != "") return false;

                var enveloped = false;
                for (var i = 0; i < reference.TransformChain.Count; i++)
                {
                    var transform = reference.TransformChain[i];
                    if (transform is XmlDsigEnvelopedSignatureTransform) enveloped = true;
                    else if (!(transform is XmlDsigC14NTransform) && !(transform is XmlDsigExcC14NTransform)) return false;
                }
                if (!enveloped) return false;

                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(publicKey);
                    return signedXml.CheckSignature(rsa);
                }
            }
            catch (Exception ex)
            {
                Log.Warn("Could not verify the license signature", ex);
                return false;
            }
        }

        private static LicenseNotFoundException Invalid(string message, Exception inner = null)
        {
            Log.Warn(message, inner);
            return new LicenseNotFoundException(message, inner);
        }
    }
}
