/*
 * Server-side store for request forms, CA requests and CA responses, each found by form Guid.
 * Forms can also be listed by token id and state, archived, or added together with a prolongation
 * CA request.
 */
namespace EvmeDex.Enroll.Server
{
	using System;
	using Interfaces;

	public interface IGatewayDataSource
	{
		RequestForm[] GetRequestForms(string tokenId, RequestFormState formState);

		RequestForm FindRequestForm(Guid formId);

		void AddRequestForm(RequestForm form);

		void ArchiveRequestForm(Guid formId);

		CaRequest FindCaRequest(Guid formId);

		void AddCaRequest(CaRequest caRequest);

		CaResponse FindCaResponse(Guid formId);

		void AddCaResponse(CaResponse caResponse);

		void AddProlongationRequest(RequestForm form, CaRequest caRequest);
	}
}
