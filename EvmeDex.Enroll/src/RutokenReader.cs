namespace EvmeDex.Enroll
{
	using System.Text;
	using PInvoke.RutokenApi;

	/// <summary>
	/// Keeps the token id in a numbered file in the root directory of a Rutoken device.
	/// </summary>
	public class RutokenReader : TokenReader
	{
		/// <summary>
		/// Numeric file identifier on the device that holds the id.
		/// </summary>
		private const ushort TokeIdFilename = 66;
		private readonly PInvoke.RutokenApi.TokenReader reader_;

		internal RutokenReader(PInvoke.RutokenApi.TokenReader reader)
		{
			// The reader is used by every member, so a null reader is rejected up front.
			if (reader == null)
				throw new System.ArgumentNullException("reader");

			reader_ = reader;
		}

		/// <summary>
		/// Gets the name of the reader.
		/// </summary>
		public override string Name
		{
			get { return string.Format("Rutoken ({0})", reader_.Name); }
		}

		/// <summary>
		/// Tests if a token is inserted in the reader.
		/// </summary>
		/// <returns>True is the token is inserted, or false otherwise.</returns>
		protected override bool IsTokenConnectedImpl()
		{
			// Make sure the token is present

			try
			{
				// Opening and immediately disposing a session is the presence probe. Any error
				// other than a disconnect still propagates.
				using (new Token(reader_))
				{
					return true;
				}
			}
			catch (TokenDisconnectedException)
			{
				return false;
			}
		}

		/// <summary>
		/// Reads the id of the token inserted into the reader.
		/// </summary>
		/// <returns>Token id, or an empty string if no token is bound to the reader.</returns>
		/// <exception cref="EvmeDex.PInvoke.RutokenApi.RutokenException">Other rutoken error.</exception>
		/// <exception cref="EvmeDex.PInvoke.RutokenApi.ProbeException">Utility/probe failed.</exception>
		/// <exception cref="EvmeDex.PInvoke.RutokenApi.WrongProbePathException">Path to the utility/probe is not correct.</exception>
		/// <exception cref="System.ArgumentNullException">The file path is null.</exception>
		/// <exception cref="System.ArgumentException">The file path is empty, contains only white spaces, or contains invalid characters.</exception>
		/// <exception cref="EvmeDex.PInvoke.RutokenApi.WrongArgumentException">A function argument is incorrect.</exception>
		/// <exception cref="EvmeDex.PInvoke.RutokenApi.FileTooBigException">The file is too large.</exception>
		/// <exception cref="EvmeDex.PInvoke.RutokenApi.DirectoryNotFoundException">File is unavailable because of an incorrect path.</exception>
		/// <exception cref="System.OutOfMemoryException">Not enough free memory.</exception>
		/// <exception cref="EvmeDex.PInvoke.RutokenApi.DataCorruptedException">Body of data file on the device is corrupt.</exception>
		/// <exception cref="EvmeDex.PInvoke.RutokenApi.TokenAbsentException">The device is not in the IDLE_NO_PIN, IDLE_PIN, or PIN_REQUIRED state.</exception>
		/// <exception cref="EvmeDex.PInvoke.RutokenApi.TokenDisconnectedException">Wrong device number.</exception>
		private string ExtractTokenId()
		{
			// Opens the token, its root directory and the id file, and reads the whole file as
			// UTF-8.
			try
			{
				using (var token = new Token(reader_))
				using (var rootDirectory = new RootDirectory(token))
				using (var file = File.OpenFile(rootDirectory, TokeIdFilename))
				{
					// The file holds exactly the id bytes, because InitializeTokenImpl creates it
					// with that length.
					return Encoding.UTF8.GetString(file.Read());
				}
			}
			catch (AccessDeniedException)
			{
				// SO can prevent us from accessing the root directory of this device -- do nothing
				return null;
			}
			catch (FileNotFoundException)
			{
				// File does not exists -- do nothing
				return null;
			}
		}

		/// <summary>
		/// Reads the id of the token inserted into the reader.
		/// </summary>
		/// <returns>Token id, or an empty string if no token is bound to the reader.</returns>
		protected override string ReadTokenIdImpl()
		{
			// A null from ExtractTokenId is turned into an empty string here, because
			// IsTokenIdValid rejects null.
			var tokenId = ExtractTokenId();

			return !TokenIdGenerator.IsTokenIdValid(tokenId)
				? string.Empty
				: tokenId;
		}

		/// <summary>
		/// Generates a random token id and writes it onto the token inserted into the reader.
		/// </summary>
		/// <param name="pinCode">Pin code of the token.</param>
		/// <returns>The generated token id.</returns>
		/// <exception cref="EvmeDex.Enroll.WrongPinCodeException">Pin code is wrong.</exception>
		/// <exception cref="EvmeDex.Enroll.TokenIsBlockedException">Token is blocked.</exception>
		/// <exception cref="EvmeDex.PInvoke.RutokenApi.RutokenException">Other rutoken error.</exception>
		/// <exception cref="EvmeDex.PInvoke.RutokenApi.ProbeException">Utility/probe failed.</exception>
		/// <exception cref="EvmeDex.PInvoke.RutokenApi.WrongProbePathException">Path to the utility/probe is not correct.</exception>
		protected override string InitializeTokenImpl(string pinCode)
		{
			// The id is generated before login, so it is ready to write once the session is
			// authorized.
			var newTokenId = TokenIdGenerator.GenerateRandomTokenId();

			using (var token = new Token(reader_))
			{
				try
				{
					// Writing the id file requires a user login with the pin code.
					token.Login(pinCode);
				}
				catch (System.ArgumentException ex)
				{
					throw new WrongPinCodeException(ex);
				}
				catch (WrongUserPinException ex)
				{
					throw new WrongPinCodeException(ex);
				}
				catch (RutokenIsBlockedException ex)
				{
					throw new TokenIsBlockedException(ex);
				}

				using (var rootDirectory = new RootDirectory(token))
				{
					try
					{
						// The old file is deleted first because the new file is created with a
						// size fixed to the id length.
						File.DeleteFile(rootDirectory, TokeIdFilename);
					}
					catch (FileNotFoundException)
					{
						// The file does not exist -- do nothing
					}

					var tokenIdBytes = Encoding.UTF8.GetBytes(newTokenId);

					// The length is cast to ushort: 128 UTF-8 bytes for a hex id.
					using (var tokenIdFile = File.CreateFile(rootDirectory, TokeIdFilename, (ushort)tokenIdBytes.Length, false))
					{
						tokenIdFile.Write(tokenIdBytes);
					}
				}

				// Logs out before the session is disposed.
				token.Logout();
			}

			return newTokenId;
		}
	}
}
