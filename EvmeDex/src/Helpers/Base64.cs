namespace EvmeDex.Helpers
{
	using System;
	using System.IO;
	using System.Text;
	using System.Text.RegularExpressions;

	using Org.BouncyCastle.Asn1;
	using Org.BouncyCastle.Utilities.Encoders;

	/// <summary>
	/// Defines a static class for Base 64 encoding.
	/// </summary>
	public static class Base64
	{
		internal static string Encode(Asn1Encodable asn1)
		{
			// Encodes the DER form of the object.
			return Base64.Encode(asn1.GetEncoded());
		}

		/// <summary>
		/// Encodes a byte array to Base64.
		/// </summary>
		/// <param name="bytes">A byte array to encode.</param>
		/// <returns>A base64 string.</returns>
		public static string Encode(byte[] bytes)
		{
			var encodedBytes = Org.BouncyCastle.Utilities.Encoders.Base64.Encode(bytes);
			return Encoding.ASCII.GetString(encodedBytes);
		}

		/// <summary>
		/// Decodes a base64-structured string.
		/// </summary>
		/// <param name="base64">A base 64 string to decode.</param>
		/// <returns>An array of bytes.</returns>
		public static byte[] Decode(string base64)
		{
			// Clear
			base64 = base64.Replace("\0", string.Empty);

			// Strip line-breaks
			base64 = Regex.Replace(base64, @"\r?\n", string.Empty);

			// Strip BEGIN..
			base64 = Regex.Replace(base64, @"(^-{5}BEGIN .*?-{5})?", string.Empty);

			// Strip END..
			base64 = Regex.Replace(base64, @"(-{5}END .*?-{5}.*)?", string.Empty);

			// NULs and line breaks are already gone before the PEM patterns run, so BEGIN/END
			// match on a single line. The END pattern also drops everything after the footer.
			if (base64.Length > 0)
			{
				// Decode and return
				return Org.BouncyCastle.Utilities.Encoders.Base64.Decode(base64);
			}
			else
			{
				// Empty input, or input made only of PEM armour, yields null rather than an empty
				// array. Callers must check for it.
				return null;
			}
		}

		/// <summary>
		/// Decodes a base64-structured string.
		/// </summary>
		/// <param name="base64">A base 64 string to decode.</param>
		/// <returns>An array of bytes.</returns>
		public static byte[] Decode(byte[] base64)
		{
			// The bytes are read as ASCII text before the string overload applies the same
			// stripping.
			return Base64.Decode(Encoding.ASCII.GetString(base64));
		}

		/// <summary>
		/// Decodes a base64-structured string.
		/// </summary>
		/// <param name="base64">A base 64 string to decode.</param>
		/// <returns>An array of bytes.</returns>
		public static byte[] Decode(Stream base64)
		{
			// The buffer is sized from Length, so the stream must support Length.
			var bytes = new byte[base64.Length];
			base64.Read(bytes, 0, bytes.Length);
			return Base64.Decode(bytes);
		}
	}
}
