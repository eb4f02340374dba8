/*
 * Holds an ordered list of wrapped general names. The list comes either from the caller or from a
 * BouncyCastle GeneralNames, whose entries each go through GeneralName.CreateInstance. Lookups
 * work by tag, by exact runtime type or by other-name OID, and each returns the first match or
 * null. ToRawGeneralNames re-encodes the stored raw names, in list order, as one DER SEQUENCE, and
 * the Base64 export is built on that.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace EvmeDex.Asn1
{

    public class GeneralNames : IEnumerable<GeneralName>
    {

        public GeneralNames(List<GeneralName> names)
        {
            // The caller's list is kept by reference, so later changes to it show through Count,
            // enumeration, lookups and encoding.
            names_ = names;
        }

        internal GeneralNames(Org.BouncyCastle.Asn1.X509.GeneralNames bcNames)
        {
            var bcGeneralNames = bcNames.GetNames();
            names_ = new List<GeneralName>(bcGeneralNames.Length);
            foreach (var name in bcGeneralNames)
                names_.Add(GeneralName.CreateInstance(name));
        }

        public int Count => names_.Count;

        public IEnumerator<GeneralName> GetEnumerator()
        {
            return names_.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return names_.GetEnumerator();
        }

        public GeneralName Find(GeneralName.TypeTag typeTag)
        {
            // List.Find returns null when no name carries the tag.
            return names_.Find(new GeneralNameTypeTagMatch(typeTag).Matches);
        }

        public GeneralName Find(Type type)
        {
            // Runtime types must be exactly equal, so a subclass does not match its base:
            // Find(typeof(AsciiStringGN)) skips an Rfc822GN.
            return names_.Find(new GeneralNameTypeMatch(type).Matches);
        }

        public OtherNameGN FindOtherName(Oid otherNameOid)
        {
            foreach (var generalName in names_)
            {
                // Only OtherNameGN entries are checked; the first one whose OID equals the
                // argument wins, and null is returned otherwise.
                if (generalName is OtherNameGN otherNameGeneralName && otherNameGeneralName.Oid.Equals(otherNameOid))
                    return otherNameGeneralName;
            }

            return null;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < names_.Count; ++i)
            {
                sb.AppendFormat("[{0}] Имя: ", i + 1);
                sb.Append(names_[i].ToString());
                sb.Append("; ");
                sb.Append(Environment.NewLine);
            }

            // Each entry ends with "; " plus a newline, so cutting 2 plus the newline length
            // removes only the last entry's tail; with no names the result is "--нет--".
            return sb.Length > 0 ? sb.ToString(0, sb.Length - 2 - Environment.NewLine.Length) : "--нет--";
        }

        internal Org.BouncyCastle.Asn1.X509.GeneralNames ToRawGeneralNames()
        {
            var encVector = new Org.BouncyCastle.Asn1.Asn1EncodableVector();
            foreach (var generalName in names_)
                encVector.Add(generalName.RawGeneralName);

            // Wrapping the vector in a DerSequence gives GetInstance the SEQUENCE shape it parses
            // as GeneralNames.
            return Org.BouncyCastle.Asn1.X509.GeneralNames.GetInstance(
                new Org.BouncyCastle.Asn1.DerSequence(encVector));
        }

        /// <summary>
        /// Этот метод нужен только для поддержки механизма XEnroll
        /// </summary>
        [Obsolete("Этот метод нужен только для поддержки механизма XEnroll")]
        public string ToBase64GeneralNames()
        {
            // Hands the DER structure from ToRawGeneralNames to the Base64 helper.
            return Helpers.Base64.Encode(ToRawGeneralNames());
        }


        class GeneralNameTypeTagMatch
        {

            GeneralName.TypeTag typeTag_;

            public GeneralNameTypeTagMatch(GeneralName.TypeTag typeTag)
            {
                typeTag_ = typeTag;
            }

            public bool Matches(GeneralName generalName)
            {
                return generalName.Type.Equals(typeTag_);
            }
        }

        class GeneralNameTypeMatch
        {

            readonly Type type_;

            public GeneralNameTypeMatch(Type type)
            {
                type_ = type;
            }

            public bool Matches(GeneralName generalName)
            {
                return generalName.GetType().Equals(type_);
            }
        }


        readonly List<GeneralName> names_;
    }
}
