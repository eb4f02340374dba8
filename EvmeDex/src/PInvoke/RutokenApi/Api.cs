using System;
using System.IO;
using System.Runtime.InteropServices;

namespace EvmeDex.PInvoke.RutokenApi {
    /// <summary>
    /// Every entry point returns an int status where zero is success and the constants below are
    /// the recognised failures; callers compare against these rather than relying on exceptions.
    /// </summary>
    internal static class Api {

        #region ExternalApi

        /// <summary>
        /// Begins an enumeration of readers.
        /// </summary>
        [DllImport("rtAPIlt.dll")]
        public static extern int rtlOpenReadersEnum(
            out ReadersEnumHandle phReadersEnum);

        /// <summary>
        /// Continues an enumeration of readers.
        /// </summary>
        [DllImport("rtAPIlt.dll", EntryPoint = "rtlGetNextReader_W", CharSet = CharSet.Unicode)]
        public static extern int rtlGetNextReader(
            ReadersEnumHandle hReadersEnum, 
            out RTL_READER_INFO pReaderInfo);

        /// <summary>
        /// Connects to a Rutoken.
        /// </summary>
        [DllImport("rtAPIlt.dll", EntryPoint = "rtlBindToken_W", CharSet = CharSet.Unicode)]
        public static extern int rtlBindToken(
            out TokenHandle phToken, 
            [MarshalAs(UnmanagedType.LPWStr)] string lpszReader);

        /// <summary>
        /// Authenticates the user (retail Rutoken modules).
        /// </summary>
        [DllImport("rtAPIlt.dll", EntryPoint = "rtlLoginToken_W", CharSet = CharSet.Unicode)]
        public static extern int rtlLoginToken(
            TokenHandle hToken,
            [MarshalAs(UnmanagedType.LPWStr)] string lpszPin);

        /// <summary>
        /// Logout from the token (retail Rutoken modules).
        /// </summary>
        [DllImport("rtAPIlt.dll")]
        public static extern int rtlLogoutToken(TokenHandle hToken);

        /// <summary>
        /// Functions for working with Rutoken's label.
        /// </summary>
        [DllImport("rtAPIlt.dll", EntryPoint = "rtlGetTokenLabel_A", CharSet = CharSet.Ansi)]
        public static extern int rtlGetTokenLabel(
            TokenHandle hToken, 
            UnmanagedBuffer lpszLabel, 
            ref int pdwLen);

        /// <summary>
        /// Functions for working with Rutoken's identifier (retail Rutoken modules).
        /// </summary>
        [DllImport("rtAPIlt.dll", EntryPoint = "rtlGetTokenID_A", CharSet = CharSet.Ansi)]
        public static extern int rtlGetTokenID(
            TokenHandle hToken, 
            UnmanagedBuffer lpszId, 
            ref int pdwLen);

        /// <summary>
        /// Get a handle to the root catalog.
        /// </summary>
        [DllImport("rtAPIlt.dll")]
        public static extern int rtlOpenRootDir(
            out DirHandle phRootDir,
            TokenHandle hToken, 
            ushort wVendorID,
            ushort wProductID);

        /// <summary>
        /// Creates a new catalog.
        /// </summary>
        [DllImport("rtAPIlt.dll")]
        public static extern int rtlCreateDir(
            out DirHandle phDir,
            DirHandle hParent, 
            ushort wDirName,
            bool bPrivate_IsNotUsed);

        /// <summary>
        /// Get a handle to the specified Rutoken catalog.
        /// </summary>
        [DllImport("rtAPIlt.dll")]
        public static extern int rtlOpenDir(
            out DirHandle phDir,
            ushort wDirName, 
            DirHandle hParent);

        /// <summary>
        /// Receives parameters for an existing catalog.
        /// </summary>
        [DllImport("rtAPIlt.dll")]
        public static extern int rtlGetDirInfo(
            DirHandle hDir, 
            out RTL_DIR_INFO pDirInfo);

        /// <summary>
        /// Delete the catalog.
        /// </summary>
        [DllImport("rtAPIlt.dll")]
        public static extern int rtlDeleteDir(DirHandle hDir);

        /// <summary>
        /// Starts listing the name of subdirectories.
        /// </summary>
        [DllImport("rtAPIlt.dll")]
        public static extern int rtlOpenDirEnum(
            out DirsEnumHandle phDirsEnum,
            DirHandle hParentDir);

        /// <summary>
        /// Returns the following entry in the directory.
        /// </summary>
        [DllImport("rtAPIlt.dll")]
        public static extern int rtlGetNextDir(
            DirsEnumHandle hDirsEnum, 
            out RTL_DIR_INFO pDirInfo);

