namespace EvmeDex.Enroll
{
    /// <summary>
    /// Проверка наличия обязательных DN-атрибутов.
    /// </summary>
    public class RequiredDnAttributeNPR : DnAttributePresenceNPR
    {
        /// <summary>
        /// This marks the attribute as Required for the presence check in the base class.
        /// </summary>
        public RequiredDnAttributeNPR(Oid dnAttributeId)
            : base(dnAttributeId, PresenceRequirement.Required)
        { }
    }
}
