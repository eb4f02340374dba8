using System.Xml.XPath;

namespace EvmeDex.Enroll
{
    /// <summary>
    /// Утилита для создания и извлечения политик именования.
    /// </summary>
    public static class GlobalNamePolicyResolver
    {
        private static NamePolicyResolver Instance_;

        public static NamePolicyResolver Instance
        {
            // The resolver is created from Config.CertUsageRepository on first access and then
            // reused.
            get { return Instance_ ?? (Instance_ = new NamePolicyResolver(Config.CertUsageRepository)); }
        }
    }
}
