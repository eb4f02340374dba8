/*
 * Parses a RequestForm into read-only views. The raw request data is decoded once, and the subject
 * name, alternative names, usage and signature qualification are all derived from that decoded
 * data in the constructor. FormId, TokenId, state and reason are read from the wrapped form on
 * each access.
 */
using System;

using EvmeDex.Asn1;
using EvmeDex.Enroll.Interfaces;

namespace EvmeDex.Enroll.Client
{
    public class ImmutableRequestForm
    {
        private readonly RequestForm form_;

 
        public ImmutableRequestForm([NotNull] RequestForm form)
        {
            if (form == null)
            {
                throw new ArgumentNullException("form");
            }

            // Raw request data is required because every derived property is built from it.
            // CertificateToRenew is optional and stays null when the form has none.
            if (form.RawRequestData == null)
            {
                throw new ArgumentException("form.RawRequestData == null.", "form");
            }

            form_ = form;

            RawCertificateRequestData = new RawCertificateRequestData(form.RawRequestData);
            SubjectName = new ImmutableSubjectName(RawCertificateRequestData.SubjectName);
            // The alternative-name, usage and qualification extractors all read the same
            // certificate extensions from the decoded request.
            AlternativeNames = AlternativeNamesExtractor.ExtractAlternativeNames(RawCertificateRequestData.CertificateExtensions);
            CertificateUsage = CertificateUsageExtractor.ExtractCertificateUsage(RawCertificateRequestData.CertificateExtensions);
            SubjectSignatureQualification = SubjectSignatureQualificationExtractor.ExtractSubjectSignatureQualification(RawCertificateRequestData.CertificateExtensions);

            if (form_.CertificateToRenew != null)
            {
                CertificateToRenew = PkiFactory.CreateCertificate(form_.CertificateToRenew);
            }
        }


        public Guid FormId
        {
            get
            {
                return form_.FormId;
            }
        }

        public string TokenId
        {
            get
            {
                return form_.TokenId;
            }
        }

        public RequestFormState FormState
        {
            get
            {
                return form_.FormState;
            }
        }

        public CertificateRequestReason RequestReason
        {
            get
            {
                return form_.RequestReason;
            }
        }

        /// <summary>
        /// These private setters are assigned only in the constructor, so the values do not change
        /// after it.
        /// </summary>
        public Certificate CertificateToRenew { get; private set; }

        public ImmutableSubjectName SubjectName { get; private set; }

        public AlternativeNames AlternativeNames { get; private set; }

        public CertificateUsage CertificateUsage { get; private set; }

        public SubjectSignatureQualification SubjectSignatureQualification { get; private set; }

        public RawCertificateRequestData RawCertificateRequestData { get; private set; }
    }
}