        /// <summary>
        /// Starts listing the name of files.
        /// </summary>
        [DllImport("rtAPIlt.dll")]
        public static extern int rtlOpenFilesEnum(
            out FilesEnumHandle phFilesEnum, 
            DirHandle hDir);

        /// <summary>
        /// Returns the following entry in the directory.
        /// </summary>
        [DllImport("rtAPIlt.dll")]
        public static extern int rtlGetNextFile(
            FilesEnumHandle hFilesEnum, 
            out RTL_FILE_INFO pFileInfo);

        /// <summary>
        /// Get a handle to the specified Rutoken file.
        /// </summary>
        [DllImport("rtAPIlt.dll")]
        public static extern int rtlOpenFile(
            out FileHandle phFile, 
            DirHandle hDir,            
            ushort wFileName);

        /// <summary>
        /// Creates a new file.
        /// </summary>
        [DllImport("rtAPIlt.dll")]
        public static extern int rtlCreateFile(
            out FileHandle phFile, 
            DirHandle hDir, 
            ushort wFileName,
            ushort wFileSize, 
            bool bPrivate);

        /// <summary>
        /// Reads a file.
        /// </summary>
        [DllImport("rtAPIlt.dll")]
        public static extern int rtlReadFile(
            FileHandle hFile, 
            ushort wOffset, 
            ushort wLen,
            UnmanagedBuffer pbData, 
            int dwDataLen);

        /// <summary>
        /// Writes to a file.
        /// </summary>
        [DllImport("rtAPIlt.dll")]
        public static extern int rtlWriteFile(
            FileHandle hFile, 
            ushort wOffset, 
            IntPtr pbData,
            ushort wLen);

        /// <summary>
        /// Deletes the file.
        /// </summary>
        [DllImport("rtAPIlt.dll")]
        public static extern int rtlDeleteFile(FileHandle hFile);

        /// <summary>
        /// Receives information for the specified file.
        /// </summary>
        [DllImport("rtAPIlt.dll")]
        public static extern int rtlGetFileInfo(
            FileHandle hFile,
            out RTL_FILE_INFO pFileInfo);

        /// <summary>
        /// typedef struct _RTL_READER_INFO {
        ///     WCHAR szReaderName[MAX_PATH];
        ///     CK_BBOOL bTokenPresent;
        /// } RTL_READER_INFO;
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct RTL_READER_INFO {
            /// <summary>
            /// The native field is a fixed inline array of MAX_PATH wide chars, so longer reader
            /// names are truncated by marshalling and the struct size depends on this constant.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string szReaderName;
            /// <summary>
            /// The native field is a one-byte CK_BBOOL, while a plain bool marshals as a four-byte
            /// Win32 BOOL by default, so it is marshalled explicitly as a single byte.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public bool bTokenPresent;
        }

        /// <summary>
        /// typedef struct _RTL_DIR_INFO {
        ///     WORD wDirName;
        ///     BOOL IsPrivate;
        ///     WORD wSize;
        /// } RTL_DIR_INFO;
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct RTL_DIR_INFO {
            /// <summary>
            /// Explicit offsets reproduce the native packed layout: a two-byte WORD, a four-byte
            /// BOOL and another WORD with no padding, eight bytes in all.
            /// </summary>
            [FieldOffset(0)]
            public ushort wDirName;
            /// <summary>
            /// Native BOOL is four bytes, so it is kept as uint; nonzero means private.
            /// </summary>
            [FieldOffset(2)]
            public uint isPrivate;
            /// <summary>
            /// Offset 6 follows 2 for the name plus 4 for the BOOL; sequential layout would insert
            /// alignment padding and misread this field.
            /// </summary>
            [FieldOffset(6)]
            public ushort wSize;
        }

        /// <summary>
        /// typedef struct _RTL_FILE_INFO {
        ///     WORD wFileName;
        ///     BOOL IsPrivate;
        ///     WORD wSize;
        /// } RTL_FILE_INFO;
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct RTL_FILE_INFO {
            /// <summary>
            /// Same packed eight-byte layout as RTL_DIR_INFO; both offsets must stay in step with
            /// the native header.
            /// </summary>
            [FieldOffset(0)]
            public ushort wFileName;
            /// <summary>
            /// Four-byte native BOOL held as uint; nonzero means the file is private.
            /// </summary>
            [FieldOffset(2)]
            public uint isPrivate;
            /// <summary>
            /// File size is a WORD, so a file can hold at most 65535 bytes, matching the ushort
            /// size and offset parameters of the read and write calls.
            /// </summary>
            [FieldOffset(6)]
            public ushort wSize;
        }

        #endregion

        #region Constants

