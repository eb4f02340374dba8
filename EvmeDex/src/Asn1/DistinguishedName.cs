using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

namespace EvmeDex.Asn1
{

    /// <summary>
    /// Отличительное имя - набор атрибутов, однозначно (глобально в мировом масштабе) идентифицирующий какой-либо объект.
    /// </summary>
    /// <remarks>
    /// В случае сертификата, список отличительных имен формируется следующим образом:
    /// старшие атрибуты добавляются в конец списка (становятся 1-ми), младшие - в начало (становятся последними).
    /// </remarks>
    public class DistinguishedName
    {

        /// <summary>
        /// Text styles for ToDirectoryString and encoding styles for ToRawX509Name; Default,
        /// Microsoft and Cpuc share one value encoding and differ only in text form.
        /// </summary>
        public enum RepresentationStyle
        {

            /// <summary>
            /// Стиль представления, принятый в .NET.
            /// </summary>
            Default,

            /// <summary>
            /// Стиль кодирования для использования в XEnroll.
            /// </summary>
            XEnroll,

            /// <summary>
            /// Стиль представления Microsoft, без кавычек.
            /// </summary>
            Microsoft,

            /// <summary>
            /// Стиль представления КриптоПРО УЦ, с кавычками.
            /// Совпадает со стилем Microsoft, за исключением обрамления атрибутов кавычками.
            /// </summary>
            Cpuc
        }


        public override string ToString()
        {
            // Default style: attribute names resolved through OidRepository, order reversed, no
            // quoting.
            return ToDirectoryString(RepresentationStyle.Default);
        }

        /// <summary>
        /// Получить строковое представление для отличительного имени.
        /// </summary>
        public string ToDirectoryString(RepresentationStyle style)
        {
            // Each style fixes name mapping, order, delimiter and quoting; an unknown enum value
            // throws ArgumentException rather than falling back.
            switch (style)
            {
                case RepresentationStyle.Default:
                    return ToDirectoryString(null, reverse: true, rdnDelimiter: ", ", escapeSpecialChars: false);
                case RepresentationStyle.XEnroll:
                    return ToDirectoryString(DnAttributesNaming.XEnroll, reverse: false, rdnDelimiter: ";", escapeSpecialChars: true);
                case RepresentationStyle.Microsoft:
                    return ToDirectoryString(DnAttributesNaming.Microsoft, reverse: true, rdnDelimiter: ",", escapeSpecialChars: true);
                case RepresentationStyle.Cpuc:
                    // Microsoft naming, order and delimiter, with values quoted.
                    return ToDirectoryString(DnAttributesNaming.Microsoft, reverse: true, rdnDelimiter: ",", escapeSpecialChars: true);
                default:
                    throw new ArgumentException(
                        string.Format("Неизвестное значение перечислимого типа EvmeDex.Asn1.DistinguishedName.RepresentationStyle: {0}.",
                            style));
            }
        }

        /// <summary>
        /// A null map means resolve names via Oid.Name; a non-null map replaces only the OIDs it
        /// contains and leaves the rest dotted.
        /// </summary>
        private string ToDirectoryString(
            IDictionary<Oid, string> dnAttrNaming, bool reverse,
            string rdnDelimiter, bool escapeSpecialChars)
        {
            // Works on a copy so that reversing never changes the stored order.
            var dnAttributes = dnAttrs_.GetRange(0, dnAttrs_.Count);
            if (reverse)
                dnAttributes.Reverse();

            var sb = new StringBuilder();
            foreach (var dnAttr in dnAttributes)
            {
                var dnAttrName = dnAttr.Key.Value;
                if (dnAttrNaming == null)
                    dnAttrName = dnAttr.Key.Name;
                else if (dnAttrNaming.ContainsKey(dnAttr.Key))
                    dnAttrName = dnAttrNaming[dnAttr.Key];

                var dnAttrValue = dnAttr.Value;
                // A value is quoted only when it holds a special char. For example a"b,c becomes
                // "a""b,c".
                if (escapeSpecialChars && dnAttrValue.IndexOfAny(dnNameSpecialChars) != -1)
                {
                    // use 2-chars representation ("") instead of \" which breaks DN parsing

                    dnAttrValue = dnAttrValue.Replace("\"", "\"\"");
                    dnAttrValue = dnAttrValue.Insert(0, "\"");
                    dnAttrValue = dnAttrValue.Insert(dnAttrValue.Length, "\"");
                }

                sb.Append(dnAttrName);
                sb.Append("=");
                sb.Append(dnAttrValue);
                sb.Append(rdnDelimiter);
            }

            // Trims the trailing delimiter; an empty name gives an empty string, not the bare
            // delimiter.
            return sb.Length > 0 ? sb.ToString(0, sb.Length - rdnDelimiter.Length) : string.Empty;
        }

