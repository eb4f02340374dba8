/*
 * Wraps a request attribute whose single value is an IA5 string, and ToString returns that string
 * as stored.
 */
using System;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;

namespace EvmeDex.Asn1
{
	public class OsVersionRA : RequestAttribute
    {
        internal OsVersionRA(AttributePkcs bcAttribute)
            : base(bcAttribute)
        {
            if ((bcAttribute.AttrValues).Count != 1) throw new ArgumentException("Поддерживаются только атрибуты с единственным значением.");
            // The only value must be an IA5 string.
            this.ver_ = DerIA5String.GetInstance(bcAttribute.AttrValues[0]);
        }

        internal OsVersionRA(string osVersion)
            : this(RequestAttribute.Encode(OID.Raw, new DerIA5String(osVersion)))
        { }

        /// <summary>
        /// Builds the text from the running system: three version components, a dot, then the
        /// platform enum's number. Example: version 10.0.19045.0 on Win32NT (2) gives
        /// "10.0.19045.2".
        /// </summary>
        internal OsVersionRA()
            : this(string.Format("{0}.{1}", System.Environment.OSVersion.Version.ToString(3), System.Environment.OSVersion.Platform.ToString("D")))
        { }

        /// <summary>
        ///   Несущий Объект Идентификатора Объекта (OID).
        /// </summary>
        public static readonly Oid OID = new Oid("1.3.6.1.4.1.311.13.2.3"); //OID of OperatingSystemVersion

        private readonly DerIA5String ver_;

        public override string ToString()
        {
            return this.ver_.GetString();
        }
	}
}
