/*
 * Classifies a PKI file by its extension alone: .cer and .crt mean a certificate, .p10 means a
 * certificate request, and anything else is Unknown. The match ignores case, and the file's
 * contents are never read.
 */
using System;
using System.IO;

namespace EvmeDex.Enroll
{
    public static class PkiFileParser
    {
        public static PkiFileTypeTag DetermineFileType(string filename)
        {
            // FileInfo only parses the path here, so the file does not need to exist. A name with
            // no extension gets an empty Extension and falls through to Unknown.
            FileInfo fi = new FileInfo(filename);

            if (fi.Extension.Equals(".cer", StringComparison.OrdinalIgnoreCase) ||
                fi.Extension.Equals(".crt", StringComparison.OrdinalIgnoreCase))
            {
                return PkiFileTypeTag.Certificate;
            }

            if (fi.Extension.Equals(".p10", StringComparison.OrdinalIgnoreCase))
            {
                return PkiFileTypeTag.CertificateRequest;
            }

            return PkiFileTypeTag.Unknown;
        }
    }
}
