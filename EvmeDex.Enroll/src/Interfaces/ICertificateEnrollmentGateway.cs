/*
 * Gateway calls keyed by token id, covering request forms, CA requests and responses, archiving,
 * and prolongation requests, which return a Guid.
 */
namespace EvmeDex.Enroll.Interfaces
{
	using System;

	public interface ICertificateEnrollmentGateway
	{
		RequestForm[] GetRequestForms(string tokenId, RequestFormState formState);

		void PostCaRequest(string tokenId, CaRequest caRequest);

		CaResponse GetCaResponse(string tokenId, Guid formId);

		void ArchiveRequestForm(string tokenId, Guid formId);

		Guid PostProlongationRequest(string tokenId, CaRequest caRequest);
	}
}
