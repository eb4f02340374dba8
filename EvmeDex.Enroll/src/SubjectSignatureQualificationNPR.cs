/*
 * Requires that a signature qualification value is one of a given list of allowed flag
 * combinations.
 */
using System.Collections.Generic;
using System.Linq;
using EvmeDex.Enroll.Interfaces;

namespace EvmeDex.Enroll
{
    internal sealed class SubjectSignatureQualificationNPR : NamePolicyRequirement
    {
        public SubjectSignatureQualificationNPR(IEnumerable<SubjectSignatureQualification> validQualifications)
        {
            validQualifications_ = validQualifications;
        }

        public bool Satisfied(SubjectSignatureQualification signatureQualification)
        {
            // This tests exact membership, not a subset. With {Executive | ResponsibleExecutor}
            // allowed, the value Executive alone fails.
            return validQualifications_.Contains(signatureQualification);
        }

        public override string ErrorMessage
        {
            get { return "Указано некорректное значение квалификации подписи владельца сертификата."; }
        }

        private readonly IEnumerable<SubjectSignatureQualification> validQualifications_;
    }
}
