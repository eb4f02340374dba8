using System.Runtime.InteropServices;
using System.Security.Permissions;
using JetBrains.Annotations;
using EvmeDex.PInvoke.CryptoApi;

namespace EvmeDex.Com
{
    /// <summary>
    /// <para>COM-объект, который осуществляет регистрацию пользователей
    /// и рабочих станций и генерацию соответствующих закрытых ключей.</para>
    /// </summary>
    [ProgId("EvmeDex.Com.CertificateEnrollment")]
    [Guid("0C14CD59-1B15-4587-BB9E-115DC94E7A74")]
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public class CertificateEnrollment : PkiComBase
    {
        // ВНИМАНИЕ: Метод не создает автоматически заявку в центре сертификации. 
        //           Представление сгенерированной заявки в центр сертификации возлагается на пользователя.
        /// <summary>
        /// Генерация запроса на сертификат формата PKCS#10 и закрытого ключа.
        /// </summary>
        /// <param name="rd">объект класса CertificateRequestData.</param>
        /// <returns>
        /// запрос, в формате PKCS#10, в Base64-представлении.
        /// </returns>
        [SecurityPermission(SecurityAction.Assert, UnmanagedCode = true)]
        public string GenerateRequest(CertificateRequestData rd)
        {
            // Any exception thrown in the steps below is logged and rethrown as PkiComException,
            // so COM clients see only that type, with the original as InnerException.
            return InvokeComMethodImpl("GenerateRequest", () =>
            {
                Enroll.RawEnrollmentData rawEnrollData = rd.GetRawEnrollmentData();
                KeyContainerDescriptor keyContainerDescriptor = rd.GetKeyContainerDescriptor();

                // The request is built by the shared default enrollment in Enroll.Config. Nothing
                // here sends it to a certification authority.
                Asn1.CertificateRequest request = Enroll.Config.DefaultCertificateEnrollment.GenerateRequest(rawEnrollData, keyContainerDescriptor);

                return request.Base64Encoding;
            });
        }

        /// <summary>
        /// Инсталляция сертификата в локальное хранилище
        /// </summary>
        [SecurityPermission(SecurityAction.Assert, UnmanagedCode = true)]
        public void InstallCertificate(string certificateBase64Encoded, bool useLocalMachineStore)
        {
            // The type argument object is given only because Func needs a result. The lambda
            // returns null, and the caller discards it.
            InvokeComMethodImpl<object>("InstallCertificate", () =>
            {
                // The certificate is parsed first. If parsing throws, InstallCertificate is never
                // reached.
                Asn1.Certificate certificate = Asn1.PkiFactory.CreateCertificate(certificateBase64Encoded);
                Enroll.Config.DefaultCertificateEnrollment.InstallCertificate(certificate, useLocalMachineStore);
                return null;
            });
        }
    }
}
