using System;
using EvmeDex.Asn1;
using EvmeDex.Enroll;

namespace EvmeDex.Com
{
    /// <summary>
    /// <para>COM-объект, который генерирует бланки заявок на сертификат
    /// по указаной заявке.</para>
    /// </summary>
    [System.Runtime.InteropServices.Guid("07BBE651-461A-408C-A7F7-E104C9BB076C")]
    [System.Runtime.InteropServices.ProgId("EvmeDex.Com.FormGenerator")]
    [JetBrains.Annotations.UsedImplicitly(JetBrains.Annotations.ImplicitUseTargetFlags.WithMembers)]
    public class FormGenerator : PkiComBase
    {
        /// <summary>
        /// <para>Создаёт бланк заявки на сертификат.</para>
        /// </summary>
        /// <param name="requestBase64Encoded">Буфер, содержащий base64-представление 
        /// заявки на сертификат формата PKCS#10.</param>
        /// <returns>Буфер, содержащий base64-представление созданного бланка.</returns>
        public string CreateRequestForm(string requestBase64Encoded)
        {
            // The Base64 request is parsed first, so CreateForm only ever receives a parsed
            // CertificateRequest. Parse errors reach the caller as PkiComException.
            return InvokeComMethodImpl("CreateRequestForm", () =>
                                       {
                                           CertificateRequest request = PkiFactory.CreateCertificateRequest(requestBase64Encoded);
                                           return PkiFormGenerator.CreateForm(request);
                                       });
        }

        /// <summary>
        /// <para>Создаёт бланк заявки по сертификату.</para>
        /// </summary>
        /// <param name="certificateBase64Encoded">Буфер, содержащий base64-представление 
        /// сертификата.</param>
        /// <returns>Буфер, содержащий base64-представление созданного бланка.</returns>
        public string CreateCertificateForm(string certificateBase64Encoded)
        {
            // This follows the same steps as CreateRequestForm. The parsed Certificate selects the
            // CreateForm overload for certificates.
            return InvokeComMethodImpl("CreateCertificateForm", () =>
                                       {
                                           Certificate certificate = PkiFactory.CreateCertificate(certificateBase64Encoded);
                                           return PkiFormGenerator.CreateForm(certificate);
                                       });
        }
    }
}
