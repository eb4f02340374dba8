namespace EvmeDex
{
    using System;
    using System.Text;
    using PInvoke.CryptoApi;

    /// <summary>
    /// Сведения о среде выполнения программы.
    /// </summary>
    public static class PkiEnvironment
    {
        /// <summary>
        /// Получение текстового описания среды выполнения: ОС, среды .NET, версии программы
        /// и зарегистрированных криптопровайдеров.
        /// </summary>
        /// <returns>
        /// Многострочное описание среды выполнения.
        /// </returns>
        public static string GetEnvironmentInfo()
        {
            StringBuilder result = new StringBuilder();
            result.AppendFormat("ОС: {0} ({1})", Environment.OSVersion,
                Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit").AppendLine();
            result.AppendFormat(".NET: {0}", Environment.Version).AppendLine();
            result.AppendFormat("EvmeDex: {0}", EvmeDexVersionInfo.Version).AppendLine();
            result.Append("Криптопровайдеры:");

            // The text is also shown with error details, so a failure to query the providers is
            // described in it instead of being thrown.
            try {
                foreach (Csp csp in Csp.RegisteredCsps) {
                    using (CryptoProviderContext context = new CryptoProviderContext(csp, KeysetType.CurrentUser)) {
                        result.AppendLine().AppendFormat("  {0}, версия {1}", csp, context.VersionDetails);
                    }
                }
                if (Csp.RegisteredCsps.Count == 0) {
                    result.Append(" не обнаружены");
                }
            } catch (Exception e) {
                result.AppendFormat(" не удалось определить ({0})", e.GetBaseException().Message);
            }

            return result.ToString();
        }
    }
}
