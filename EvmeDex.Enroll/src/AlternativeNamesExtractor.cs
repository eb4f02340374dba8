using EvmeDex.Asn1;


namespace EvmeDex.Enroll
{
    /// <summary>
    /// Служит для получения расширений сертификата "Альтернативные имена субьекта", если это расширение присутствует.
    /// </summary>
    public static class AlternativeNamesExtractor
    {
        /// <summary>
        /// Извлекает из сертификата представление расширения сертификата "Альтернативные имена субьекта".
        /// </summary>
        /// <returns>
        /// Расширение сертификата "Альтернативные имена субьекта" или пустой экземпляр типа <see cref="EvmeDex.Asn1.AlternativeNames"/> 
        /// если в сертификате это расширение отсутствует.
        /// Экземпляр AlternativeNames никогда не является нулевой ссылкой.
        /// </returns>
        [NotNull]
        public static AlternativeNames ExtractAlternativeNames([NotNull] this Certificate certificate) {
            // The Empty returned when the extension is missing is a shared instance, so callers
            // should not modify it.
            return ExtractAlternativeNames(certificate.Extensions);
        }

        /// <summary>
        /// Извлекает из запроса на сертификат представление расширения сертификата "Альтернативные имена субьекта".
        /// </summary>
        /// <returns>
        /// Расширение сертификата "Альтернативные имена субьекта" или пустой экземпляр типа <see cref="EvmeDex.Asn1.AlternativeNames"/> 
        /// если в сертификате это расширение отсутствует.
        /// Экземпляр AlternativeNames никогда не является нулевой ссылкой.
        /// </returns>
        [NotNull]
        public static AlternativeNames ExtractAlternativeNames([NotNull] this CertificateRequest certificateRequest) {
            return ExtractAlternativeNames(certificateRequest.CertificateExtensions);
        }

        /// <summary>
        /// Извлекает из расширенных свойств X509 типа <see cref="EvmeDex.Asn1.CertificateExtensions"/>
        /// представления расширения сертификата "Альтернативные имена субьекта".
        /// </summary>
        /// <returns>
        /// Расширение сертификата "Альтернативные имена субьекта" или пустой экземпляр типа <see cref="EvmeDex.Asn1.AlternativeNames"/> 
        /// если в сертификате это расширение отсутствует.
        /// Экземпляр AlternativeNames никогда не является нулевой ссылкой.
        /// </returns>
        [NotNull]
        public static AlternativeNames ExtractAlternativeNames([CanBeNull] this CertificateExtensions certExtensions) {
            // A null extension set is treated the same as a missing extension.
            if(certExtensions == null) {
                return AlternativeNames.Empty;
            }

            // Find result is cast directly, so an entry under this OID must be a
            // SubjectAlternativeNamesCE.
            var san = (SubjectAlternativeNamesCE)certExtensions.Find(SubjectAlternativeNamesCE.OID);

            if(san == null) {
                return AlternativeNames.Empty;
            }

            var altNames = new AlternativeNames();
            foreach(GeneralName name in san.GeneralNames) {
                // Only RFC 822 names and other-names are kept, and the other general-name kinds
                // are dropped. If there are several RFC 822 names, the last one wins.
                if(name is Rfc822GN) {
                    altNames.Rfc822Name = (Rfc822GN)name;
                } else if(name is OtherNameGN) {
                    altNames.AddOtherName((OtherNameGN)name);
                }
            }
            return altNames;
        }
    }
}
