namespace EvmeDex.Asn1
{
	using System;
	using System.Collections.Generic;

	using Org.BouncyCastle.Asn1;
	using Org.BouncyCastle.Asn1.X509;

	using EvmeDex.Helpers;

	/// <summary>
	/// Элемент альтернативного имени, согласно
	/// ITU.T X.509
	/// .
	/// </summary>
	public abstract class GeneralName
	{
		/// <summary>
		/// Типы GeneralName, идентифицируемые кодом типа.
		/// </summary>
		public enum TypeTag
		{
			/// <summary>
			/// otherName, согласно
			/// ITU.T X.509
			/// .
			/// </summary>
			OtherName,
			/// <summary>
			/// rfc822name: IA5String
			/// .
			/// </summary>
			Rfc822Name,
			/// <summary>
			/// dNSName: IA5String
			/// .
			/// </summary>
			DnsName,
			/// <summary>
			/// x400Address
			/// .
			/// </summary>
			X400Address,
			/// <summary>
			/// directoryName: имя согласно ASN.1, например RFC2253
			/// .
			/// </summary>
			DirectoryName,
			/// <summary>
			/// ediPartyName
			/// .
			/// </summary>
			EdiPartyName,
			/// <summary>
			/// Uniform Resource Identifier: IA5String
			/// .
			/// </summary>
			Uri,
			/// <summary>
			/// IP адрес: OCTET STRING
			/// .
			/// </summary>
			IpAddress,
			/// <summary>
			/// Registered OID.
			/// </summary>
			RegisteredId
		};

		/// <summary>
		/// Словарь известных значений поля otherName в альтернативном имени.
		/// </summary>
		public static readonly Dictionary<Oid, Type> KnownOtherNames;
		/// <summary>
		/// Maps otherName type OIDs to wrapper classes. Each registered type must derive from
		/// OtherNameGN and have a non-public instance constructor taking a BouncyCastle
		/// GeneralName. A duplicate OID makes Add throw and fails type initialization.
		/// </summary>
		static GeneralName()
		{
			// 7 is only the initial capacity and equals the number of entries added below.
			KnownOtherNames = new Dictionary<Oid, Type>(7);
			KnownOtherNames.Add(PrincipalNameOGN.OID, typeof(PrincipalNameOGN));
			KnownOtherNames.Add(KonturExternClientIdOGN.OID, typeof(KonturExternClientIdOGN));
			KnownOtherNames.Add(KonturExternIfnsIdOGN.OID, typeof(KonturExternIfnsIdOGN));
			KnownOtherNames.Add(KonturExternOpfrIdOGN.OID, typeof(KonturExternOpfrIdOGN));
			KnownOtherNames.Add(KonturExternStatIdOGN.OID, typeof(KonturExternStatIdOGN));
			KnownOtherNames.Add(KonturExternRtnIdOGN.OID, typeof(KonturExternRtnIdOGN));
			KnownOtherNames.Add(TrustPortalServiceIdOGN.OID, typeof(TrustPortalServiceIdOGN));
		}

