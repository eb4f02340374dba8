// Stand-in for the CA's request gateway: the program. "serve" runs the SOAP gateway on 127.0.0.1;
// the other commands are the CA operator's actions on the same data folder.
namespace EvmeDex.GatewayStub
{
	using System;
	using System.Linq;

	public static class Program
	{
		public static int Main(string[] args)
		{
			try
			{
				var command = args.Length > 0 ? args[0] : string.Empty;
				switch (command)
				{
					case "serve":
						HttpHost.Run(args.Length > 1 ? int.Parse(args[1]) : Settings.Port, AppDomain.CurrentDomain.BaseDirectory);
						return 0;
					case "init-ca":
						if (args.Length != 3)
						{
							break;
						}
						TestCa.Init(args[1], args[2]);
						return 0;
					case "add-form":
						if (args.Length < 4)
						{
							break;
						}
						var form = new CaOperator(new FileGatewayDataSource(Settings.DataDir)).AddForm(args[1], args[2], string.Join(" ", args.Skip(3)));
						Console.WriteLine(form.FormId);
						return 0;
					case "issue":
						if (args.Length != 2 && args.Length != 3)
						{
							break;
						}
						Console.WriteLine(new CaOperator(new FileGatewayDataSource(Settings.DataDir))
							.Issue(Guid.Parse(args[1]), args.Length > 2 ? int.Parse(args[2]) : 365, Settings.CaDir));
						return 0;
					case "reject":
						if (args.Length < 3)
						{
							break;
						}
						Console.WriteLine(new CaOperator(new FileGatewayDataSource(Settings.DataDir)).Reject(Guid.Parse(args[1]), string.Join(" ", args.Skip(2))));
						return 0;
					case "list":
						foreach (var line in new CaOperator(new FileGatewayDataSource(Settings.DataDir)).List())
						{
							Console.WriteLine(line);
						}
						return 0;
				}

				Console.Error.WriteLine("Использование (заглушка шлюза УЦ):");
				Console.Error.WriteLine("  GatewayStub serve [port]                          - шлюз на http://127.0.0.1:port/ (GATEWAY_PORT, 8765)");
				Console.Error.WriteLine("  GatewayStub add-form <tokenId> <usageId> <DN...>  - новая форма, например: add-form 0123ABCD ke-client CN=Иванов Иван,O=ООО Ромашка,C=RU");
				Console.Error.WriteLine("  GatewayStub issue <formId> [days]                 - выпустить сертификат по отправленному запросу (365 дней)");
				Console.Error.WriteLine("  GatewayStub reject <formId> <reason...>           - отказать");
				Console.Error.WriteLine("  GatewayStub list                                  - формы и их состояния");
				Console.Error.WriteLine("  GatewayStub init-ca <caDir> <certDir>             - создать тестовый УЦ (ключи в caDir, сертификаты в certDir)");
				Console.Error.WriteLine("Данные: GATEWAY_DATA_DIR (~/.gateway-stub); ключи УЦ: GATEWAY_CA_DIR (ca рядом с программой).");
				return 2;
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
				return 1;
			}
		}
	}
}
