/*
 * Collects the subject attributes, alternative names and key-container settings that a COM client
 * sets, then hands them to the enrollment code in two forms. GetRawEnrollmentData copies the
 * subject properties, alternative names, template id and signature qualification into an
 * enrollment request object and converts it to raw enrollment data. GetKeyContainerDescriptor
 * pairs the selected provider with ContainerName and UseLocalMachineStore.
 * CertificateEnrollment.GenerateRequest reads both from the same instance, so every property and
 * alternative name must be set before that call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using JetBrains.Annotations;
using EvmeDex.PInvoke.CryptoApi;

namespace EvmeDex.Com
{
    /// <summary>
    /// Данные для формирования запроса на сертификат и ключевого контейнера.
    /// </summary>
    [Guid("01991902-1D62-4c32-BEF7-62B82A8D8168")]
    [ProgId("EvmeDex.Com.CertificateRequestData")]
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public class CertificateRequestData : PkiComBase
    {
        /// <summary>
        /// These two fields start as a matching pair, because GetCspByName maps "CryptoPro2001" to
        /// Csp.CryptoPro2001. A client that never sets CryptoProvider still gets a consistent name
        /// and enum.
        /// </summary>
        private string cspName_ = "CryptoPro2001";
        private Csp csp_ = Csp.CryptoPro2001;
        /// <summary>
        /// Holds alternative names until GetRawEnrollmentData converts them. Entries stay across
        /// calls until ClearAlternativeNames empties the dictionary.
        /// </summary>
        private readonly Dictionary<Oid, string> alternativeNames_ = new Dictionary<Oid, string>();

        public CertificateRequestData()
        {
            // If the client never sets these properties, the empty container name and false flag
            // pass unchanged into the KeyContainerDescriptor.
            ContainerName = string.Empty;
            UseLocalMachineStore = false;
        }

        /// <summary>
        /// Идентификатор шаблона назначения сертификата.
        /// </summary>
        public string CertificateUsageTemplateId { get; set; }

        /// <summary>
        /// Общее имя владельца.
        /// </summary>
        public string CommonName { get; set; }

        /// <summary>
        /// ФИО владельца.
        /// </summary>
        public string Fio { get; set; }

        /// <summary>
        /// ИНН владельца.
        /// </summary>
        public string Inn { get; set; }

        /// <summary>
        /// Должность владельца.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Организация.
        /// </summary>
        public string Organization { get; set; }

        /// <summary>
        /// Подразделение организации.
        /// </summary>
        public string OrganizationalUnit { get; set; }

        /// <summary>
        /// Почтовый адрес.
        /// </summary>
        public string PostalAddress { get; set; }

        /// <summary>
        /// Адрес электронной почты.
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Населённый пункт.
        /// </summary>
        public string Locality { get; set; }

        /// <summary>
        /// Регион.
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// Страна.
        /// </summary>
        public string Country { get; set; }

        /// <summary>
        /// Регистрационный номер страхователя в ФСС.
        /// </summary>
        public string FssInsurantRegNumber { get; set; }

        /// <summary>
        /// Код подразделения ФСС.
        /// </summary>
        public string FssSubdivisionCode { get; set; }

        /// <summary>
        /// Добавляет альтернативное имя владельца.
        /// </summary>
        /// <param name="oid">OID-идентификатор альтернативного имени.</param>
        /// <param name="value">Значение альтернативного имени.</param>
        public void AddAlternativeName(string oid, string value)
        {
            InvokeComMethodImpl<object>("AddAlternativeName", () =>
            {
                // Dictionary.Add throws ArgumentException when it gets a key equal to one already
                // stored. InvokeComMethodImpl logs that exception and rethrows it wrapped in
                // PkiComException.
                alternativeNames_.Add(new Oid(oid), value);
                return null;
            });
        }

        /// <summary>
        /// Очищает список альтернативных имён владельца.
        /// </summary>
        public void ClearAlternativeNames()
        {
            InvokeComMethodImpl<object>("ClearAlternativeNames", () =>
            {
                alternativeNames_.Clear();
                return null;
            });
        }

        /// <summary>
        /// Квалификация подписи владельца.
        /// </summary>
        public Enroll.Interfaces.SubjectSignatureQualification SubjectSignatureQualification { get; set; }

        /// <summary>
        /// Имя криптопровайдера.
        /// </summary>
        public string CryptoProvider
        {
            get { return cspName_; }
            set
            {
                // The lookup runs before either field is assigned, so an unknown name throws and
                // leaves the previous name and enum unchanged. The setter is not wrapped in
                // InvokeComMethodImpl, so the ArgumentException reaches the caller without being
                // logged. A null name throws NullReferenceException from the first Equals call.
                csp_ = GetCspByName(value);
                cspName_ = value;
            }
        }

        /// <summary>
        /// Имя ключевого контейнера.
        /// </summary>
        public string ContainerName { get; set; }

        /// <summary>
        /// Использовать ли хранилище локального компьютера.
        /// </summary>
        public bool UseLocalMachineStore { get; set; }

        internal Enroll.RawEnrollmentData GetRawEnrollmentData()
        {
            // The query is deferred and only runs at ToArray inside the initializer below. It
            // rebuilds each key as a System.Security.Cryptography.Oid from its Value string,
            // because the enrollment tuple takes that type.
            var alternativeNames = from an in alternativeNames_
                                   select new Enroll.Interfaces.Tuple<System.Security.Cryptography.Oid, string>(
                                       new System.Security.Cryptography.Oid(an.Key.Value), an.Value);

            // Properties are copied as they stand, so any property the client left unset arrives
            // here as null.
            var requestData = new Enroll.Interfaces.CertificateRequestData
            {
                SubjectName = new Enroll.Interfaces.SubjectName
                {
                    CommonName = CommonName,
                    Fio = Fio,
                    Inn = Inn,
                    Title = Title,
                    Organization = Organization,
                    OrganizationalUnit = OrganizationalUnit,
                    PostalAddress = PostalAddress,
                    Email = Email,
                    Locality = Locality,
                    State = State,
                    Country = Country,
                    FssInsurantRegNumber = FssInsurantRegNumber,
                    FssSubdivisionCode = FssSubdivisionCode
                },
                AlternativeNames = alternativeNames.ToArray(),
                CertificateUsageTemplateId = CertificateUsageTemplateId,
                SubjectSignatureQualification = SubjectSignatureQualification
            };

            return Enroll.EnrollmentDataConversions.AssembleRawEnrollmentData(requestData);
        }

        internal KeyContainerDescriptor GetKeyContainerDescriptor()
        {
            // The descriptor takes the enum resolved by the CryptoProvider setter, not the name
            // string.
            return new KeyContainerDescriptor(csp_, ContainerName, UseLocalMachineStore);
        }

        private static Csp GetCspByName(string cspName)
        {
            // Matching ignores case, so "microsoftbase" selects MicrosoftBase. The CryptoProvider
            // getter still returns the string exactly as the client passed it.
            if (cspName.Equals("MicrosoftBase", StringComparison.OrdinalIgnoreCase))
            {
                return Csp.MicrosoftBase;
            }
            if (cspName.Equals("MicrosoftEnhanced", StringComparison.OrdinalIgnoreCase))
            {
                return Csp.MicrosoftEnhanced;
            }
            if (cspName.Equals("CryptoPro2001", StringComparison.OrdinalIgnoreCase))
            {
                return Csp.CryptoPro2001;
            }
            if (cspName.Equals("SignalCom2001", StringComparison.OrdinalIgnoreCase))
            {
                return Csp.SignalCom2001;
            }
            throw new ArgumentException("Передано неизвестное имя криптопровайдера.");
        }
    }
}
