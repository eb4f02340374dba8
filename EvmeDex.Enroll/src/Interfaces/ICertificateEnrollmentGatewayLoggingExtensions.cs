/*
 * Builds one-line log entries for gateway calls, each naming the method and its arguments. Token
 * ids are cut to at most their first 16 characters followed by "...", and a null or empty id is
 * written as <empty>. The gateway parameter only makes these extension methods and is never read.
 */
using System;

namespace EvmeDex.Enroll.Interfaces
{
  public static class ICertificateEnrollmentGatewayLoggingExtensions
  {
    public static string FormatGetRequestFormsCallLogEntry(this ICertificateEnrollmentGateway gateway, 
      string tokenId, RequestFormState formState)
    {
      return string.Format("GetRequestForms(tokenId = '{0}', formState = '{1}')",
        SafeFormatTokenId(tokenId), formState);
    }

    public static string FormatPostCaRequestCallLogEntry(this ICertificateEnrollmentGateway gateway,
      string tokenId, CaRequest caRequest)
    {
      // A null caRequest is written as the text null, not as an empty string.
      return string.Format("PostCaRequest(tokenId = '{0}', caRequest = {1})",
        SafeFormatTokenId(tokenId), caRequest == null ? "null" : caRequest.ToString());
    }

    public static string FormatGetCaResponseCallLogEntry(this ICertificateEnrollmentGateway gateway,
      string tokenId, Guid formId)
    {
      return string.Format("GetCaResponse(tokenId = '{0}', formId = '{1}')",
        SafeFormatTokenId(tokenId), formId);
    }

    public static string FormatArchiveRequestFormCallLogEntry(this ICertificateEnrollmentGateway gateway,
      string tokenId, Guid formId)
    {
      return string.Format("ArchiveRequestForm(tokenId = '{0}', formId = '{1}')",
        SafeFormatTokenId(tokenId), formId);
    }

    public static string FormatPostProlongationRequestCallLogEntry(this ICertificateEnrollmentGateway gateway,
      string tokenId, CaRequest caRequest)
    {
      return string.Format("PostProlongationRequest(tokenId = '{0}', caRequest = {1})",
        SafeFormatTokenId(tokenId), caRequest == null ? "null" : caRequest.ToString());
    }

    private static string SafeFormatTokenId(string tokenId)
    {
      if (string.IsNullOrEmpty(tokenId))
        return "<empty>";
      // Math.Min keeps Substring in range for short ids. A 26-character id keeps its first 16
      // characters, while "abcde" becomes "abcde..." even though nothing was cut.
      return string.Format("{0}...", tokenId.Substring(0, Math.Min(16, tokenId.Length)));
    }
  }
}
