/*
 * Holds the active request forms of one token. GetActiveRequestForms asks a new gateway proxy for
 * the forms in the Active state and replaces the list with one RequestFormController per form,
 * each sharing the same proxy factory.
 */
namespace EvmeDex.Enroll.Client
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;

    using EvmeDex.Enroll.Interfaces;

    public class EnrollmentController
    {
        private readonly IGatewayProxyFactory gatewayProxyFactory_;

        private readonly string tokenId_;

        /// <summary>
        /// Replaced as a whole on each refresh. Controllers from an earlier refresh keep their own
        /// state but drop out of ActiveForms.
        /// </summary>
        private System.Collections.Generic.List<RequestFormController> activeForms_;

        public EnrollmentController([NotNull] IGatewayProxyFactory gatewayProxyFactory, string tokenId)
        {
            if (gatewayProxyFactory == null)
            {
                throw new ArgumentNullException("gatewayProxyFactory");
            }

            gatewayProxyFactory_ = gatewayProxyFactory;
            tokenId_ = tokenId;

            activeForms_ = new System.Collections.Generic.List<RequestFormController>();
        }

        public ReadOnlyCollection<RequestFormController> ActiveForms
        {
            get
            {
                // The wrapper views the list object current at the time of the call. After a
                // refresh, a collection taken earlier still shows the previous forms.
                return activeForms_.AsReadOnly();
            }
        }

        public void GetActiveRequestForms()
        {
            var proxy = gatewayProxyFactory_.GetGatewayProxy();
            var requestForms = proxy.GetRequestForms(tokenId_, RequestFormState.Active);

            // If any form lacks raw request data, ImmutableRequestForm throws and the previous
            // list stays in place.
            activeForms_ = requestForms.Select(f => new RequestFormController(gatewayProxyFactory_, new ImmutableRequestForm(f))).ToList();
        }
    }
}
