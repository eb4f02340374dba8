namespace EvmeDex.PInvoke.CryptoApi
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;
    using EvmeDex.Helpers;

    /// <summary>
    /// Средства работы с Data Protection API (DPAPI).
    /// </summary>
    public static class DataProtectionFacilities
    {
        /// <summary>
        /// Шифрование массива байт с использованием Data Protection API.
        /// </summary>
        /// <param name="unprotectedData">
        /// Массив незашифрованных байтов.
        /// </param>
        /// <returns>
        /// Зашифрованный массив байт или <c>null</c>, если <paramref name="unprotectedData"/> имеет значение <c>null</c>.
        /// </returns>
        public static byte[] ProtectData([CanBeNull] byte[] unprotectedData)
        {
            if (unprotectedData == null) {
                return null;
            }

            Api.CRYPT_BLOB unprotectedDataBlob;
            Api.CRYPT_BLOB protectedDataBlob;
            // The array stays pinned while the native call reads it through pbData.
            using (PinnedHandle phandle = new PinnedHandle(unprotectedData)) {
                unprotectedDataBlob = new Api.CRYPT_BLOB {
                    cbData = unprotectedData.Length,
                    pbData = phandle.Address
                };
                protectedDataBlob = new Api.CRYPT_BLOB {
                    cbData = 0,
                    pbData = IntPtr.Zero
                };

                try {
                    // Вызов функции шифрования с флагом CRYPTPROTECT_UI_FORBIDDEN (1).
                    // http://msdn.microsoft.com/en-us/library/windows/desktop/aa380882.aspx
                    if (!Api.CryptProtectData(ref unprotectedDataBlob, String.Empty, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, 1,
                        ref protectedDataBlob)) {
                        throw new CryptoApiException(Marshal.GetLastWin32Error(), "Не удалось зашифровать блок данных.");
                    }

                    // An empty input still produces a blob, so the output is never empty on
                    // success.
                    byte[] protectedData = new byte[protectedDataBlob.cbData];
                    Marshal.Copy(protectedDataBlob.pbData, protectedData, 0, protectedDataBlob.cbData);

                    return protectedData;
                } finally {
                    if (protectedDataBlob.pbData != IntPtr.Zero) {
                        // The native output buffer is freed on both the success and the error
                        // path.
                        Marshal.FreeHGlobal(protectedDataBlob.pbData);
                    }
                }
            }
        }

        /// <summary>
        /// Дешифрование массива байт с использованием Data Protection API.
        /// </summary>
        /// <param name="protectedData">
        /// Массив зашифрованных байтов, который нужно расшифровать.
        /// </param>
        /// <returns>
        /// Расшифрованный массив байт или <c>null</c>, если <paramref name="protectedData"/> имеет значение <c>null</c>.
        /// </returns>
        public static byte[] UnprotectData([CanBeNull] byte[] protectedData)
        {
            if (protectedData == null) {
                return null;
            }

            Api.CRYPT_BLOB protectedDataBlob;
            Api.CRYPT_BLOB unprotectedDataBlob;
            using (PinnedHandle phandle = new PinnedHandle(protectedData)) {
                protectedDataBlob = new Api.CRYPT_BLOB {
                    cbData = protectedData.Length,
                    pbData = phandle.Address
                };
                unprotectedDataBlob = new Api.CRYPT_BLOB {
                    cbData = 0,
                    pbData = IntPtr.Zero
                };

                try {
                    // Вызов функции дешифрования с флагом CRYPTPROTECT_UI_FORBIDDEN (1).
                    // http://msdn.microsoft.com/en-us/library/windows/desktop/aa380882.aspx
                    if (!Api.CryptUnprotectData(ref protectedDataBlob, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, 1,
                        ref unprotectedDataBlob)) {
                        throw new CryptoApiException(Marshal.GetLastWin32Error(), "Не удалось расшифровать блок данных.");
                    }

                    byte[] unprotectedData = new byte[unprotectedDataBlob.cbData];
                    Marshal.Copy(unprotectedDataBlob.pbData, unprotectedData, 0, unprotectedDataBlob.cbData);

                    return unprotectedData;
                } finally {
                    // The output buffer is freed even when copying it fails.
                    if (unprotectedDataBlob.pbData != IntPtr.Zero) {
                        Marshal.FreeHGlobal(unprotectedDataBlob.pbData);
                    }
                }
            }
        }

        /// <summary>
        /// Шифрование строки с использованием Data Protection API.
        /// </summary>
        /// <param name="unprotectedString">
        /// Строка, которую нужно зашифровать.
        /// </param>
        /// <returns>
        /// Зашифрованная строка или <c>null</c>, если <paramref name="unprotectedString"/> имеет значение <c>null</c>.
        /// </returns>
        /// <remarks>
        /// Для кодирования зашифрованных данных используется кодировка Base64.
        /// </remarks>
        public static string ProtectString([CanBeNull] string unprotectedString)
        {
            if (unprotectedString == null) {
                return null;
            }

            // UTF-8 is used here and must match the decoding in UnprotectString.
            byte[] unprotectedData = Encoding.UTF8.GetBytes(unprotectedString);
            byte[] protectedData = ProtectData(unprotectedData);

            // Кодирование строки protectedString единообразно (используется только Base64).
            string protectedString = Base64.Encode(protectedData);
            return protectedString;
        }

        /// <summary>
        /// Дешифрование строки с использованием Data Protection API.
        /// </summary>
        /// <param name="protectedString">
        /// Строка, которую нужно расшифровать.
        /// </param>
        /// <returns>
        /// Расшифрованная строка или <c>null</c>, если <paramref name="protectedString"/> имеет значение <c>null</c>.
        /// </returns>
        /// <remarks>
        /// Предполагается, что входные данные закодированы по алгоритму Base64.
        /// </remarks>
        public static string UnprotectString([CanBeNull] string protectedString)
        {
            if (protectedString == null) {
                return null;
            }

            // Декодирование строки protectedString единообразно (используется только Base64).
            byte[] protectedData = Base64.Decode(protectedString);
            byte[] unprotectedData = UnprotectData(protectedData);

            // Decoding must mirror ProtectString's UTF-8, or non-ASCII text will be garbled.
            string unprotectedString = Encoding.UTF8.GetString(unprotectedData);
            return unprotectedString;
        }
    }
}
