/*
 * Generates and validates token ids of 128 hexadecimal characters, drawn from 64 non-zero random
 * bytes.
 */
namespace EvmeDex.Enroll
{
	using System.Security.Cryptography;
	using System.Text.RegularExpressions;

	public static class TokenIdGenerator
	{
		public static readonly int TokenIdLength = 128;

		public static bool IsTokenIdValid(string tokenId)
		{
			// The pattern has no anchors, so it matches when 128 consecutive hex digits appear
			// anywhere in the string.
			return !string.IsNullOrEmpty(tokenId) && Regex.IsMatch(tokenId, string.Format("[0-9a-fA-F]{{{0}}}", TokenIdLength));
		}

		public static string GenerateRandomTokenId()
		{
			var tokenIdBytes = new byte[TokenIdLength / 2];
			var rng = RandomNumberGenerator.Create();
			rng.GetNonZeroBytes(tokenIdBytes);
			return Helpers.Hex.Encode(tokenIdBytes);
		}
	}
}
