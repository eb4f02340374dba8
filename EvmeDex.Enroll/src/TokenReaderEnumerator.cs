/*
 * Lists token readers lazily, yielding Rutoken readers first when the Rutoken API is reachable,
 * then one floppy-style reader per removable drive. A failure while obtaining either source is
 * logged and that source is skipped, so the other is still enumerated. Callers may keep only
 * readers that report a connected token.
 */
namespace EvmeDex.Enroll
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.IO;
	using log4net;
	using PInvoke.RutokenApi;

	public static class TokenReaderEnumerator
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(TokenReaderEnumerator));

		public static IEnumerable<TokenReader> Enumerate(bool withConnectedTokenOnly)
		{
			// The filter short-circuits, so each reader's connection is tested only when
			// withConnectedTokenOnly is true.
			return Enumerate().Where(tr => !withConnectedTokenOnly || tr.IsTokenConnected());
		}

		private static IEnumerable<TokenReader> Enumerate()
		{
			var rutokenReadersEnumerator = GetRutokenReadersEnumerator();

			if (rutokenReadersEnumerator != null)
			{
				// The native enumerator is disposed when iteration ends or the caller stops early.
				using (rutokenReadersEnumerator)
				{
					foreach (var rutokenReader in rutokenReadersEnumerator.Enumerate())
					{
						yield return new RutokenReader(rutokenReader);
					}
				}
			}

			var removableDrives = GetRemovableDrives();

			if (removableDrives != null)
			{
				foreach (var removableDrive in removableDrives)
				{
					// A drive name such as "E:\" gives its drive letter as the first character.
					yield return new FloppyTokenReader(removableDrive.Name[0]);
				}
			}
		}

		private static PInvoke.RutokenApi.TokenReaderEnumerator GetRutokenReadersEnumerator()
		{
			try
			{
				return RutokenApiProbe.IsApiAccessible()
					? new PInvoke.RutokenApi.TokenReaderEnumerator()
					: null;
			}
			catch (Exception ex)
			{
				Log.Error("Ошибка при получении перечислителя считывателей руТокенов.", ex);
				return null;
			}
		}

		private static IEnumerable<DriveInfo> GetRemovableDrives()
		{
			try
			{
				return DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Removable);
			}
			catch (Exception ex)
			{
				Log.Error("Ошибка при получении списка считывателей для съемных дисков.", ex);
				return null;
			}
		}
	}
}