        // Rutoken specific
        public const int E_RTL_WRONG_PIN = unchecked((int)0x81116300);            // Wrong authentication code
        /// <summary>
        /// All token errors share the 0x8111 prefix, and the low two bytes carry the card status
        /// word, for example 0x6581 here.
        /// </summary>
        public const int E_RTL_MEMORY_FAILURE = unchecked((int)0x81116581);       // Superfluous time to create a new object
        /// <summary>
        /// The trailing bytes act as a status word, so several codes differ only in the last byte;
        /// compare the whole value, not a masked part.
        /// </summary>
        public const int E_RTL_WRONG_LENGTH = unchecked((int)0x81116700);         // Wrong list length
        /// <summary>
        /// Returned when file or directory operations run before a successful rtlLoginToken.
        /// </summary>
        public const int E_RTL_NOTLOGGEDIN = unchecked((int)0x81116982);          // Not authenticaled as a user
        public const int E_RTL_DO_BLOCKED = unchecked((int)0x81116983);           // Access denied
        public const int E_RTL_BAD_CONDITIONS = unchecked((int)0x81116985);       // Cannot change the signature
        /// <summary>
        /// Comments here are the native descriptions; code should branch on the constant value, not
        /// on the wording.
        /// </summary>
        public const int E_RTL_WRONG_INPUT = unchecked((int)0x81116A80);          // Invalid identifier
        public const int E_RTL_FILE_NOT_FOUND = unchecked((int)0x81116A82);       // File not found
        public const int E_RTL_LOW_EEPROM = unchecked((int)0x81116A84);           // There is not enough memory
        public const int E_RTL_WRONG_PARAMETERS = unchecked((int)0x81116A86);     // Invalid length
        /// <summary>
        /// Lets callers treat creating an existing directory or file as a distinct outcome from
        /// other failures.
        /// </summary>
        public const int E_RTL_FILE_ALREADY_EXISTS = unchecked((int)0x81116A89);  // Such root directory has already been created
        public const int E_RTL_WRONG_OFFSET = unchecked((int)0x81116B00);         // Wrong offset
        public const int E_RTL_WRONG_OUTPUT_BUFFER_LENGTH = unchecked((int)0x81116C00); // Invalid buffer length
        public const int E_RTL_PROTOCOL_ERROR = unchecked((int)0x81116F83);       // Abnormal termination
        /// <summary>
        /// Another process holds the token; the condition can be transient, unlike parameter
        /// errors.
        /// </summary>
        public const int E_RTL_RUTOKEN_BUSY = unchecked((int)0x81116F84);         // Rutoken is occupied by other process
        public const int E_RTL_TOO_MANY_FILES = unchecked((int)0x81116F85);       // You cannot create a new file because the struct is full
        public const int E_RTL_NOT_GUEST_RIGHTS = unchecked((int)0x81116F86);     // Operation is not permitted with current user rights

        // HRESULT
        public const int S_OK = 0x00000000;
        /// <summary>
        /// Generic HRESULT codes the library returns alongside its own token codes.
        /// </summary>
        public const int E_POINTER = unchecked((int)0x80004003);
        public const int E_INVALIDARG = unchecked((int)0x80070057);
        /// <summary>
        /// Returned by the label and ID calls when the buffer is too small; the length argument
        /// then carries the required size.
        /// </summary>
        public const int E_INSUFFICIENT_BUFFER = unchecked((int)0x8007007A);

        /// <summary>
        /// Win32 ERROR_NO_MORE_ITEMS wrapped as an HRESULT; the enumeration calls use it to signal
        /// the normal end of the list rather than a failure.
        /// </summary>
        public const int ERROR_NO_MORE_ITEMS = unchecked((int)0x80070103);

        // SCARD
        public const int SCARD_W_REMOVED_CARD = unchecked((int)0x80100069);

        // Other constants
        public const ushort RTAPILT_VENDOR_ID__TEST = 0xffff; // зарезервировано для тестового использования
        /// <summary>
        /// Vendor identifiers select which root directory rtlOpenRootDir opens, so different values
        /// give separate file trees on one token.
        /// </summary>
        public const ushort RTAPILT_VENDOR_ID__TELNOVIK = 0xf004;
        /// <summary>
        /// Must equal the value used when the root was created, or the root will not be found.
        /// </summary>
        public const ushort RTAPILT_VENDOR_ID__AKTIV_CO = 0xf000;

        /// <summary>
        /// Passed as the read length to fetch the file from the offset to its end; the output
        /// buffer must still be large enough for the result.
        /// </summary>
        public const ushort RTL_FILE_READ_WHOLE = 0xffff; // read whole file

        /// <summary>
        /// Used by the struct above, so changing it alters the marshalled size of RTL_READER_INFO
        /// and breaks the native call.
        /// </summary>
        private const int MAX_PATH = 260;

        #endregion
    }
}
