/*
 * Converts between bytes and hex text using the BouncyCastle encoder. Encoded text is always upper
 * case and can be split into space-separated blocks.
 */
using System;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Utilities.Encoders;

namespace EvmeDex.Helpers
{
	public static class Hex
	{
        public static string Encode(byte[] bytes, byte blockSize)
        {
            var hex = Org.BouncyCastle.Utilities.Encoders.Hex.Encode(bytes);
            var sb = new StringBuilder();
            for (int i = 0; i < hex.Length; i++)
            {
                // blockSize counts hex characters, not bytes. For bytes AB CD EF with blockSize 2,
                // the text "abcdef" gets spaces before i=2 and i=4, giving "AB CD EF". A blockSize
                // of 0 adds no spaces.
                if (blockSize > 0 && i > 0 && i % blockSize == 0) sb.Append(" ");
                sb.Append(Convert.ToChar(hex[i]));
            }
            return sb.ToString().ToUpper();
        }

        public static string Encode(byte[] bytes)
        {
            return Encode(bytes, 0);
        }

        /// <summary>
        /// Passes straight to the BouncyCastle decoder.
        /// </summary>
        public static byte[] Decode(string hex)
        {
            return Org.BouncyCastle.Utilities.Encoders.Hex.Decode(hex);
        }
	}
}
