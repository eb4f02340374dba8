/*
 * Renders printable forms for certificates and certificate requests. The object is first dumped to
 * XML bytes, then an XSLT from configuration is applied to those bytes along with a dictionary of
 * parameters. Request forms add parameters taken from the request itself: whether the trust-portal
 * client EKU is present, the subject's surname and an optional secret phrase. The transform output
 * is returned as a UTF-8 decoded string.
 */
using EvmeDex.Asn1;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Xsl;

namespace EvmeDex.Enroll
{
    public static class PkiFormGenerator
    {
        public static byte[] DumpToXml(Certificate certificate)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // The writer has to be disposed before the buffer is read, because disposing
                // flushes any XML it still holds.
                using (XmlWriter writer = XmlWriter.Create(stream, Config.XmlWriterSettings))
                {
                    new XmlDumper(writer).Dump(certificate);
                }

                // MemoryStream.ToArray still works after Close, so the bytes are available on the
                // next line.
                stream.Close();
                return stream.ToArray();
            }
        }

        public static byte[] DumpToXml(CertificateRequest request)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, Config.XmlWriterSettings))
                {
                    new XmlDumper(writer).Dump(request);
                }

                stream.Close();
                return stream.ToArray();
            }
        }

        public static string CreateForm(Certificate certificate)
        {
            return CreateForm(
                DumpToXml(certificate),
                Config.CertificateXslTransform, 
                Config.CommonXsltArgList);
        }

        public static string CreateForm(CertificateRequest request)
        {
            return CreateForm(request, String.Empty);
        }

        public static string CreateForm(CertificateRequest request, string secretPhrase)
        {
            // Copies the shared common arguments, so the additions below never change the
            // configuration's dictionary. Dictionary.Add throws if the common list already
            // contains any of these keys.
            Dictionary<string, object> xsltArgs =
                new Dictionary<string, object>(Config.CommonXsltArgList);

            ExtendedKeyUsageCE eku = (ExtendedKeyUsageCE)request.CertificateExtensions.Find(ExtendedKeyUsageCE.OID);
            // The flag is false both when the request has no EKU extension and when the extension
            // lacks the trust-portal client usage.
            xsltArgs.Add("trust_portal_request", eku != null && eku.HasUsage(KnownEkus.TrustPortalClient));

            string surname = request.Subject.Dn[KnownDnAttributes.Surname];

            // The surname parameter is passed only when the attribute is present and non-empty, so
            // the stylesheet sees it as absent otherwise.
            if (!String.IsNullOrEmpty(surname))
            {
                xsltArgs.Add("subject_fio", surname);
            }
            // An empty phrase, which is what the single-argument overload passes, adds neither
            // parameter, so the phrase is not shown.
            if (!String.IsNullOrEmpty(secretPhrase))
            {
                xsltArgs.Add("show_secret_phrase", true);
                xsltArgs.Add("secret_phrase", secretPhrase);
            }

            return CreateForm(
                DumpToXml(request),
                Config.RequestXslTransform,
                xsltArgs);
        }

        private static string CreateForm(byte[] xmlSource, XslCompiledTransform xslt, Dictionary<string, object> args)
        {
            XsltArgumentList xsltArgs = new XsltArgumentList();

            foreach (KeyValuePair<string, object> item in args)
            {
                // Every parameter is registered in the empty namespace, so the stylesheet must
                // declare its parameters without a namespace to receive them.
                xsltArgs.AddParam(item.Key, String.Empty, item.Value);
            }

            using (MemoryStream buffer = new MemoryStream())
            {
                using (MemoryStream inputMemoryStream = new MemoryStream(xmlSource))
                {
                    using (XmlReader inputXmlReader = XmlReader.Create(inputMemoryStream))
                    {
                        xslt.Transform(inputXmlReader, xsltArgs, buffer);
                    }

                    // Assumes the transform wrote UTF-8. Output in any other encoding would come
                    // back garbled.
                    return Encoding.UTF8.GetString(buffer.ToArray());
                }
            }
        }
    }
}
