/*
 * Parses the attribute set of a PKCS certificate request into a dictionary keyed by OID. A static
 * table maps known OIDs to RequestAttribute subclasses, which are created through their non-public
 * constructor that takes an AttributePkcs. Unknown OIDs become plain RequestAttribute objects. The
 * extensions from each CertificateExtensionsRA are merged into one CertificateExtensions, which a
 * property exposes. Nothing is added after construction.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;

namespace EvmeDex.Asn1
{
    /// <summary>
    ///   Коллекция для работы с атрибутами PKCS-запроса сертификата.
    /// </summary>
	public class RequestAttributes : IEnumerable<KeyValuePair<Oid, RequestAttribute>>, System.Collections.IEnumerable
	{
        /// <summary>
        /// Both extension OIDs map to the same class, so either form of the attribute is parsed the
        /// same way.
        /// </summary>
        private static readonly Dictionary<Oid, Type> KnownAttributes;

        static RequestAttributes()
        {
            // Capacity 5 matches the five entries added below.
            KnownAttributes = new Dictionary<Oid, Type>(5);
            KnownAttributes.Add(CertificateExtensionsRA.OID_MS, typeof(CertificateExtensionsRA));
            KnownAttributes.Add(CertificateExtensionsRA.OID_RSA, typeof(CertificateExtensionsRA));
            KnownAttributes.Add(EnrollmentCspRA.OID, typeof(EnrollmentCspRA));
            KnownAttributes.Add(OsVersionRA.OID, typeof(OsVersionRA));
            KnownAttributes.Add(ClientInfoRA.OID, typeof(ClientInfoRA));
        }

		private Dictionary<Oid, RequestAttribute> attrs_;
        /// <summary>
        /// The extensions from each extension attribute found in the set are added to this
        /// instance.
        /// </summary>
        private CertificateExtensions exts_ = CertificateExtensions.Empty;

		private RequestAttributes()
		{
			this.attrs_ = new Dictionary<Oid, RequestAttribute>();
		}

		internal RequestAttributes(Asn1Set bcAttributes)
			: this()
		{
            // A null set leaves the collection empty, the same as Empty.
            if (bcAttributes == null) return;

            for (int i = 0; i != bcAttributes.Count; i++)
            {
                var bcAttribute = AttributePkcs.GetInstance(bcAttributes[i]);
                var oid = new Oid(bcAttribute.AttrType);
                Type clrType;
                RequestAttribute ra;
                if (KnownAttributes.TryGetValue(oid, out clrType) == false)
                {
                    // ReSharper disable once RedundantArgumentName
                    ra = new RequestAttribute(bcAttribute: bcAttribute);
                }
                else
                {
                    // Finds the non-public instance constructor that takes exactly one
                    // AttributePkcs. Any exception thrown inside it comes out of Invoke wrapped in
                    // TargetInvocationException.
                    var ctor = clrType.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(AttributePkcs) }, null);
                    ra = (RequestAttribute)ctor.Invoke(new Object[] { bcAttribute });
                }
                // Dictionary.Add throws if the same OID appears twice in the set, so a duplicate
                // attribute fails the whole parse.
                this.attrs_.Add(oid, ra);
                var craRA = ra as CertificateExtensionsRA;
                if (craRA != null)
                {
                    // When both the MS and RSA extension attributes are present, both sets end up
                    // merged here.
                    this.exts_.Add(craRA.Extensions);
                }
            }
		}

		public static RequestAttributes Empty
		{
			get
			{
				// Each read returns a new, separate empty collection.
				return new RequestAttributes();
			}
		}

        /// <summary>
        ///   Количество атрибутов.
        /// </summary>
		public int Count
		{
			get
			{
				return this.attrs_.Count;
			}
		}

        /// <summary>
        ///   <code>true</code> в случае, если коллекцияв содержит атрибут с соответствующим идентификатором.
        /// </summary>
        /// <param name="oid">Идентификатор для проверки.</param>
        public bool Contains(Oid oid)
		{
			return this.attrs_.ContainsKey(oid);
		}

        /// <summary>
        ///   Индексатор для доступа к атрибутам запроса.
        /// </summary>
        /// <param name="oid">
        ///   Идентификатор атрибута.
        /// </param>
        public RequestAttribute this[Oid oid]
		{
			get
			{
				// Throws KeyNotFoundException for an OID that is absent, so call Contains first
				// when presence is unsure.
				return this.attrs_[oid];
			}
		}

        /// <summary>
        ///   Расширения
        /// </summary>
        public CertificateExtensions CertificateExtensions
        {
            get { return this.exts_; }
        }

        /// <summary>
        ///   Перечислитель.
        /// </summary>
		System.Collections.Generic.IEnumerator<KeyValuePair<Oid, RequestAttribute>>
			System.Collections.Generic.IEnumerable<KeyValuePair<Oid, RequestAttribute>>.GetEnumerator()
		{
			// The order of enumeration is whatever order the dictionary gives.
			return this.attrs_.GetEnumerator();
		}

        /// <summary>
        ///   Перечислитель.
        /// </summary>
		System.Collections.IEnumerator
			System.Collections.IEnumerable.GetEnumerator()
		{
			return this.attrs_.GetEnumerator();
		}
	}
}