        internal X509Name ToRawX509Name()
        {
            return ToRawX509Name(RepresentationStyle.Default);
        }

        /// <summary>
        /// Only XEnroll changes the value encoding; the other styles use the BouncyCastle default
        /// converter.
        /// </summary>
        internal X509Name ToRawX509Name(RepresentationStyle style)
        {
            switch (style)
            {
                case RepresentationStyle.Default:
                case RepresentationStyle.Microsoft:
                case RepresentationStyle.Cpuc:
                    return ToRawX509Name(new X509DefaultEntryConverter());
                case RepresentationStyle.XEnroll:
                    return ToRawX509Name(new XEnrollStyleX509EntryConverter());
                default:
                    throw new ArgumentException(
                        string.Format("Неизвестное значение перечислимого типа EvmeDex.Asn1.DistinguishedName.RepresentationStyle: {0}.",
                            style));
            }
        }

        private X509Name ToRawX509Name(X509NameEntryConverter nameEntryConverter)
        {
            // Oids and values go in stored order, so the encoded name keeps the same order as
            // Attributes.
            var dnAttrOids = new global::System.Collections.ArrayList(dnAttrs_.Count);
            var dnAttrValues = new global::System.Collections.ArrayList(dnAttrs_.Count);
            foreach (var attr in dnAttrs_)
            {
                dnAttrOids.Add(attr.Key.Raw);
                dnAttrValues.Add(attr.Value);
            }

            return new X509Name(dnAttrOids, dnAttrValues, nameEntryConverter);
        }

        public static DistinguishedName Blank
        {
            get { return new DistinguishedName(); }
        }

        private DistinguishedName()
        {
            dnAttrs_ = new List<KeyValuePair<Oid, string>>();
        }

        /// <summary>
        /// Assumes every value from the BouncyCastle name is a string; the cast throws otherwise.
        /// </summary>
        internal DistinguishedName(X509Name bcName) :
            this()
        {
            var dnAttrOids = bcName.GetOidList();
            var dnAttrValues = bcName.GetValueList();
            for (var i = 0; i < dnAttrOids.Count; ++i)
                dnAttrs_.Add(new KeyValuePair<Oid, string>(Oid.GetInstance(dnAttrOids[i]), (string)dnAttrValues[i]));
        }

        internal DistinguishedName(IEnumerable<KeyValuePair<Oid, string>> dnAttrs) :
            this()
        {
            dnAttrs_.AddRange(dnAttrs);
        }

        /// <summary>
        /// List of the attributes in the big-endian order.
        /// </summary>
        public IEnumerable<KeyValuePair<Oid, string>> Attributes => dnAttrs_;

        /// <summary>
        /// Present for the dn oid or not.
        /// </summary>
        public bool HasAttribute(Oid oid)
        {
            // Matches by OID text, so two OIDs with equal dotted strings are the same attribute.
            return dnAttrs_.Exists(new DnAttrOidMatch(oid).Matches);
        }

        /// <summary>
        /// The first attribute value with the given oid.
        /// </summary>
        [CanBeNull]
        public string this[Oid oid]
        {
            get
            {
                // With repeated OIDs only the first value is returned; null when the OID is
                // absent.
                var i = dnAttrs_.FindIndex(new DnAttrOidMatch(oid).Matches);
                return i == -1 ? null : dnAttrs_[i].Value;
            }
        }


        /// <summary>
        /// Compares each value with the value in the same place among the other side's values of its
        /// OID. IsEmpty is true only when every value on either side has an equal one there.
        /// </summary>
        public class Diff
        {

            readonly List<Oid> equalAttrIds_ = new List<Oid>();
            readonly List<Oid> nonMatchedAttrIds_ = new List<Oid>();

