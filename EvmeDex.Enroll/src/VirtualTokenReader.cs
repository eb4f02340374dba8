namespace EvmeDex.Enroll
{
	using System;

	/// <summary>
	/// In-memory reader whose token is always connected. Its id lives only as long as the instance.
	/// </summary>
	public class VirtualTokenReader : TokenReader
	{
		private string tokenId_;

		/// <summary>
		/// Constructs an instance with a connected token that has no id.
		/// </summary>
		public VirtualTokenReader()
		{
			// An empty id makes IsTokenInitialized return false until InitializeToken is called.
			tokenId_ = string.Empty;
		}

		/// <summary>
		/// Constructs an instance with the token connected, and having the specified id.
		/// </summary>
		/// <param name="tokenId">The token id to use.</param>
		/// <exception cref="System.ArgumentException">If the specified token id is invalid.</exception>
		public VirtualTokenReader(string tokenId)
		{
			// Rejects an invalid id here, so a reader built with an id always reports a usable
			// one.
			if (!TokenIdGenerator.IsTokenIdValid(tokenId))
				throw new ArgumentException("Передан некорректный идентификатор ключевого носителя.", "tokenId");

			tokenId_ = tokenId;
		}

		/// <summary>
		/// Gets the name of the reader.
		/// </summary>
		public override string Name
		{
			get { return "Виртуальный считыватель"; }
		}

		/// <summary>
		/// Tests if a token is inserted in the reader.
		/// </summary>
		/// <returns>True is the token is inserted, or false otherwise.</returns>
		protected override bool IsTokenConnectedImpl()
		{
			// There is no physical media, so a TokenIsNotConnectedException is never thrown for
			// this reader.
			return true;
		}

		/// <summary>
		/// Reads the id of the token inserted into the reader.
		/// </summary>
		/// <returns>Token id, or an empty string if no token is bound to the reader.</returns>
		protected override string ReadTokenIdImpl()
		{
			return !TokenIdGenerator.IsTokenIdValid(tokenId_) ? string.Empty : tokenId_;
		}

		/// <summary>
		/// Generates a random token id and writes it onto the token inserted into the reader.
		/// </summary>
		/// <param name="pinCode">Pin code of the token (not used by this implementation).</param>
		/// <returns>The generated token id.</returns>
		protected override string InitializeTokenImpl(string pinCode)
		{
			// The pin code is ignored, and a new id replaces any previous one.
			tokenId_ = TokenIdGenerator.GenerateRandomTokenId();

			return tokenId_;
		}
	}
}
