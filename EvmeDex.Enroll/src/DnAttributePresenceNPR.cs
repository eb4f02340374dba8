/*
 * Requires that a given DN attribute is either present or absent, as chosen by the
 * PresenceRequirement a subclass passes to the protected constructor. Satisfied asks
 * DistinguishedName.HasAttribute and inverts the answer for Forbidden. ErrorMessage builds the
 * matching text from the same switch.
 */
using System;
using EvmeDex.Asn1;

namespace EvmeDex.Enroll
{
    /// <summary>
    /// Требование присутствует ли в DN сертификата определенный атрибут.
    /// </summary>
    public class DnAttributePresenceNPR : NamePolicyRequirement
    {
        /// <summary>
        /// The constructor is protected, so only subclasses create instances;
        /// DnAttributeNotEmptyNPR, for example, always passes Required.
        /// </summary>
        protected DnAttributePresenceNPR(Oid dnAttributeId, PresenceRequirement presence)
        {
            DnAttributeId = dnAttributeId;
            presence_ = presence;
        }

        public Oid DnAttributeId { get; private set; }

        public bool Satisfied(DistinguishedName dn)
        {
            switch (presence_)
            {
                case PresenceRequirement.Required:
                    return dn.HasAttribute(DnAttributeId);
                case PresenceRequirement.Forbidden:
                    return !dn.HasAttribute(DnAttributeId);
                default:
                    // This branch is reached only for a value outside Required and Forbidden.
                    // ErrorMessage throws for the same values.
                    throw new ArgumentException(string.Format("Неизвестное значение перечислимого типа DnAttributePresenceNPR.PresenceRequirement: {0}.", presence_));
            }
        }

        public override string ErrorMessage
        {
            get
            {
                string presencePart;
                switch (presence_)
                {
                    case PresenceRequirement.Required:
                        // For Required the {1} slot stays empty. For Forbidden "не " is inserted,
                        // giving "... не должен присутствовать ...".
                        presencePart = "";
                        break;
                    case PresenceRequirement.Forbidden:
                        presencePart = "не ";
                        break;
                    default:
                        throw new ArgumentException(string.Format("Неизвестное значение перечислимого типа DnAttributePresenceNPR.PresenceRequirement: {0}.", presence_));
                }
                return string.Format("Атрибут имени владельца сертификата '{0}' {1}должен присутствовать в запросе.", DnAttributeId.ToString(true), presencePart);
            }
        }

        /// <summary>
        /// The values start at 1, so the default zero value is no member and would throw in both
        /// switches.
        /// </summary>
        protected enum PresenceRequirement
        {
            Required = 1,
            Forbidden = 2
        }

        private readonly PresenceRequirement presence_;
    }
}
