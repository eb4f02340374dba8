/*
 * Writes a certificate request or a certificate as namespaced XML through an XmlWriter supplied by
 * the caller. The two public Dump methods open the root element and descend through private
 * overloads for names, public keys, request attributes, extensions and signatures. The
 * compile-time type of each part selects its overload, while request attributes are dispatched on
 * their runtime type. Several overloads start by writing attributes, the OID id above all, so they
 * must run while the enclosing element's start tag is still open. The caller owns the writer and
 * decides when to flush or close it.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Xml;

using EvmeDex.Asn1;

namespace EvmeDex.Enroll {
  internal class XmlDumper {
    /// <summary>
    /// Owned by the caller. This class only writes to it and never flushes or closes it.
    /// </summary>
    private XmlWriter writer_;
    private static readonly string XmlLang_ = "ru";
    /// <summary>
    /// Every element and attribute written here uses this namespace, except xml:lang.
    /// </summary>
    private static readonly string XmlNamespaceUri_ = "http://www.cryptopro.ru/2001/Schema/WD1-PKI";

    /// <summary>
    /// An empty set produces no element at all. Otherwise each entry is wrapped in an attribute
    /// element numbered from 1, and the total goes into count.
    /// </summary>
    private void Dump(RequestAttributes attributes) {
      if (attributes.Count == 0)
        return;
      int order = 0;
      writer_.WriteStartElement("attributes", XmlNamespaceUri_);
      writer_.WriteAttributeString("count", XmlNamespaceUri_, attributes.Count.ToString());
      foreach (var item in attributes) {
        writer_.WriteStartElement("attribute", XmlNamespaceUri_);
        writer_.WriteAttributeString("order", XmlNamespaceUri_, (++order).ToString());
        Dump(item.Value);
        writer_.WriteEndElement();
      }
      writer_.WriteEndElement();
    }

    /// <summary>
    /// The OID's id attribute must be written before the name child, while the enclosing attribute
    /// element's start tag is still open. Subtypes not tested below get only the id and the name.
    /// </summary>
    private void Dump(RequestAttribute attribute) {
      Dump(attribute.Oid);
      writer_.WriteStartElement("name", XmlNamespaceUri_);
      // The xml prefix with an empty namespace argument resolves to the reserved xml namespace,
      // producing xml:lang="ru".
      writer_.WriteAttributeString("xml", "lang", "", XmlLang_);
      writer_.WriteValue(attribute.Oid.Name);
      writer_.WriteEndElement();
      if (attribute is CertificateExtensionsRA) Dump((CertificateExtensionsRA)attribute);
      else if (attribute is EnrollmentCspRA) Dump((EnrollmentCspRA)attribute);
      else if (attribute is OsVersionRA) Dump((OsVersionRA)attribute);
      else if (attribute is ClientInfoRA) Dump((ClientInfoRA)attribute);
    }

    private void Dump(CertificateExtensionsRA attribute) {
      Dump(attribute.Extensions);
    }

    /// <summary>
    /// Produces enrollment-provider holding key-spec, csp-name/value and csp-signature, the last
    /// wrapping the signature bit string.
    /// </summary>
    private void Dump(EnrollmentCspRA attribute) {
      writer_.WriteStartElement("enrollment-provider", XmlNamespaceUri_);
      Dump(attribute.KeySpec);
      writer_.WriteStartElement("csp-name", XmlNamespaceUri_);
      writer_.WriteStartElement("value", XmlNamespaceUri_);
      writer_.WriteAttributeString("xml", "lang", "", XmlLang_);
      writer_.WriteValue(attribute.CspName);
      writer_.WriteEndElement();
      writer_.WriteEndElement();
      writer_.WriteStartElement("csp-signature", XmlNamespaceUri_);
      Dump(attribute.CspEnrollmentSignature);
      writer_.WriteEndElement();
      writer_.WriteEndElement();
    }

    /// <summary>
    /// The OS version is written as the text of its ToString, tagged with the language.
    /// </summary>
    private void Dump(OsVersionRA attribute) {
      writer_.WriteStartElement("value", XmlNamespaceUri_);
      writer_.WriteAttributeString("xml", "lang", "", XmlLang_);
      writer_.WriteValue(attribute.ToString());
      writer_.WriteEndElement();
    }

    /// <summary>
    /// Each field becomes a child element of client-info. A null value gives an empty element,
    /// following XmlWriter's handling of null.
    /// </summary>
    private void Dump(ClientInfoRA attribute) {
      writer_.WriteStartElement("client-info", XmlNamespaceUri_);
      writer_.WriteElementString("client-id", XmlNamespaceUri_, attribute.ClientId);
      writer_.WriteElementString("computer-name", XmlNamespaceUri_, attribute.ComputerName);
      writer_.WriteElementString("user-name", XmlNamespaceUri_, attribute.UserName);
      writer_.WriteElementString("process-name", XmlNamespaceUri_, attribute.ProcessName);
      writer_.WriteEndElement();
    }

    /// <summary>
    /// Nothing is written for an empty collection. Otherwise each extension is numbered from 1 in
    /// enumeration order.
    /// </summary>
    private void Dump(CertificateExtensions extensions) {
      if (extensions.Count == 0)
        return;
      writer_.WriteStartElement("extensions", XmlNamespaceUri_);
      writer_.WriteAttributeString("count", XmlNamespaceUri_, extensions.Count.ToString());
      int order = 0;
      foreach (CertificateExtension item in extensions) {
        writer_.WriteStartElement("extension", XmlNamespaceUri_);
        writer_.WriteAttributeString("order", XmlNamespaceUri_, (++order).ToString());
        Dump(item);
        writer_.WriteEndElement();
      }
      writer_.WriteEndElement();
    }

    /// <summary>
    /// critical and the OID id are attributes of the extension element, so they precede its name
    /// and value children.
    /// </summary>
    private void Dump(CertificateExtension extension) {
      writer_.WriteAttributeString("critical", XmlNamespaceUri_, extension.Critical ? "yes" : "no");
      Dump(extension.Oid);
      writer_.WriteStartElement("name", XmlNamespaceUri_);
      writer_.WriteAttributeString("xml", "lang", "", XmlLang_);
      writer_.WriteValue(extension.Oid.Name);
      writer_.WriteEndElement();
      writer_.WriteStartElement("value", XmlNamespaceUri_);
      writer_.WriteAttributeString("xml", "lang", "", XmlLang_);
      // The extension's text form goes into CDATA, so any markup characters in it are written
      // without escaping.
      writer_.WriteCData(extension.ToString());
      writer_.WriteEndElement();
    }

    /// <summary>
    /// Writes an id attribute on whatever element is currently open and adds no element of its own.
    /// </summary>
    private void Dump(Oid oid) {
      writer_.WriteAttributeString("id", XmlNamespaceUri_, oid.Value);
    }

    /// <summary>
    /// The unused-bit count is stored as an attribute next to the bit string's text in CDATA.
    /// </summary>
    private void Dump(BitString bitString) {
      writer_.WriteStartElement("value", XmlNamespaceUri_);
      writer_.WriteAttributeString("unused-bits", XmlNamespaceUri_, bitString.UnusedBits.ToString());
      writer_.WriteCData(bitString.ToString());
      writer_.WriteEndElement();
    }

    /// <summary>
    /// The algorithm element is closed before parameters is opened, so the two are siblings inside
    /// the caller's element.
    /// </summary>
    private void Dump(Algorithm alg) {
      writer_.WriteStartElement("algorithm", XmlNamespaceUri_);
      Dump(alg.Oid);
      writer_.WriteStartElement("name", XmlNamespaceUri_);
      writer_.WriteAttributeString("xml", "lang", "", XmlLang_);
      writer_.WriteValue(alg.Oid.Name);
      writer_.WriteEndElement();
      writer_.WriteEndElement();
      writer_.WriteStartElement("parameters", XmlNamespaceUri_);
      writer_.WriteCData(alg.Params);
      writer_.WriteEndElement();
    }

    /// <summary>
    /// Wraps the signature algorithm and the signature bits in signed-content.
    /// </summary>
    private void Dump(Signature sgn) {
      writer_.WriteStartElement("signed-content", XmlNamespaceUri_);
      writer_.WriteStartElement("signature-algorithm", XmlNamespaceUri_);
      Dump(sgn.Algorithm);
      writer_.WriteEndElement();
      writer_.WriteStartElement("signature-value", XmlNamespaceUri_);
      Dump(sgn.Value);
      writer_.WriteEndElement();
      writer_.WriteEndElement();
    }

    /// <summary>
    /// Wraps the key algorithm and the key bits in subject-public-key-info.
    /// </summary>
    private void Dump(PublicKey publicKey) {
      writer_.WriteStartElement("subject-public-key-info", XmlNamespaceUri_);
      writer_.WriteStartElement("public-key-algorithm", XmlNamespaceUri_);
      Dump(publicKey.Algorithm);
      writer_.WriteEndElement();
      writer_.WriteStartElement("subject-public-key", XmlNamespaceUri_);
      Dump(publicKey.Value);
      writer_.WriteEndElement();
      writer_.WriteEndElement();
    }

    /// <summary>
    /// Produces key-spec with a single value child holding the text form of the key spec.
    /// </summary>
    private void Dump(KeySpec keySpec) {
      writer_.WriteStartElement("key-spec", XmlNamespaceUri_);
      writer_.WriteElementString("value", XmlNamespaceUri_, keySpec.ToString());
      writer_.WriteEndElement();
    }

    /// <summary>
    /// The request root uses the pki prefix. Its children come in a fixed order: version (numeric
    /// value attribute plus text), subject, public key, attributes and signature.
    /// </summary>
    public void Dump(CertificateRequest r) {
      writer_.WriteStartElement("pki", "request", XmlNamespaceUri_);
      writer_.WriteStartElement("version", XmlNamespaceUri_);
      writer_.WriteAttributeString("value", XmlNamespaceUri_, r.VersionValue.ToString());
      writer_.WriteValue(r.Version);
      writer_.WriteEndElement();
      DumpSubject(r.Subject);
      Dump(r.PublicKey);
      Dump(r.Attributes);
      Dump(r.Signature);
      writer_.WriteEndElement(); // pki:request
    }

    /// <summary>
    /// The certificate root follows the same pattern as the request root. It adds serial number,
    /// issuer and validity before the subject, and uses extensions in place of request attributes.
    /// </summary>
    public void Dump(Certificate c) {
      writer_.WriteStartElement("pki", "certificate", XmlNamespaceUri_);
      writer_.WriteStartElement("version", XmlNamespaceUri_);
      writer_.WriteAttributeString("value", XmlNamespaceUri_, c.VersionValue.ToString());
      writer_.WriteValue(c.Version);
      writer_.WriteEndElement();
      writer_.WriteElementString("serial-number", XmlNamespaceUri_, c.SerialNumber);
      DumpIssuer(c.Issuer);
      writer_.WriteStartElement("validity", XmlNamespaceUri_);
      // Both bounds are converted to UTC and formatted with the RFC 1123 "r" pattern, which begins
      // with the weekday and ends in GMT.
      writer_.WriteElementString("notBefore", XmlNamespaceUri_, c.NotBefore.ToUniversalTime().ToString("r"));
      writer_.WriteElementString("notAfter", XmlNamespaceUri_, c.NotAfter.ToUniversalTime().ToString("r"));
      writer_.WriteEndElement();
      DumpSubject(c.Subject);
      Dump(c.PublicKey);
      Dump(c.Extensions);
      Dump(c.Signature);
      writer_.WriteEndElement(); // pki:certificate
    }

    /// <summary>
    /// The DN writer puts its count attribute on this issuer element, so the element must still be
    /// open when it runs.
    /// </summary>
    private void DumpIssuer(Identity issuer) {
      writer_.WriteStartElement("issuer", XmlNamespaceUri_);
      Dump(issuer.Dn);
      writer_.WriteEndElement();
    }

    /// <summary>
    /// Same layout as the issuer, under a subject element.
    /// </summary>
    private void DumpSubject(Identity subject) {
      writer_.WriteStartElement("subject", XmlNamespaceUri_);
      Dump(subject.Dn);
      writer_.WriteEndElement();
    }

    /// <summary>
    /// Copies the DN pairs into two parallel lists, then writes them in reverse. With attributes A,
    /// B and C enumerated in that order, C is written first as rdn order 3, then B as 2 and A as 1.
    /// Each rdn holds exactly one rdn-attr, with constant type and type-name attributes whatever
    /// the value.
    /// </summary>
    private void Dump(DistinguishedName dn) {
      List<Oid> types = new List<Oid>();
      List<string> values = new List<string>();
      foreach (var pair in dn.Attributes) {
        types.Add(pair.Key);
        values.Add(pair.Value);
      }
      writer_.WriteAttributeString("count", XmlNamespaceUri_, types.Count.ToString());
      for (int i = types.Count; i > 0; i--) {
        writer_.WriteStartElement("rdn", XmlNamespaceUri_);
        writer_.WriteAttributeString("order", XmlNamespaceUri_, i.ToString());
        writer_.WriteAttributeString("count", XmlNamespaceUri_, "1");
        writer_.WriteStartElement("rdn-attr", XmlNamespaceUri_);
        writer_.WriteAttributeString("order", XmlNamespaceUri_, "1");
        writer_.WriteAttributeString("type", XmlNamespaceUri_, "12");
        writer_.WriteAttributeString("type-name", XmlNamespaceUri_, "bmp-string");
        Dump(types[i - 1]);
        writer_.WriteStartElement("name", XmlNamespaceUri_);
        writer_.WriteAttributeString("xml", "lang", "", XmlLang_);
        writer_.WriteValue(types[i - 1].Name);
        writer_.WriteEndElement();
        writer_.WriteStartElement("value", XmlNamespaceUri_);
        writer_.WriteAttributeString("xml", "lang", "", XmlLang_);
        writer_.WriteValue(values[i - 1]);
        writer_.WriteEndElement();
        writer_.WriteEndElement(); // rdn-attr
        writer_.WriteEndElement(); // rdn
      }
    }

    /// <summary>
    /// The writer is stored without a check, so a null writer fails only on the first Dump.
    /// </summary>
    public XmlDumper(XmlWriter writer) {
      writer_ = writer;
    }
  }
}
