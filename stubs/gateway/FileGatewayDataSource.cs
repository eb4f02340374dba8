// Stand-in for the CA's request gateway: its storage. Forms, CA requests and CA responses are kept as
// XML files, one per form id, so they survive a restart and the operator's commands (other processes)
// see what the service stored.
namespace EvmeDex.GatewayStub
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Xml.Serialization;

	using EvmeDex.Enroll.Interfaces;
	using EvmeDex.Enroll.Server;

	/// <summary>
	/// Источник данных шлюза в папке: forms/, requests/ и responses/, в каждой &lt;formId&gt;.xml.
	/// Отправка запроса переводит форму из New в Pending, ответ УЦ - в Examined, архивирование - в Archived.
	/// </summary>
	public class FileGatewayDataSource : IGatewayDataSource
	{
		private readonly string formsDir_;
		private readonly string requestsDir_;
		private readonly string responsesDir_;

		public FileGatewayDataSource(string dataDir)
		{
			formsDir_ = Directory.CreateDirectory(Path.Combine(dataDir, "forms")).FullName;
			requestsDir_ = Directory.CreateDirectory(Path.Combine(dataDir, "requests")).FullName;
			responsesDir_ = Directory.CreateDirectory(Path.Combine(dataDir, "responses")).FullName;
		}

		public RequestForm[] GetRequestForms(string tokenId, RequestFormState formState)
		{
			return GetAllRequestForms()
				.Where(f => f.TokenId == tokenId && (formState == RequestFormState.Any || (f.FormState & formState) != 0))
				.ToArray();
		}

		public RequestForm[] GetAllRequestForms()
		{
			return Directory.GetFiles(formsDir_, "*.xml").OrderBy(File.GetLastWriteTimeUtc).Select(Load<RequestForm>).ToArray();
		}

		public RequestForm FindRequestForm(Guid formId)
		{
			return Find<RequestForm>(formsDir_, formId);
		}

		public void AddRequestForm(RequestForm form)
		{
			Save(formsDir_, form.FormId, form);
		}

		public void ArchiveRequestForm(Guid formId)
		{
			SetFormState(formId, RequestFormState.Archived);
		}

		public CaRequest FindCaRequest(Guid formId)
		{
			return Find<CaRequest>(requestsDir_, formId);
		}

		public void AddCaRequest(CaRequest caRequest)
		{
			Save(requestsDir_, caRequest.FormId, caRequest);
			SetFormState(caRequest.FormId, RequestFormState.Pending);
		}

		public CaResponse FindCaResponse(Guid formId)
		{
			return Find<CaResponse>(responsesDir_, formId);
		}

		public void AddCaResponse(CaResponse caResponse)
		{
			Save(responsesDir_, caResponse.FormId, caResponse);
			SetFormState(caResponse.FormId, RequestFormState.Examined);
		}

		public void AddProlongationRequest(RequestForm form, CaRequest caRequest)
		{
			Save(formsDir_, form.FormId, form);
			Save(requestsDir_, caRequest.FormId, caRequest);
		}

		public override string ToString()
		{
			return string.Format("FileGatewayDataSource {{{0}}}", Path.GetDirectoryName(formsDir_));
		}

		private void SetFormState(Guid formId, RequestFormState formState)
		{
			var form = FindRequestForm(formId);
			form.FormState = formState;
			Save(formsDir_, formId, form);
		}

		private static T Find<T>(string dir, Guid formId) where T : class
		{
			var path = Path.Combine(dir, formId + ".xml");
			return File.Exists(path) ? Load<T>(path) : null;
		}

		private static T Load<T>(string path)
		{
			using (var stream = File.OpenRead(path))
			{
				return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
			}
		}

		private static void Save<T>(string dir, Guid formId, T value)
		{
			using (var stream = File.Create(Path.Combine(dir, formId + ".xml")))
			{
				new XmlSerializer(typeof(T)).Serialize(stream, value);
			}
		}
	}
}
