namespace EvmeDex.Enroll
{
    /// <summary>
    /// Проверки восьмибитных кодировок Asn1-строк (один байт на символ).
    /// </summary>
    internal static partial class Asn1StringTypeChecker
    {
        /// <returns>True, если строка соответствует кодировке Asn1.Teletex.</returns>
        public static bool IsTeletexString(string str)
        {
            // One byte per character: any code unit above 255 fails.
            return Is8BitString(str);
        }
        /// <returns>True, если строка соответствует кодировке Asn1.Videotex.</returns>
        public static bool IsVideotexString(string str)
        {
            return Is8BitString(str);
        }
        /// <returns>True, если строка соответствует кодировке Asn1.Graphic.</returns>
        public static bool IsGraphicString(string str)
        {
            // Graphic characters and space only: control characters 0..31, DEL (127) and
            // 128..159 fail, as does any code unit above 255.
            foreach (char c in str)
                if (c < 32 || (c >= 127 && c < 160) || c > 255) return false;
            return true;
        }
        /// <returns>True, если строка соответствует кодировке Asn1.General.</returns>
        public static bool IsGeneralString(string str)
        {
            // Control characters pass, like in Ia5.
            return Is8BitString(str);
        }

        private static bool Is8BitString(string str)
        {
            foreach (char c in str)
                if (c > 255) return false;
            return true;
        }
    }
}
