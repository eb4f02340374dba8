namespace EvmeDex
{
    using System;

    /// <summary>
    /// Версия EvmeDex, взятая из версии сборки EvmeDex.
    /// </summary>
    public static class EvmeDexVersionInfo
    {
        /// <summary>
        /// Версия сборки.
        /// </summary>
        public static Version Version
        {
            get { return typeof(EvmeDexVersionInfo).Assembly.GetName().Version; }
        }

        /// <summary>
        /// Номер сборки (третий компонент версии).
        /// </summary>
        public static int BuildNumber
        {
            get { return Version.Build; }
        }
    }
}
