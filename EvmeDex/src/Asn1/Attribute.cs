namespace EvmeDex.Asn1
{
	using System;

	using Org.BouncyCastle.Asn1;
	using Org.BouncyCastle.Asn1.Cms;

	using EvmeDex.Helpers;

	/// <summary>
	/// Атрибут.
	/// </summary>
	public class Attribute
	{
		internal Org.BouncyCastle.Asn1.Cms.Attribute Raw
		{
			get;
			private set;
		}

		internal Attribute(Org.BouncyCastle.Asn1.Cms.Attribute attribute)
		{
			this.Raw = attribute;
		}

		/// <summary>
		/// Создает атрибут.
		/// </summary>
		/// <param name="attributeType">OID типа атрибута.</param>
		/// <param name="derEncodedAttributeValue">DER-представление значения атрибута.</param>
		public Attribute(Oid attributeType, byte[] derEncodedAttributeValue)
		{
			// Parses exactly one DER value and wraps it in a one-element SET, which is the layout
			// SingleAttributeValue reads back from index 0.
			var value = Org.BouncyCastle.Asn1.Asn1Object.FromByteArray(derEncodedAttributeValue);
			this.Raw = new Org.BouncyCastle.Asn1.Cms.Attribute(attributeType.Raw, new DerSet(value));
		}

		/// <summary>
		/// DER-представление атрибута.
		/// </summary>
		public byte[] DerEncoding
		{
			get { return this.Raw.GetEncoded(); }
		}

		/// <summary>
		/// Тип атрибута.
		/// </summary>
		public Oid AttributeType
		{
			get { return new Oid(this.Raw.AttrType); }
		}

		/// <summary>
		/// Значение атрибута.
		/// </summary>
		/// <remarks>
		/// <para>Предоставляет значение, если атрибут имеет только 1 значение.</para>
		/// <para>Требуется чтобы значение атрибута имело тип <see cref="Org.BouncyCastle.Asn1.DerSet"/>.</para>
		/// </remarks>
		public byte[] SingleAttributeValue
		{
			// Only the first value of the SET is returned. Any further values are ignored.
			get { return this.Raw.AttrValues[0].GetDerEncoded(); }
		}
	}
}
