/*
 * Collects the policy violations found while verifying one request and renders them as a report.
 * Policies call AddPolicyViolation as they check fields, and it drops a new entry when an earlier
 * one has the same error text for the same field. Succeeded, PolicyViolationsCount and
 * ErrorMessage are all derived from the collected list.
 */
using EvmeDex.Asn1;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.XPath;

namespace EvmeDex.Enroll
{
    public class NamePolicyResult
    {
        private readonly List<NamePolicyViolation> policyViolations_ =
            new List<NamePolicyViolation>();

        /// <summary>
        /// Always true, since it is readonly and set only here, so AddPolicyViolation always takes
        /// the de-duplicating path.
        /// </summary>
        private readonly bool suppressDuplicateViolations_ = true;

        /// <summary>
        /// Entries match when their requirement error messages are equal and their field OIDs are
        /// equal. The policy and the value are not compared, so when two policies report the same
        /// message for the same field, only the first report is kept.
        /// </summary>
        internal void AddPolicyViolation(
            NamePolicy policy,
            NamePolicyRequirement policyRequirement,
            Oid dataFieldId,
            string dataFieldValue)
        {
            if (!suppressDuplicateViolations_)
            {
                AddPolicyViolationImpl(policy, policyRequirement, dataFieldId, dataFieldValue);
                return;
            }

            // Linear scan over earlier violations. Cost grows with the number already recorded,
            // which is fine for the small counts a single request produces.
            foreach (NamePolicyViolation prev in policyViolations_)
            {
                if (prev.PolicyRequirement.ErrorMessage.Equals(policyRequirement.ErrorMessage) &&
                    prev.DataFieldId.Equals(dataFieldId))
                {
                    return;
                }
            }

            AddPolicyViolationImpl(policy, policyRequirement, dataFieldId, dataFieldValue);
        }

        private void AddPolicyViolationImpl(
            NamePolicy policy,
            NamePolicyRequirement policyRequirement,
            Oid dataFieldId,
            string dataFieldValue)
        {
            policyViolations_.Add(new NamePolicyViolation
            {
                Policy = policy,
                PolicyRequirement = policyRequirement,
                DataFieldId = dataFieldId,
                DataFieldValue = dataFieldValue
            });
        }

        /// <summary>
        /// True exactly when nothing was recorded, which includes results from an empty policy set.
        /// </summary>
        public bool Succeeded
        {
            get
            {
                return policyViolations_.Count == 0;
            }
        }

        public int PolicyViolationsCount
        {
            get
            {
                return policyViolations_.Count;
            }
        }

        /// <summary>
        /// Builds a multi-line report with a header giving the total, then four lines per
        /// violation: the message, the policy OID, the field OID and the entered value.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                if (Succeeded)
                {
                    return "Ошибок не обнаружено.";
                }

                StringBuilder result = new StringBuilder();
                result.AppendLine(String.Format("Были обнаружены следующие нарушения политик имен (всего {0}):",
                    PolicyViolationsCount));

                string dataFieldValue;

                foreach (NamePolicyViolation violation in policyViolations_)
                {
                    result.AppendLine(String.Format(" * {0}",
                        violation.PolicyRequirement.ErrorMessage));

                    result.AppendLine(String.Format("    > Политика имен: {0}.",
                        violation.Policy.Id.ToString(true)));

                    result.AppendLine(String.Format("    > Идентификатор поля, противоречащего политике: {0}.",
                        violation.DataFieldId.ToString(true)));

                    // Null and empty values get different placeholders, so the reader can tell a
                    // missing field from one filled with an empty string.
                    dataFieldValue = violation.DataFieldValue != null ? violation.DataFieldValue : "<не заполнено>";

                    if (dataFieldValue == String.Empty)
                    {
                        dataFieldValue = "<пустая строка>";
                    }

                    result.AppendLine(String.Format("    > Введенное значение: {0}.",
                        dataFieldValue));
                }

                return result.ToString();
            }
        }
    }
}
