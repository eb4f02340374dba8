/*
 * Requirement that an alternative name of a given kind is present. The constructor turns the given
 * type into an OID. Rfc822GN maps to the email address OID. A StringOGN subclass maps to the value
 * of its static OID field. Satisfied and ErrorMessage branch on that OID: the email OID means the
 * RFC 822 name, and any other OID means an other-name entry.
 */
using System;
using System.Reflection;
using EvmeDex.Asn1;

namespace EvmeDex.Enroll
{
    /// <summary>
    /// Проверка наличия обязательного альтернативного имени.
    /// </summary>
    public sealed class RequiredAltNameNPR : NamePolicyRequirement
    {
        private readonly Type generalNameType_;
        private readonly Oid requiredOtherNameId_;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="generalNameType">Тип элемента альтернативного имени.</param>
        /// <exception cref="ArgumentException">Неверное значение параметра generalNameType.</exception>
        public RequiredAltNameNPR(Type generalNameType)
        {
            generalNameType_ = generalNameType;
            
            if (generalNameType.Equals(typeof(Rfc822GN)))
            {
                // The email address OID stands in for the RFC 822 case, so later code tells this
                // case apart by comparing OIDs alone.
                requiredOtherNameId_ = KnownDnAttributes.EmailAddress;
            }
            else if (generalNameType.IsSubclassOf(typeof(StringOGN)))
            {
                // Reflection reads a public static field named exactly "OID". A subclass without
                // such a field makes GetField return null, and the next line then throws.
                FieldInfo fi = generalNameType.GetField("OID", BindingFlags.Static | BindingFlags.Public);
                // GetValue takes null because the field is static.
                requiredOtherNameId_ = (Oid)fi.GetValue(null);
            }
            else
            {
                throw new ArgumentException("Поддерживаются только типы Rfc822GN, StringOGN и его подтипы.");
            }
        }

        public bool Satisfied(AlternativeNames altNames)
        {
            if (requiredOtherNameId_.Equals(KnownDnAttributes.EmailAddress))
            {
                return altNames.Rfc822Name != null;
            }
            else
            {
                OtherNameGN othG = altNames.FindOtherName(requiredOtherNameId_);
                // The type must be equal, not merely derived. An other name with the right OID but
                // a different runtime type fails.
                return othG != null && othG.GetType().Equals(generalNameType_);
            }
        }

        public override string ErrorMessage
        {
            get
            {
                // The same OID test as in Satisfied selects the wording, so the message always
                // matches the check that was run.
                if (requiredOtherNameId_.Equals(KnownDnAttributes.EmailAddress))
                    return "Список альтернативных имен владельца сертификата должен содержать адрес электронной почты (RFC822 Name).";
                else
                    return string.Format("Список альтернативных имен владельца сертификата должен содержать '{0}'.", requiredOtherNameId_.ToString(true));
            }
        }
    }
}
