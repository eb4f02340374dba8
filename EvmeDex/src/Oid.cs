/*
 * Holds an OID as its dotted string, and equality, hashing and ordering all use that string alone,
 * so equal text makes instances interchangeable as dictionary keys. The name is looked up in
 * OidRepository on each access, and Raw creates a new DerObjectIdentifier on every call.
 */
using System;
using Org.BouncyCastle.Asn1;

namespace EvmeDex
{
    public class Oid : IEquatable<Oid>, IComparable<Oid>
    {

        public static Oid GetInstance(object obj)
        {
            // Null yields null, and an existing Oid is returned as the same instance.
            if (obj is null || obj is Oid) return (Oid)obj;
            if (obj is DerObjectIdentifier identifier) return new Oid(identifier);
            if (obj is string str) return new Oid(str);
            throw new ArgumentException(string.Format("Передан объект неизвестного типа: {0}.", obj.GetType().Name));
        }

        internal Oid(DerObjectIdentifier bcOid)
        {
            oid_ = bcOid.Id;
        }

        public Oid(string oid)
        {
            // The string is stored without a format check; Raw is where it becomes a
            // DerObjectIdentifier.
            oid_ = oid;
        }

        // Name of the OID.
        public string Name => OidRepository.Instance.ResolveName(this);

        // Dot-formed string of the OID.
        public string Value => oid_;

        internal DerObjectIdentifier Raw => new DerObjectIdentifier(oid_);

        private readonly string oid_;

        public string ToString(bool resolve2name)
        {
            // With resolve2name the result is "Name (Value)", and without it just the dotted
            // string.
            return resolve2name ? string.Format("{0} ({1})", Name, Value) : Value;
        }

        public override string ToString()
        {
            return ToString(false);
        }

        public override int GetHashCode()
        {
            return oid_.GetHashCode();
        }

        public override bool Equals(object other)
        {
            return Equals(other as Oid);
        }

        public bool Equals(Oid other)
        {
            return other != null && string.Equals(this.oid_, other.oid_);
        }

        public int CompareTo(Oid other)
        {
            return oid_.CompareTo(other.oid_);
        }

    }
}
