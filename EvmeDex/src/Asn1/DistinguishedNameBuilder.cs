/*
 * Collects DN attributes keyed by OID, with at most one value per OID, and turns them into a
 * DistinguishedName. The output order comes from a caller-supplied OID list, not from insertion
 * order, and OIDs absent from that list are dropped.
 */
using System;
using System.Collections.Generic;

namespace EvmeDex.Asn1
{

    public class DistinguishedNameBuilder
    {

        public DistinguishedNameBuilder()
        {
            dnAttrs_ = new Dictionary<Oid, string>();
        }

        public DistinguishedNameBuilder(DistinguishedName dn) :
            this()
        {
            // Dictionary.Add throws ArgumentException if the source DN repeats an OID, for example
            // two OU values.
            foreach (var attr in dn.Attributes)
                dnAttrs_.Add(attr.Key, attr.Value);
        }

        public void AppendOrReplace(Oid dnAttrOid, string dnAttrValue)
        {
            // Removing first keeps Add from throwing on an existing key; Remove on a missing key
            // does nothing.
            dnAttrs_.Remove(dnAttrOid);
            dnAttrs_.Add(dnAttrOid, dnAttrValue);
        }

        public void Remove(Oid dnAttrOid)
        {
            dnAttrs_.Remove(dnAttrOid);
        }

        public void Clear()
        {
            dnAttrs_.Clear();
        }

        public DistinguishedName ToDistinguishedName(IList<Oid> dnAttributesOrdering)
        {
            var dnAttrs = new global::System.Collections.Generic.List<KeyValuePair<Oid, string>>(dnAttributesOrdering.Count);
            string dnAttrValue;
            foreach (var dnAttrOid in dnAttributesOrdering)
            {
                dnAttrs_.TryGetValue(dnAttrOid, out dnAttrValue);
                // TryGetValue leaves null for an absent OID, so absent, null and empty values are
                // all skipped; a whitespace-only value passes this check and is trimmed to empty.
                if (string.IsNullOrEmpty(dnAttrValue))
                    continue;
                dnAttrs.Add(new KeyValuePair<Oid, string>(dnAttrOid, dnAttrValue.Trim()));
            }

            return new DistinguishedName(dnAttrs);
        }

        public DistinguishedName ToDistinguishedName()
        {
            return ToDistinguishedName(DnAttributesOrdering.TelnoVik);
        }

        readonly Dictionary<Oid, string> dnAttrs_;
    }
}
