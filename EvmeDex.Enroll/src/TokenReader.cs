namespace EvmeDex.Enroll
{
	/// <summary>
	/// Base for all key carrier readers. Public methods check that a token is present before
	/// calling the protected implementation.
	/// </summary>
	public abstract class TokenReader
	{
		/// <summary>
		/// Gets the name of the reader.
		/// </summary>
		public abstract string Name { get; }

		/// <summary>
		/// Tests if a token is inserted in the reader.
		/// </summary>
		/// <returns>True is the token is inserted, or false otherwise.</returns>
		public bool IsTokenConnected()
		{
			return IsTokenConnectedImpl();
		}

		/// <summary>
		/// When overriden in a descendant class, tests if a token is inserted in the reader.
		/// </summary>
		/// <returns>True if the token is inserted in the reader, or false otherwise.</returns>
		protected abstract bool IsTokenConnectedImpl();

		/// <summary>
		/// Tests if a token is initialized.
		/// A token is considered to be initialized if it contains a valid token id.
		/// </summary>
		/// <returns>True if the token is initialized, or false otherwise.</returns>
		/// <exception cref="TokenIsNotConnectedException">The specified token is not connected.</exception>
		public bool IsTokenInitialized()
		{
			// Fails fast when nothing is inserted, so an absent token is never reported as an
			// uninitialized one.
			if (!IsTokenConnected())
				throw new TokenIsNotConnectedException();

			// Initialized means the implementation returned a non-empty id. Implementations return
			// an empty string for an invalid or missing id.
			return !string.IsNullOrEmpty(ReadTokenIdImpl());
		}

		/// <summary>
		/// Reads the id of the token inserted into the reader.
		/// </summary>
		/// <returns>Token id, or an empty string if no token is bound to the reader.</returns>
		public string ReadTokenId()
		{
			// Same presence check as in IsTokenInitialized, so the implementation may assume a
			// connected token.
			if (!IsTokenConnected())
				throw new TokenIsNotConnectedException();

			return ReadTokenIdImpl();
		}

		/// <summary>
		/// When overriden in a descendant class, reads the id of the token inserted into the reader.
		/// </summary>
		/// <returns>Token id, or an empty string if no token is bound to the reader.</returns>
		protected abstract string ReadTokenIdImpl();

		/// <summary>
		/// Generates a random token id and writes it onto the token inserted into the reader.
		/// </summary>
		/// <param name="pinCode">Pin code of the token.</param>
		/// <returns>The generated token id.</returns>
		/// <exception cref="TokenIsNotConnectedException">The specified token is not connected.</exception>
		public string InitializeToken(string pinCode)
		{
			// Initialization writes to the carrier, so it needs the token to be present first.
			if (!IsTokenConnected())
				throw new TokenIsNotConnectedException();

			return InitializeTokenImpl(pinCode);
		}

		/// <summary>
		/// When overriden in a descendant class, generates a random token id and writes it
		/// onto the token inserted into the reader.
		/// </summary>
		/// <param name="pinCode">Pin code of the token.</param>
		/// <returns>The generated token id.</returns>
		protected abstract string InitializeTokenImpl(string pinCode);

		/// <summary>
		/// Protected default constructor.
		/// </summary>
		protected TokenReader()
		{
			// Do nothing
		}
	}
}
