namespace EvmeDex.Enroll
{
	using System.IO;

	/// <summary>
	/// Keeps the token id in a "token.id" file in the root of a removable drive.
	/// </summary>
	public class FloppyTokenReader : TokenReader
	{
		private readonly char floppyDriveLetter_;

		/// <summary>
		/// Constructs an instance for the specified drive letter.
		/// </summary>
		/// <param name="floppyDriveLetter">The drive letter to read tokens from.</param>
		public FloppyTokenReader(char floppyDriveLetter)
		{
			floppyDriveLetter_ = floppyDriveLetter;
		}

		/// <summary>
		/// Gets the name of the reader.
		/// </summary>
		public override string Name
		{
			// The letter is upper-cased for display only. The file path uses the letter exactly as
			// it was given.
			get { return string.Format("Дисковод ({0}:)", floppyDriveLetter_.ToString().ToUpper()); }
		}

		/// <summary>
		/// Tests if a token is inserted in the reader.
		/// </summary>
		/// <returns>True is the token is inserted, or false otherwise.</returns>
		/// <exception cref="System.ArgumentNullException">The file path is null.</exception>
		/// <exception cref="System.ArgumentException">The file path is empty, contains only white spaces, or contains one or more invalid characters.</exception>
		protected override bool IsTokenConnectedImpl()
		{
			// A drive with no media is reported as not ready, which counts here as no token
			// inserted.
			return new DriveInfo(floppyDriveLetter_.ToString()).IsReady;
		}

		/// <summary>
		/// Reads the id of the token inserted into the reader.
		/// </summary>
		/// <returns>Token id, or an empty string if no token is bound to the reader.</returns>
		/// <exception cref="System.ArgumentNullException">The path is null.</exception>
		/// <exception cref="System.ArgumentException">The path is empty, contains only white spaces, or contains one or more invalid characters.</exception>
		/// <exception cref="System.IO.FileNotFoundException">The file cannot be found.
		/// </exception>
		/// <exception cref="System.IO.DirectoryNotFoundException">The directory path is invalid (for example, it is on an unmapped drive).</exception>
		/// <exception cref="System.IO.IOException">An I/O error occured, such as decoding when invalid characters are in the file.</exception>
		/// <exception cref="System.Security.SecurityException">The caller does not have the required permission.</exception>
		/// <exception cref="System.OutOfMemoryException"> There is insufficient memory to read the file.</exception>
		protected override string ReadTokenIdImpl()
		{
			var tokenId = ExtractTokenIdFromFile();

			// A missing, short or malformed file all give an empty string, so callers never
			// receive a partial id.
			return !TokenIdGenerator.IsTokenIdValid(tokenId)
				? string.Empty
				: tokenId;
		}

		/// <summary>
		/// Generates a random token id and writes it onto the token inserted into the reader.
		/// </summary>
		/// <param name="pinCode">Pin code of the token.</param>
		/// <returns>The generated token id.</returns>
		/// <exception cref="System.IO.IOException">File token.id is read-only or hidden. File token.id cannot be created.</exception>
		/// <exception cref="System.ArgumentNullException">The path or contents parameter is null.</exception>
		/// <exception cref="System.ArgumentException">The file path is an empty string (""). Or string contains one or more of the invalid characters.</exception>
		/// <exception cref="System.IO.DirectoryNotFoundException">File token.id cannot be created and an error occurred.</exception>
		/// <exception cref="UnauthorizedAccessException">File token.id is read-only.</exception>
		protected override string InitializeTokenImpl(string pinCode)
		{
			// Setting only Archive clears the ReadOnly and Hidden flags set below, which would
			// otherwise stop the file from being overwritten.
			if (File.Exists(TokenIdFilename))
				File.SetAttributes(TokenIdFilename, FileAttributes.Archive);

			var tokenId = TokenIdGenerator.GenerateRandomTokenId();

			// Passing false overwrites any previous contents instead of appending to them.
			using (var writer = new StreamWriter(TokenIdFilename, false))
			{
				writer.Write(tokenId);
			}

			// Marks the id file read-only and hidden after writing, so it is not changed or
			// noticed by accident. The next initialization clears these flags again.
			File.SetAttributes(TokenIdFilename, FileAttributes.ReadOnly | FileAttributes.Hidden);

			return tokenId;
		}

		/// <summary>
		/// For example, drive letter 'e' gives "e:\token.id".
		/// </summary>
		private string TokenIdFilename
		{
			get { return floppyDriveLetter_ + ":\\token.id"; }
		}

		private string ExtractTokenIdFromFile()
		{
			if (!File.Exists(TokenIdFilename))
				return string.Empty;

			using (var reader = new StreamReader(TokenIdFilename))
			{
				// Token id is the first line of the token.id file
				var line = reader.ReadLine();

				// A first line shorter than the id length counts as no id. Any text after the
				// first 128 characters is ignored.
				if (line == null || line.Length < TokenIdGenerator.TokenIdLength)
					return string.Empty;

				return line.Substring(0, TokenIdGenerator.TokenIdLength);
			}
		}
	}
}
