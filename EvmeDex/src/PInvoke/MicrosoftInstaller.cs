/*
 * Reads an installed product's version string from Windows Installer with MsiGetProductInfo and
 * parses it into a Version. The native call is made twice: once with an empty buffer to learn the
 * needed length, then with a buffer sized from that length. An unexpected code from either call
 * throws WinApiException.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using EvmeDex.PInvoke;

namespace EvmeDex.PInvoke
{
    public static class MicrosoftInstaller
    {
        private const int ERROR_SUCCESS = 0;
        private const int ERROR_MORE_DATA = 234;
        private const int ERROR_UNKNOWN_PRODUCT = 1605;
        private const int ERROR_UNKNOWN_PROPERTY = 1608;

        private const string INSTALLPROPERTY_INSTALLEDPRODUCTNAME = "InstalledProductName";
        private const string INSTALLPROPERTY_VERSIONSTRING = "VersionString";
        private const string INSTALLPROPERTY_HELPLINK = "HelpLink";
        private const string INSTALLPROPERTY_HELPTELEPHONE = "HelpTelephone";
        private const string INSTALLPROPERTY_INSTALLLOCATION = "InstallLocation";
        private const string INSTALLPROPERTY_INSTALLSOURCE = "InstallSource";
        private const string INSTALLPROPERTY_INSTALLDATE = "InstallDate";
        private const string INSTALLPROPERTY_PUBLISHER = "Publisher";
        private const string INSTALLPROPERTY_LOCALPACKAGE = "LocalPackage";
        private const string INSTALLPROPERTY_URLINFOABOUT = "URLInfoAbout";
        private const string INSTALLPROPERTY_URLUPDATEINFO = "URLUpdateInfo";
        private const string INSTALLPROPERTY_VERSIONMINOR = "VersionMinor";
        private const string INSTALLPROPERTY_VERSIONMAJOR = "VersionMajor";
        private const string INSTALLPROPERTY_PRODUCTID = "ProductID";


        [DllImport("Msi.dll", EntryPoint = "MsiGetProductInfo", CharSet = CharSet.Unicode)]
        private static extern int MsiGetProductInfo(string szProduct, string szProperty,
                                                    [Out] StringBuilder lpValueBuf, ref int pcchValueBuf);

        [NotNull]
        public static Version GetProductVersion(Guid productId)
        {
            int requiredLength = 0;
            // The B format gives the braced GUID form, which is how Windows Installer writes
            // product codes.
            string productIdString = productId.ToString("B");
            int errorCode = MsiGetProductInfo(productIdString, INSTALLPROPERTY_VERSIONSTRING, new StringBuilder(), ref requiredLength);
            // With a zero-length buffer, success is not expected. Only ERROR_MORE_DATA, which
            // carries the needed length, lets the method continue, so even ERROR_SUCCESS throws
            // here.
            if (errorCode != ERROR_MORE_DATA)
            {
                throw new WinApiException(errorCode, string.Format(
                    "Не удалось определить размер буфера для получения версии продукта с кодом {0}.", productIdString));
            }

            // Adds one character for the terminating null, then doubles the result; for example, a
            // reported length of 7 gives a capacity of 16, passed as both buffer size and length.
            int valueLength = 2 * (requiredLength + 1);
            var value = new StringBuilder(valueLength);
            errorCode = MsiGetProductInfo(productIdString, INSTALLPROPERTY_VERSIONSTRING, value, ref valueLength);
            if (errorCode != ERROR_SUCCESS)
            {
                throw new WinApiException(errorCode, 
                    string.Format("Не удалось определить версию продукта с кодом {0}.", productIdString));
            }

            // The Version constructor throws for a string it cannot parse, so the result is never
            // null.
            return new Version(value.ToString());
        }
    }
}
