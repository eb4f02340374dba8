/*
 * Presence requirement fixed to the Forbidden mode. The caller chooses only the attribute OID.
 */
namespace EvmeDex.Enroll
{
    /// <summary>
    /// Проверка запрещенных DN-атрибутов.
    /// </summary>
    public class ForbiddenDnAttributeNPR : DnAttributePresenceNPR
    {
        public ForbiddenDnAttributeNPR(Oid dnAttributeId)
            : base(dnAttributeId, PresenceRequirement.Forbidden)
        { }
    }
}
