/*
 * Exposes named subject attributes of a distinguished name. Each property looks up one known
 * attribute through the name's indexer on every read, so nothing is copied or cached here.
 */
using System;

using EvmeDex.Asn1;

namespace EvmeDex.Enroll.Client
{
    public class ImmutableSubjectName
    {
        private readonly DistinguishedName dn_;

        /// <summary>
        /// Internal, so instances are created only inside this assembly, as ImmutableRequestForm
        /// does from decoded request data. A null name is refused, so every property can index it.
        /// </summary>
        internal ImmutableSubjectName([NotNull] DistinguishedName dn)
        {
            if (dn == null)
            {
                throw new ArgumentNullException("dn");
            }

            dn_ = dn;
        }

        public string CommonName
        {
            get
            {
                return dn_[KnownDnAttributes.CommonName];
            }
        }

        /// <summary>
        /// Fio returns the Surname attribute's value.
        /// </summary>
        public string Fio
        {
            get
            {
                return dn_[KnownDnAttributes.Surname];
            }
        }

        /// <summary>
        /// Inn returns the attribute of the same name, read as a string with no parsing.
        /// </summary>
        public string Inn
        {
            get
            {
                return dn_[KnownDnAttributes.Inn];
            }
        }

        public string Title
        {
            get
            {
                return dn_[KnownDnAttributes.Title];
            }
        }

        public string Organization
        {
            get
            {
                return dn_[KnownDnAttributes.Organization];
            }
        }

        public string OrganizationalUnit
        {
            get
            {
                return dn_[KnownDnAttributes.OrganizationalUnit];
            }
        }

        /// <summary>
        /// PostalAddress returns the UnstructuredAddress attribute, not a structured postal one.
        /// </summary>
        public string PostalAddress
        {
            get
            {
                return dn_[KnownDnAttributes.UnstructuredAddress];
            }
        }

        public string Email
        {
            get
            {
                return dn_[KnownDnAttributes.EmailAddress];
            }
        }

        public string Locality
        {
            get
            {
                return dn_[KnownDnAttributes.Locality];
            }
        }

        public string State
        {
            get
            {
                return dn_[KnownDnAttributes.State];
            }
        }

        public string Country
        {
            get
            {
                return dn_[KnownDnAttributes.Country];
            }
        }

        /// <summary>
        /// The two Fss properties each read their own known attribute, in the same way as the
        /// standard ones above.
        /// </summary>
        public string FssInsurantRegNumber
        {
            get
            {
                return dn_[KnownDnAttributes.FssInsurantRegNumber];
            }
        }

        public string FssSubdivisionCode
        {
            get
            {
                return dn_[KnownDnAttributes.FssSubdivisionCode];
            }
        }
    }
}