            public Diff(DistinguishedName lhs, DistinguishedName rhs)
            {
                var seenAttrIds = new List<Oid>();
                foreach (var lhsAttr in lhs.Attributes)
                {
                    // A missing OID (or fewer values of it) on the other side gives null, which never
                    // equals a value, so it counts as non-matching.
                    seenAttrIds.Add(lhsAttr.Key);
                    if (!lhsAttr.Value.Equals(rhs.ValueAt(lhsAttr.Key, seenAttrIds.FindAll(lhsAttr.Key.Equals).Count - 1)))
                        AddNonMatchedAttrId(lhsAttr.Key);
                    else
                        equalAttrIds_.Add(lhsAttr.Key);
                }

                // Second pass catches OIDs (or extra values of them) present only in rhs; equal ones
                // were already recorded from lhs.
                seenAttrIds.Clear();
                foreach (var rhsAttr in rhs.Attributes)
                {
                    seenAttrIds.Add(rhsAttr.Key);
                    if (!rhsAttr.Value.Equals(lhs.ValueAt(rhsAttr.Key, seenAttrIds.FindAll(rhsAttr.Key.Equals).Count - 1)))
                        AddNonMatchedAttrId(rhsAttr.Key);
                }
            }

            void AddNonMatchedAttrId(Oid id)
            {
                // Keeps the list free of duplicates, since an OID can fail in both passes.
                if (!nonMatchedAttrIds_.Contains(id))
                    nonMatchedAttrIds_.Add(id);
            }

            public bool IsEmpty => nonMatchedAttrIds_.Count == 0;
            public ReadOnlyCollection<Oid> EqualDnAttributes => equalAttrIds_.AsReadOnly();
            public ReadOnlyCollection<Oid> NonMatchedDnAttributes => nonMatchedAttrIds_.AsReadOnly();
        }

        /// <summary>
        /// The value in the given place (from 0) among the values of the oid; null when there are fewer.
        /// </summary>
        string ValueAt(Oid oid, int place)
        {
            var values = dnAttrs_.FindAll(new DnAttrOidMatch(oid).Matches);
            return place < values.Count ? values[place].Value : null;
        }

        /// <summary>
        /// Объекты, с помощью которого выполняется функция Compare
        /// </summary>
        /// <example>
        /// DistinguishedName byProfile = ....;
        /// DistinguishedName byRequest = ....;
        /// bool x = DistinguishedName.Compare(byProfile, byRequest).IsEmpty
        /// </example>
        /// <param name="lhs"></param>
        /// <param name="rhs"></param>
        public static Diff Compare(DistinguishedName lhs, DistinguishedName rhs)
        {
            return new Diff(lhs, rhs);
        }

        class XEnrollStyleX509EntryConverter : X509NameEntryConverter
        {

            public override Asn1Object GetConvertedValue(DerObjectIdentifier oid, string value)
            {
                // A leading '#' marks a hex-encoded value; it is decoded as-is whatever the OID.
                if (value.Length > 0 && value[0] == '#')
                {
                    try
                    {
                        return base.ConvertHexEncoded(value, 1);
                    }
                    catch (global::System.IO.IOException e)
                    {
                        // Wraps the IOException so the message names the OID that failed.
                        throw new Exception(
                            string.Format("Не удалось перекодировать атрибут с идентификатором {0}.", oid.Id),
                            e);
                    }
                }

                if (oid.Equals(X509Name.EmailAddress) ||
                    oid.Equals(X509Name.DC))
                {
                    return new DerIA5String(value);
                }

                if (oid.Equals(X509Name.DateOfBirth)) //accept time string as well as # (for compatibility)
                {
                    return new DerGeneralizedTime(value);
                }

                if (oid.Equals(X509Name.C) ||
                    oid.Equals(X509Name.SerialNumber) ||
                    oid.Equals(X509Name.DnQualifier) ||
                    oid.Equals(X509Name.UnstructuredName) ||
                    // functionally, these should use DerNumericString, but Microsoft's AD
                    // needs them to use DerPrintableString
                    oid.Equals(KnownDnAttributes.FssInsurantRegNumber.Raw) ||
                    oid.Equals(KnownDnAttributes.FssSubdivisionCode.Raw) ||
                    oid.Equals(KnownDnAttributes.Inn.Raw)) // 10,12-digits INN
                {
                    return new DerPrintableString(value);
                }

                // Every attribute not listed above falls back to BMPString.
                return new DerBmpString(value);
            }
        }

        class DnAttrOidMatch
        {

            readonly Oid oid_;

            public DnAttrOidMatch(Oid oid)
            {
                oid_ = oid;
            }

            public bool Matches(KeyValuePair<Oid, string> dnAttr)
            {
                return dnAttr.Key.Equals(oid_);
            }
        }


        /// <summary>
        /// A value holding any of these chars is quoted when escaping is on.
        /// </summary>
        private static readonly char[] dnNameSpecialChars = { ',', '+', '"', '\\', '<', '>', ';', '#', '=' };

        private readonly List<KeyValuePair<Oid, string>> dnAttrs_;
    }
}
