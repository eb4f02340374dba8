/*
 * Resolves a web proxy for a destination given as Uri or string, possibly null.
 */
namespace EvmeDex.Enroll.Client
{
	using System;
	using System.Net;
	using JetBrains.Annotations;

	public interface IWebProxyFactory
	{
		[CanBeNull]
		IWebProxy GetProxy(Uri uri);

		[CanBeNull]
		IWebProxy GetProxy(string url);
	}
}
