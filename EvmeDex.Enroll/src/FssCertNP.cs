/*
 * Checks a subject distinguished name against the name policy for the FSS certificate OID. Both
 * FSS attributes must be present, the insurant registration number must be exactly ten digits and
 * the subdivision code exactly four. Verify does not stop at the first problem: it records each
 * violation in the supplied NamePolicyResult, so one call can report several.
 */
namespace EvmeDex.Enroll
{
	using System.Collections.Generic;

	public sealed class FssInsurantRegNumberFormatNPR
		: RegexpMatchNPR
	{
		/// <summary>
		/// The pattern is anchored at both ends: "1234567890" matches, while "123456789" and
		/// "12345678901" do not.
		/// </summary>
		public FssInsurantRegNumberFormatNPR()
			: base(@"^\d{10}$")
		{
		}

		public override string ErrorMessage
		{
			get { return "Реестровый номер страхователя в системе ФСС РФ должен состоять из 10-ти цифр."; }
		}
	}

	public sealed class FssSubdivisionCodeFormatNPR
		: RegexpMatchNPR
	{
		public FssSubdivisionCodeFormatNPR()
			: base(@"^\d{4}$")
		{
		}

		public override string ErrorMessage
		{
			get { return "Код подразделения ФСС РФ должен состоять из 4-х цифр."; }
		}
	}

	internal sealed class FssCertNP
		: NamePolicy
	{
		public static readonly Oid OID = new Oid("1.2.643.3.7.2.1.1.2.8");

		/// <summary>
		/// The rules are static and shared by every instance; Verify only reads them.
		/// </summary>
		private static readonly List<DnAttributePresenceNPR> DnAttributePresenceReqs =
			new List<DnAttributePresenceNPR>
			{
				new RequiredDnAttributeNPR(KnownDnAttributes.FssInsurantRegNumber),
				new RequiredDnAttributeNPR(KnownDnAttributes.FssSubdivisionCode)
			};

		private static readonly FssInsurantRegNumberFormatNPR InsurantRegNumberFormatReq = new FssInsurantRegNumberFormatNPR();
		private static readonly FssSubdivisionCodeFormatNPR SubdivisionCodeFormatReq = new FssSubdivisionCodeFormatNPR();

		public FssCertNP()
			: base(OID)
		{
		}

		public override void Verify(EvmeDex.Asn1.DistinguishedName dn, NamePolicyResult pr)
		{
			foreach (var req in DnAttributePresenceReqs)
			{
				if (!req.Satisfied(dn))
				{
					// A missing attribute has no value to show, so null is passed as the offending
					// value.
					pr.AddPolicyViolation(this, req, req.DnAttributeId, null);
				}
			}

			{
				// The format checks run whatever the presence checks above found; each attribute's
				// value is read and tested separately.
				var value = dn[KnownDnAttributes.FssInsurantRegNumber];
				
				if (!InsurantRegNumberFormatReq.Satisfied(value))
				{
					pr.AddPolicyViolation(this, InsurantRegNumberFormatReq, KnownDnAttributes.FssInsurantRegNumber, value);
				}
				
				value = dn[KnownDnAttributes.FssSubdivisionCode];
				
				if (!SubdivisionCodeFormatReq.Satisfied(value))
				{
					pr.AddPolicyViolation(this, SubdivisionCodeFormatReq, KnownDnAttributes.FssSubdivisionCode, value);
				}
			}
		}
	}
}
