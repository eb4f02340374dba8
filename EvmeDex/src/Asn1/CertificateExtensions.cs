/*
 * Builds the list of a certificate's extensions from the library's X509Extensions. An entry whose
 * OID is listed in KnownExtensions becomes a typed subclass, and any other entry becomes a plain
 * CertificateExtension. Each typed subclass is created through reflection by its non-public
 * constructor that takes an X509Extension. A new extension type therefore needs both an entry in
 * the table and such a constructor. The finished list can be merged with another list, enumerated,
 * counted and searched by OID.
 */
using System;
using System.Linq;
using System.Reflection;

using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

namespace EvmeDex.Asn1
{
    /// <summary>
    /// Представляет список расширений X509.
    /// </summary>
	public class CertificateExtensions : System.Collections.Generic.IEnumerable<CertificateExtension>
	{
        /// <summary>
        /// Maps OIDs to the subclasses that parse them. Lookups depend on the Equals and
        /// GetHashCode of the Oid keys, and a duplicate key would make the collection initializer
        /// throw.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<Oid, Type> KnownExtensions 
            = new System.Collections.Generic.Dictionary<Oid, Type>
            {
                { KeyUsageCE.OID, typeof(KeyUsageCE) },
                { ExtendedKeyUsageCE.OID, typeof(ExtendedKeyUsageCE) },
                { SubjectKeyIdentifierCE.OID, typeof(SubjectKeyIdentifierCE) },
                { AuthorityKeyIdentifierCE.OID, typeof(AuthorityKeyIdentifierCE) },
                { CrlDistributionPointsCE.OID, typeof(CrlDistributionPointsCE) },
                { AuthorityInformationAccessCE.OID, typeof(AuthorityInformationAccessCE) },
                { SubjectAlternativeNamesCE.OID, typeof(SubjectAlternativeNamesCE) },
                { IssuerAlternativeNamesCE.OID, typeof(IssuerAlternativeNamesCE) },
                { BasicConstraintsCE.OID, typeof(BasicConstraintsCE) },
                { CertificatePoliciesCE.OID, typeof(CertificatePoliciesCE) },
                { SmimeCapabilitiesCE.OID, typeof(SmimeCapabilitiesCE) },
                { CertificateTemplateNameCE.OID, typeof(CertificateTemplateNameCE) },
                { CaVersionCE.OID, typeof(CaVersionCE) },
                { ValidataSubjectPrivateKeyIdentifierCE.OID, typeof(ValidataSubjectPrivateKeyIdentifierCE) },
                { PreviousCaCertificateHashCE.OID, typeof(PreviousCaCertificateHashCE) }
            };

		private readonly System.Collections.Generic.List<CertificateExtension> exts_;

        /// <summary>
        /// Создает пустой список наследий.
        /// </summary>
        public static CertificateExtensions Empty { get { return new CertificateExtensions(); } } 

        // Инициализация.
		private CertificateExtensions ()
		{
			exts_ = new System.Collections.Generic.List<CertificateExtension> ();
		}
        
        // Инициализирует список из наследий Bouncy Castle.
        internal CertificateExtensions(X509Extensions bcExtensions) : this()
        {
            // A null source leaves the list empty instead of failing.
            if (bcExtensions == null)
            {
                return;
            }

            // Спискок экземпляров наследия.
            exts_.Capacity = bcExtensions.GetExtensionOids().Length;
            // The OIDs and the extensions are walked by two enumerators in step. The loop stops at
            // whichever ends first, and each OID is paired with the extension looked up at the
            // same position.
            var oid = bcExtensions.ExtensionOids.GetEnumerator();
            var ext = bcExtensions.GetExtensionOids().Select(bcExtensions.GetExtension).GetEnumerator();
            while (oid.MoveNext() && ext.MoveNext())
            {
                // Разбор ASN.1 значения.
                Oid o = Oid.GetInstance(oid.Current);
                X509Extension e = ext.Current;

                // В зависимости от OID выбираем конструктор расширения.
                Type t;
                CertificateExtension extension;
                if (!KnownExtensions.TryGetValue(o, out t))
                {
                    // An unlisted OID keeps the raw value, whose ToString prints the octets as
                    // hex.
                    extension = new CertificateExtension(o, e);
                }
                else
                {
                    // Finds the non-public instance constructor with one X509Extension parameter.
                    // A parse failure inside it reaches the caller wrapped in a
                    // TargetInvocationException from Invoke, and it stops the whole list from
                    // being built.
                    var ctor = t.GetConstructor(System.Reflection.BindingFlags.NonPublic | 
                        System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(X509Extension) }, null);
                    extension = (CertificateExtension)ctor.Invoke(new Object[] { e });
                }

                // Добавляем построенное расширение в список.
                exts_.Add(extension);
            }
        }

        // Добавляет в этот список содержимое другего списка.
        internal void Add(CertificateExtensions extensions)
        {
            // Copies references, so both lists then share the same extension objects. Extensions
            // with the same OID are all kept.
            exts_.AddRange(extensions.exts_);
        }

        
        /// <summary>
        /// Возвращает количество наследий в списке.
        /// </summary>
        public Int32 Count 
        {
            get
            {
                return exts_.Count;
            }
        }
        
        /// <summary>
        /// Ищет расширение заданного типа.
        /// Возвращает null, если расширение не найдено.
        /// </summary>
        public CertificateExtension Find(Oid oid)
		{
            // Returns the first extension with an equal OID, so when two extensions share an OID
            // only the earlier one is found.
            return exts_.FirstOrDefault(ext => ext.Oid.Equals(oid));
		}


        #region Реализация IEnumerable<CertificateExtension> interface. 


        System.Collections.Generic.IEnumerator<CertificateExtension> System.Collections.Generic.IEnumerable<CertificateExtension>.GetEnumerator()
        {
            return exts_.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return exts_.GetEnumerator();
        }

        #endregion
	}
}
