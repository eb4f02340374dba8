// Stand-in for the CA's request gateway: the SOAP web service CertEnrollSvc.asmx. Each web method
// passes the call to 005's ProtoGateway over the file data source.
namespace EvmeDex.GatewayStub
{
	using System;
	using System.Web.Services;

	using EvmeDex.Enroll.Interfaces;
	using EvmeDex.Enroll.Server;

	/// <summary>
	/// Веб-сервис шлюза УЦ (document/literal, пространство имен как в CertificateEnrollmentGatewayProxy).
	/// </summary>
	[WebService(Namespace = "http://telnovik.ru/pki/")]
	public class CertEnrollSvc : WebService, ICertificateEnrollmentGateway
	{
		private static readonly ProtoGateway Gateway_;

		static CertEnrollSvc()
		{
			log4net.Config.BasicConfigurator.Configure();
			Gateway_ = new ProtoGateway(new FileGatewayDataSource(Settings.DataDir));
		}

		[WebMethod]
		public RequestForm[] GetRequestForms(string tokenId, RequestFormState formState)
		{
			return Gateway_.GetRequestForms(tokenId, formState);
		}

		[WebMethod]
		public void PostCaRequest(string tokenId, CaRequest caRequest)
		{
			Gateway_.PostCaRequest(tokenId, caRequest);
		}

		[WebMethod]
		public CaResponse GetCaResponse(string tokenId, Guid formId)
		{
			return Gateway_.GetCaResponse(tokenId, formId);
		}

		[WebMethod]
		public void ArchiveRequestForm(string tokenId, Guid formId)
		{
			Gateway_.ArchiveRequestForm(tokenId, formId);
		}

		[WebMethod]
		public Guid PostProlongationRequest(string tokenId, CaRequest caRequest)
		{
			return Gateway_.PostProlongationRequest(tokenId, caRequest);
		}
	}
}
