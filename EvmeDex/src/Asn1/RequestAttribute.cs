/*
 * Wraps a PKCS attribute, an OID plus a SET of values, taken from a certificate request. Encode
 * lets subclasses build such an attribute around a single value. EncodedValues re-encodes each
 * value of the set into its own byte array in set order, and ToString prints those arrays as
 * numbered hex entries.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Math;
using EvmeDex.Helpers;
using System;
using System.Collections.Generic;
using System.Text;

namespace EvmeDex.Asn1
{
    public class RequestAttribute
    {

        protected static AttributePkcs Encode(DerObjectIdentifier attrId, Asn1Encodable attrValue)
        {
            // The single value is wrapped in a DerSet because the attribute's values field is a
            // SET OF.
            return AttributePkcs.GetInstance(new DerSequence(attrId, new DerSet(attrValue)));
        }

        internal RequestAttribute(AttributePkcs bcAttribute)
        {
            attr_ = bcAttribute;
        }

        internal AttributePkcs Raw => attr_;

        public Oid Oid => new Oid(attr_.AttrType);

        /// <remarks>
        /// Atttribute is a SEQUENCE {attrType Oid; attrValues SET OF SomeType}
        /// </remarks>
        public List<byte[]> EncodedValues
        {
            get
            {
                var values = attr_.AttrValues;
                var encoded = new List<byte[]>(values.Count);
                for (int i = 0; i != values.Count; i++)
                    encoded.Add(values[i].GetEncoded());
                return encoded;
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // EncodedValues builds a new list on each access, so this loop re-encodes everything
            // per check and per index; with 3 values, that is 4 condition checks plus 3 lookups,
            // or 7 builds.
            for (int i = 0; i < EncodedValues.Count; ++i)
            {
                sb.Append("[" + (i + 1).ToString() + "] Значение: ");
                sb.Append(Hex.Encode(EncodedValues[i], 4));
                sb.Append(Environment.NewLine);
            }

            // Only the trailing newline is cut; an attribute with no values prints "--нет--".
            return sb.Length > 0 ? sb.ToString(0, sb.Length - Environment.NewLine.Length) : "--нет--";
        }

        private AttributePkcs attr_;
    }

}
