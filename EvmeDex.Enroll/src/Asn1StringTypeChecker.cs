using System;
using System.Text.RegularExpressions;

namespace EvmeDex.Enroll
{
    /// <summary>
    /// Средства для проверки строк для соответствия
    /// кодировкам Asn1-строк.
    /// </summary>
    internal static partial class Asn1StringTypeChecker
    {
        /// <returns>True, если строка соответствует кодировке Asn1.Numeric.</returns>
        public static bool IsNumericString(string str)
        {
            // Only digits and spaces pass. The empty string matches because the pattern allows
            // zero characters.
            return Regex.IsMatch(str, @"^[0-9 ]*$");
        }
        /// <returns>True, если строка соответствует кодировке Asn1.Printable.</returns>
        public static bool IsPrintableString(string str)
        {
            // The hyphen sits between ',' and '.', so it forms the range ",-.". That range admits
            // comma, hyphen and period, and moving the hyphen would change the allowed set.
            return Regex.IsMatch(str, @"^[0-9a-zA-Z '()+,-./:=?]*$");
        }
        /// <returns>True, если строка соответствует кодировке Asn1.Ia5.</returns>
        public static bool IsIa5String(string str)
        {
            // Any code unit above 127 fails, so every non-ASCII character is rejected. Control
            // characters 0..31 pass.
            foreach (char c in str)
                if (c > 127) return false;
            return true;
        }
        /// <returns>True, если строка соответствует кодировке Asn1.Visible.</returns>
        public static bool IsVisibleString(string str)
        {
            // Only printable ASCII 32..126 passes. Tab, newline and DEL (127) fail.
            foreach (char c in str)
                if (c < 32 || c > 126) return false;
            return true;
        }
        /// <returns>True, если строка соответствует кодировке Asn1.Universal.</returns>
        public static bool IsUniversalString(string str)
        {
            // Every string passes this check.
            return true;
        }
        /// <returns>True, если строка соответствует кодировке Asn1.Bmp.</returns>
        public static bool IsBmpString(string str)
        {
            return true;
        }
        /// <returns>True, если строка соответствует кодировке Asn1.Utf8.</returns>
        public static bool IsUtf8String(string str)
        {
            return true;
        }
        /// <returns>True, если строка соответствует хотя-бы одной из кодировок Asn1.Printable, Asn1.Bmp, Asn1.Universal, Asn1.Utf8.</returns>
        public static bool IsDirectoryString(string str)
        {
            // The Bmp, Universal and Utf8 checks accept every string, so this returns true for any
            // string.
            return IsPrintableString(str) || IsBmpString(str) || IsUniversalString(str) || IsUtf8String(str);
        }
        /// <returns>True, если строка соответствует кодировке <paramref name="type"/>.</returns>
        public static bool IsStringOfAsn1Type(string str, Asn1StringType type)
        {
            // The Teletex, Videotex, Graphic and General checks live in the other part of this
            // partial class. An unknown enum value throws ArgumentException instead of returning
            // false.
            switch (type)
            {
                case Asn1StringType.Numeric:
                    return IsNumericString(str);
                case Asn1StringType.Printable:
                    return IsPrintableString(str);
                case Asn1StringType.Teletex:   
                    return IsTeletexString(str);
                case Asn1StringType.Videotex:  
                    return IsVideotexString(str);
                case Asn1StringType.Ia5:      
                    return IsIa5String(str);
                case Asn1StringType.Graphic:   
                    return IsGraphicString(str);
                case Asn1StringType.Visible:   
                    return IsVisibleString(str);
                case Asn1StringType.General:   
                    return IsGeneralString(str);
                case Asn1StringType.Universal: 
                    return IsUniversalString(str);
                case Asn1StringType.Bmp:       
                    return IsBmpString(str);
                case Asn1StringType.Utf8:      
                    return IsUtf8String(str);
                case Asn1StringType.Directory: 
                    return IsDirectoryString(str);
                default: throw new ArgumentException(string.Format("Неизвестное значение перечислимого типа EvmeDex.Enroll.Asn1StringType: {0}.", type));
            }
        }
    }
}