		internal static GeneralName CreateInstance(Org.BouncyCastle.Asn1.X509.GeneralName bcName)
		{
			// The enum members follow the X.509 GeneralName tag numbers 0 to 8 in order.
			// Reordering them breaks this cast and the Type property.
			var tag = (TypeTag) bcName.TagNo;

			switch (tag)
			{
				case TypeTag.OtherName:
					var otherName = Asn1Sequence.GetInstance(bcName.Name);
					// The first element of an otherName sequence is its type-id OID.
					var type = Oid.GetInstance(DerObjectIdentifier.GetInstance(otherName[0]));
					Type fieldType;
					if(!KnownOtherNames.TryGetValue(type, out fieldType))
					{
						// OIDs that are not registered fall back to the generic OtherNameGN.
						return new OtherNameGN(bcName);
					}
					// Only non-public constructors are searched. A registered type with just a
					// public one yields null here, and the Invoke call then throws.
					var constructor = fieldType.GetConstructor(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
						null, new[] { typeof(Org.BouncyCastle.Asn1.X509.GeneralName) }, null);
					return (OtherNameGN) constructor.Invoke(new object[] { bcName });
				case TypeTag.Rfc822Name:
					return new Rfc822GN(bcName);
				case TypeTag.DnsName:
					// dNSName and URI share one wrapper. Type tells them apart.
					return new AsciiStringGN(bcName);
				case TypeTag.X400Address:
					// X400Address, EdiPartyName and IpAddress names are not handled and always
					// throw.
					throw new NotImplementedException("X400Address general name");
				case TypeTag.DirectoryName:
					return new DirectoryNameGN(bcName);
				case TypeTag.EdiPartyName:
					throw new NotImplementedException("EdiPartyName general name");
				case TypeTag.Uri:
					return new AsciiStringGN(bcName);
				case TypeTag.IpAddress:
					throw new NotImplementedException("IpAddress general name");
				case TypeTag.RegisteredId:
					return new RegisteredIdGN(bcName);
				default:
					// Reached for tag numbers outside 0 to 8.
					throw new ArgumentException(string.Format("Неизвестное значение кода типа GeneralName - {0}.", tag));
			}
		}

		private Org.BouncyCastle.Asn1.X509.GeneralName gn_;

		/// <summary>
		/// Конструктор производных классов.
		/// </summary>
		/// <param name="bcName">Representation of a GeneralName object
		/// from BouncyCastle.</param>
		protected GeneralName(Org.BouncyCastle.Asn1.X509.GeneralName bcName)
		{
			gn_ = bcName;
		}

		/// <summary>
		/// Тип элемента альтернативного имени.
		/// </summary>
		public TypeTag Type
		{
			get
			{
				// Derived from the stored tag number on every call.
				return (TypeTag) gn_.TagNo;
			}
		}

		/// <summary>
		/// Значение элемента альтернативного имени.
		/// </summary>
		/// <returns>Строковое представление элемента альтернативного имени.</returns>
		public abstract override string ToString();

		internal Org.BouncyCastle.Asn1.X509.GeneralName RawGeneralName
		{
			get
			{
				return gn_;
			}
		}
	}

	/// <summary>
	/// Специальное расширение, согласно
	/// ITU.T X.509
	/// .
	/// </summary>
	public class OtherNameGN : GeneralName
	{
		/// <summary>
		/// Идентификатор типа расширения.
		/// </summary>
		protected Oid oid_;

		/// <summary>
		/// Значение специального расширения.
		/// </summary>
		protected Asn1Object value_;

		/// <summary>
		/// Конструктор производных классов.
		/// </summary>
		internal OtherNameGN(Org.BouncyCastle.Asn1.X509.GeneralName bcName)
			: base(bcName)
		{
			// Runs after the base constructor has stored bcName, so Type already reflects it.
			if (this.Type != TypeTag.OtherName)
			{
				throw new ArgumentException("Конструктор OtherNameGN принимает только GeneralName типа OtherName.");
			}

			var otherName = Asn1Sequence.GetInstance(bcName.Name);
			this.oid_ = new Oid(DerObjectIdentifier.GetInstance(otherName[0]));
			// The value is the explicitly tagged second element, unwrapped by GetObject. A second
			// element that is not tagged makes the cast throw.
			this.value_ = ((Asn1TaggedObject) otherName[1]).GetObject();
		}

		/// <summary>
		/// Идентификатор типа расширения.
		/// </summary>
		public Oid Oid
		{
			get
			{
				return this.oid_;
			}
		}

		/// <summary>
		/// Значение элемента альтернативного имени.
		/// </summary>
		/// <returns>Строковое представление элемента альтернативного имени.</returns>
		public override string ToString()
		{
			// The value is rendered with BouncyCastle's ASN.1 ToString, not as decoded text.
			return string.Format("{0} = {1}", this.oid_.ToString(true), this.value_.ToString());
		}
	}
}
