// Stand-in for the CA's request gateway: its settings, taken from environment variables.
namespace EvmeDex.GatewayStub
{
	using System;
	using System.IO;

	/// <summary>
	/// Настройки шлюза: GATEWAY_PORT (8765), GATEWAY_DATA_DIR (~/.gateway-stub), GATEWAY_CA_DIR (папка ca рядом с программой).
	/// </summary>
	public static class Settings
	{
		public static int Port
		{
			get { return int.Parse(Environment.GetEnvironmentVariable("GATEWAY_PORT") ?? "8765"); }
		}

		public static string DataDir
		{
			get
			{
				return Environment.GetEnvironmentVariable("GATEWAY_DATA_DIR")
					?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".gateway-stub");
			}
		}

		public static string CaDir
		{
			get { return Environment.GetEnvironmentVariable("GATEWAY_CA_DIR") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ca"); }
		}
	}
}
