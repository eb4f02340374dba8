// Stand-in for the CA's request gateway: the HTTP host. Debian's xsp4 does not start with this Mono,
// so HttpListener takes the requests and hands them to ASP.NET (System.Web.Hosting.ApplicationHost),
// which runs CertEnrollSvc.asmx; LatestVersion.xml is served beside it straight from the folder.
namespace EvmeDex.GatewayStub
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Threading;
	using System.Web;
	using System.Web.Hosting;

	/// <summary>
	/// HTTP-хост шлюза: слушает 127.0.0.1:port и передает запросы приложению ASP.NET в physicalDir.
	/// </summary>
	public static class HttpHost
	{
		public const string LatestVersionFileName = "LatestVersion.xml";

		public static void Run(int port, string physicalDir)
		{
			var aspNetHost = (AspNetHost)ApplicationHost.CreateApplicationHost(typeof(AspNetHost), "/", physicalDir);

			var listener = new HttpListener();
			listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
			listener.Start();
			Console.WriteLine("Шлюз слушает http://127.0.0.1:{0}/ (CertEnrollSvc.asmx, {1}).", port, LatestVersionFileName);

			while (true)
			{
				var context = listener.GetContext();
				ThreadPool.QueueUserWorkItem(_ => Handle(context, aspNetHost, physicalDir));
			}
		}

		private static void Handle(HttpListenerContext context, AspNetHost aspNetHost, string physicalDir)
		{
			var request = context.Request;
			var response = context.Response;
			try
			{
				Console.WriteLine("{0} {1}", request.HttpMethod, request.Url.PathAndQuery);

				if (request.Url.AbsolutePath.EndsWith("/" + LatestVersionFileName, StringComparison.OrdinalIgnoreCase))
				{
					var file = File.ReadAllBytes(Path.Combine(physicalDir, LatestVersionFileName));
					response.ContentType = "text/xml";
					response.OutputStream.Write(file, 0, file.Length);
					return;
				}

				byte[] body;
				using (var bodyStream = new MemoryStream())
				{
					request.InputStream.CopyTo(bodyStream);
					body = bodyStream.ToArray();
				}
				var headers = request.Headers.AllKeys.Select(k => new[] { k, request.Headers[k] }).ToArray();

				var result = aspNetHost.Process(request.HttpMethod, request.Url.AbsolutePath, request.Url.Query.TrimStart('?'), headers, body);

				response.StatusCode = result.Status;
				foreach (var header in result.Headers)
				{
					if (header[0].Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
					{
						response.ContentType = header[1];
					}
					else if (!header[0].Equals("Content-Length", StringComparison.OrdinalIgnoreCase)
						&& !header[0].Equals("Transfer-Encoding", StringComparison.OrdinalIgnoreCase))
					{
						response.AddHeader(header[0], header[1]);
					}
				}
				response.OutputStream.Write(result.Body, 0, result.Body.Length);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
				response.StatusCode = 500;
			}
			finally
			{
				response.Close();
			}
		}
	}

	/// <summary>
	/// Объект в домене приложения ASP.NET: выполняет запрос и возвращает ответ целиком.
	/// </summary>
	public class AspNetHost : MarshalByRefObject
	{
		public override object InitializeLifetimeService()
		{
			return null;
		}

		public AspNetResponse Process(string verb, string path, string query, string[][] headers, byte[] body)
		{
			var workerRequest = new WorkerRequest(verb, path.TrimStart('/'), query, headers, body);
			HttpRuntime.ProcessRequest(workerRequest);
			workerRequest.Done.WaitOne();
			return workerRequest.Response;
		}
	}

	[Serializable]
	public class AspNetResponse
	{
		public int Status = 200;
		public List<string[]> Headers = new List<string[]>();
		public byte[] Body;
	}

	/// <summary>
	/// SimpleWorkerRequest, который несет метод, заголовки и тело запроса, а также статус, заголовки и тело ответа.
	/// </summary>
	internal class WorkerRequest : SimpleWorkerRequest
	{
		private readonly string verb_;
		private readonly string[][] headers_;
		private readonly byte[] body_;
		private readonly MemoryStream output_ = new MemoryStream();

		public readonly ManualResetEvent Done = new ManualResetEvent(false);
		public readonly AspNetResponse Response = new AspNetResponse();

		public WorkerRequest(string verb, string page, string query, string[][] headers, byte[] body)
			: base(page, query, TextWriter.Null)
		{
			verb_ = verb;
			headers_ = headers;
			body_ = body;
		}

		public override string GetHttpVerbName()
		{
			return verb_;
		}

		public override string GetKnownRequestHeader(int index)
		{
			return FindHeader(GetKnownRequestHeaderName(index));
		}

		public override string GetUnknownRequestHeader(string name)
		{
			return FindHeader(name);
		}

		public override string[][] GetUnknownRequestHeaders()
		{
			return headers_.Where(h => GetKnownRequestHeaderIndex(h[0]) < 0).ToArray();
		}

		public override byte[] GetPreloadedEntityBody()
		{
			return body_;
		}

		public override bool IsEntireEntityBodyIsPreloaded()
		{
			return true;
		}

		public override int ReadEntityBody(byte[] buffer, int size)
		{
			return 0;
		}

		public override void SendStatus(int statusCode, string statusDescription)
		{
			Response.Status = statusCode;
		}

		public override void SendKnownResponseHeader(int index, string value)
		{
			Response.Headers.Add(new[] { GetKnownResponseHeaderName(index), value });
		}

		public override void SendUnknownResponseHeader(string name, string value)
		{
			Response.Headers.Add(new[] { name, value });
		}

		public override void SendResponseFromMemory(byte[] data, int length)
		{
			output_.Write(data, 0, length);
		}

		public override void EndOfRequest()
		{
			Response.Body = output_.ToArray();
			Done.Set();
		}

		private string FindHeader(string name)
		{
			return headers_.Where(h => h[0].Equals(name, StringComparison.OrdinalIgnoreCase)).Select(h => h[1]).FirstOrDefault();
		}
	}
}
