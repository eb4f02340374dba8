/*
 * Calls the enrollment gateway's SOAP web service. It logs each call and retries through new proxy
 * settings when a call fails in a way that looks proxy related. Each public operation builds a log
 * label, and for calls with a result also a formatter for the returned value. It then passes
 * through one of two InvokeWebMethod wrappers into the recursive retry method, which times every
 * attempt. When a WebException is classed as proxy related and the proxy manager agrees to update
 * its settings, the Proxy property is reset from the manager and the same call is repeated, at
 * most three more times.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Web.Services;
using System.Web.Services.Protocols;

using EvmeDex.Enroll.Interfaces;
using EvmeDex.Extensions;

namespace EvmeDex.Enroll.Client
{
    /// <remarks>
    /// Код отличается от сгенерированного TargetDotNetProxyGenerator в части подключенного IWebProxyManager.
    /// </remarks>
    [DesignerCategory("NotDesignable")]
    [WebServiceBindingAttribute(Namespace = "http://telnovik.ru/pki/")]
    public class CertificateEnrollmentGatewayProxy : global::System.Web.Services.Protocols.SoapHttpClientProtocol, ICertificateEnrollmentGateway
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(CertificateEnrollmentGatewayProxy));

        /// <summary>
        /// Kept for the retry path. After a proxy-related failure it is asked to update its
        /// settings and then for a new proxy for Url.
        /// </summary>
        [NotNull]
        private readonly IWebProxyManager webProxyManager_;

        /// <summary>
        /// The service address is the gateway URL with CertEnrollSvc.asmx appended, and the proxy
        /// is picked for that full address, so Url must be set before Proxy. The timeout goes
        /// straight to the SOAP client's Timeout, which counts milliseconds, as the log line says.
        /// A null or malformed gatewayUrl makes the Uri constructor throw before anything is set.
        /// </summary>
        public CertificateEnrollmentGatewayProxy(string gatewayUrl, int gatewayCallsTimeout, [NotNull] IWebProxyManager webProxyManager)
        {
            if (webProxyManager == null)
            {
                throw new ArgumentNullException("webProxyManager");
            }

            webProxyManager_ = webProxyManager;
            Url = Extensions.UriExtensions.AppendRelativeUri(new Uri(gatewayUrl), "CertEnrollSvc.asmx").AbsoluteUri;
            Timeout = gatewayCallsTimeout;
            Proxy = webProxyManager.GetProxy(Url);
            Log.InfoFormat("Используется шлюз по адресу {0}. Таймаут для обращений к шлюзу - {1} ms.", Url, gatewayCallsTimeout);
            Log.InfoFormat("Настройки прокси: {0}.", webProxyManager.GetProxySettings());
        }

        [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute]
        public RequestForm[] GetRequestForms(string tokenId, RequestFormState formState)
        {
            var methodCallLogEntry = this.FormatGetRequestFormsCallLogEntry(tokenId, formState);
            // Logs only the number of forms, for example "RequestForm[3]" for three forms.
            Func<RequestForm[], string> resultLogger = requestForms => String.Format("RequestForm[{0}]", requestForms.Length);

            // The name string must match this method's own name, because the SOAP client's Invoke
            // finds the web method by that name on this class.
            return InvokeWebMethod(methodCallLogEntry, resultLogger, "GetRequestForms", tokenId, formState);
        }

        [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute]
        public void PostCaRequest(string tokenId, CaRequest caRequest)
        {
            var methodCallLogEntry = this.FormatPostCaRequestCallLogEntry(tokenId, caRequest);

            InvokeWebMethod(methodCallLogEntry, "PostCaRequest", tokenId, caRequest);
        }

        [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute]
        public CaResponse GetCaResponse(string tokenId, Guid formId)
        {
            var methodCallLogEntry = this.FormatGetCaResponseCallLogEntry(tokenId, formId);
            // Writes "CaResponse = null" for a null result, a case the controllers also accept as
            // no answer yet.
            Func<CaResponse, string> resultLogger = caResponse => String.Format("CaResponse = {0}", caResponse == null ? "null" : caResponse.ToString());

            return InvokeWebMethod(methodCallLogEntry, resultLogger, "GetCaResponse", tokenId, formId);
        }

        [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute]
        public void ArchiveRequestForm(string tokenId, Guid formId)
        {
            var methodCallLogEntry = this.FormatArchiveRequestFormCallLogEntry(tokenId, formId);

            InvokeWebMethod(methodCallLogEntry, "ArchiveRequestForm", tokenId, formId);
        }

        [SoapDocumentMethod]
        public Guid PostProlongationRequest(string tokenId, CaRequest caRequest)
        {
            var methodCallLogEntry = this.FormatPostProlongationRequestCallLogEntry(tokenId, caRequest);
            Func<Guid, string> resultLogger = formId => String.Format("FormId = '{0}'", formId);

            return InvokeWebMethod(methodCallLogEntry, resultLogger, "PostProlongationRequest", tokenId, caRequest);
        }

        /// <summary>
        /// Wrapper for operations without a result. It starts at retry depth 0, and Invoke's
        /// returned array is discarded.
        /// </summary>
        private void InvokeWebMethod(string methodCallLogEntry, string methodName, params object [] @params)
        {
            InvokeWebMethod(0, methodCallLogEntry, () =>
            {
                Log.InfoFormat("Вызов {0}...", methodCallLogEntry);

                Invoke(methodName, @params);

                Log.InfoFormat("Вызов {0} завершен.", methodCallLogEntry);

                // Void-функция, чтобы в нее можно было упаковать обертку.
                return (object)null;
            });
        }

        /// <summary>
        /// The first element of Invoke's result array holds the web method's return value and is
        /// cast to TResult. The start and end log lines sit inside the lambda, so every retry logs
        /// them again.
        /// </summary>
        private TResult InvokeWebMethod<TResult>(string methodCallLogEntry, Func<TResult, string> resultLogger, string methodName, params object[] @params)
        {
            return InvokeWebMethod(0, methodCallLogEntry, () =>
            {
                Log.InfoFormat("Вызов {0}...", methodCallLogEntry);

                var result = (TResult)Invoke(methodName, @params)[0];

                Log.InfoFormat("Вызов {0} вернул {1}.", methodCallLogEntry, resultLogger(result));

                return result;
            });
        }

        /// <summary>
        /// Each retry adds one to recursionDepth, and the check runs before the call. With a limit
        /// of 3, depths 0 to 3 run, so a call is tried at most four times. Reaching depth 4 throws
        /// InvalidOperationException out of the previous level's catch block, so the general error
        /// log below does not record it.
        /// </summary>
        private TResult InvokeWebMethod<TResult>(int recursionDepth, string methodCallLogEntry, Func<TResult> invokeWebMethod)
        {
            const int maxRecursionDepth = 3;
            if (recursionDepth > maxRecursionDepth)
            {
                throw new InvalidOperationException("Было предпринято слишком много неудачных попыток изменения настроек прокси.");
            }

            try
            {
                return InvokeWebMethodWithStopWatch(methodCallLogEntry, invokeWebMethod);
            }
            catch (WebException e)
            {
                // A WebException rethrown from this block is not caught by the general handler
                // below, because both catch clauses belong to the same try. It is logged only
                // here, with its status.
                Log.Error(String.Format("Произошла ошибка типа WebException: {{Status = {0}}}.", e.Status), e);

                // Errors not classed as proxy related are rethrown unchanged, with no retry.
                if (!IsErrorProxyRelated(e))
                {
                    throw;
                }

                Log.Info("Пробуем поменять настройки прокси.");

                // If the manager reports that it could not change its settings, the original
                // exception is rethrown and no retry happens.
                if (!webProxyManager_.UpdateProxySettings(e))
                {
                    throw;
                }

                // The Proxy property must be reset here, or the retry would still go through the
                // proxy chosen before the update.
                Proxy = webProxyManager_.GetProxy(Url);

                Log.InfoFormat("Настройки прокси были обновлены: {0}.", webProxyManager_.GetProxySettings());

                return InvokeWebMethod(recursionDepth + 1, methodCallLogEntry, invokeWebMethod);
            }
            catch (Exception e)
            {
                // Reached for exceptions other than WebException, such as a SOAP fault returned by
                // the service. These are logged with the call label and rethrown.
                Log.Error(String.Format("При обработке запроса {0} на шлюзе произошла ошибка.", methodCallLogEntry), e);

                throw;
            }
        }

        /// <summary>
        /// The finally block logs the elapsed time whether the call returns or throws, so failed
        /// attempts are timed too.
        /// </summary>
        private static TResult InvokeWebMethodWithStopWatch<TResult>(string methodCallLogEntry, Func<TResult> invokeWebMethod)
        {
            var stopWatch = Stopwatch.StartNew();
            try
            {
                return invokeWebMethod();
            }
            finally
            {
                Log.InfoFormat("Время обработки запроса {0}: {1}.", methodCallLogEntry, stopWatch.FormatElapsedTime());
            }
        }

        /// <summary>
        /// Treats HTTP 305 Use Proxy, 407 Proxy Authentication Required and 502 Bad Gateway, and
        /// name-resolution failures for either the host or the proxy, as proxy related. Any other
        /// status returns false, for example a timeout or a 500 response.
        /// </summary>
        private static bool IsErrorProxyRelated(WebException e)
        {
            switch (e.Status)
            {
                case WebExceptionStatus.ProtocolError:
                    // For ProtocolError, the response is read as an HTTP response to get its
                    // status code.
                    var response = (HttpWebResponse)e.Response;
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.UseProxy:
                        case HttpStatusCode.ProxyAuthenticationRequired:
                        case HttpStatusCode.BadGateway:
                            return true;
                    }

                    return false;
                case WebExceptionStatus.NameResolutionFailure:
                case WebExceptionStatus.ProxyNameResolutionFailure:
                    return true;
            }

            return false;
        }
    }
}
