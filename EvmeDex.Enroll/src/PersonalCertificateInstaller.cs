/*
 * Installs an issued certificate next to its private key. It finds a key pair whose public key
 * matches, binds the certificate to it inside the container, adds it to the My store of the
 * current user or the local machine linked to that key pair, and may write it as a .cer file for a
 * FAT12 container. One overload searches the containers of every registered CSP; the other works
 * on a single given container and throws when the key pair is missing or does not match. Binding
 * failures of an unsupported operation and file-write failures are logged rather than thrown.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using log4net;
using EvmeDex.Asn1;
using EvmeDex.PInvoke.CryptoApi;
using JetBrains.Annotations;

namespace EvmeDex.Enroll
{
  [PublicAPI]
  internal class PersonalCertificateInstaller : IPersonalCertificateInstaller
  {
    [NotNull]
    private static readonly ILog Log = LogManager.GetLogger(typeof (PersonalCertificateInstaller));

    #region IPersonalCertificateInstaller Members

    /// <summary>
    ///   Устанавливает личный сертификат в первый подходящий ключевой контейнер.
    /// </summary>
    /// <param name="certificate">Сертификат для установки.</param>
    /// <param name="useLocalMachineStore">
    ///   <c>True</c>, чтобы добавить сертификат в хранилище сертификатов компьютера, а не текущего пользователя.
    /// </param>
    public void InstallCertificate([NotNull] Certificate certificate, bool useLocalMachineStore)
    {
      if (certificate == null)
        throw new ArgumentNullException("certificate");
      // Set inside the callback and read after each CSP to stop searching once the certificate is
      // installed.
      bool certificateInstalled = false;
      KeyContainerEnumerator.KeyContainerContextCallback callback = keyContainer =>
      {
        using (var keyPair = KeyPair.AcquireKeyPair(keyContainer))
        {
          // Containers with no key pair, with a certificate already bound, or with a different
          // public key are skipped by returning true. A container where a certificate was
          // installed before is therefore never reused by this overload.
          if (keyPair == null || keyPair.HasBoundCertificate || !keyPair.IsPublicKeyMatching(certificate))
            return true;
          BindCertificateToKeyPair(certificate, keyPair);
          AddCertificateToMyStoreWithPrivateKeyBinding(certificate, keyPair, useLocalMachineStore);
          // Если контейнер с нестандартными именами (те же Avest в FAT-контейнерах),
          // то автоматически копируем сертификат в контейнер в файл2.
          if (keyContainer.Csp.SupportsFqcnKeyContainerNames)
            CopyCertificateToFatKeyContainer(certificate, keyContainer.FqcnName);
          certificateInstalled = true;
          // Returning false marks the container where installation happened.
          return false;
        }
      };
      // default(KeysetType) selects the keyset used for the current user.
      var keysetType = useLocalMachineStore ? KeysetType.LocalMachine : default(KeysetType);
      foreach (Csp csp in Csp.RegisteredCsps)
      {
        KeyContainerEnumerator.EnumKeyContainers(csp, keysetType, callback);
        if (certificateInstalled)
          break;
      }
      // The same exception covers both cases, no matching container and one that already has a
      // bound certificate.
      if (!certificateInstalled)
        throw new CertificateEnrollmentException("Ключевой контейнер, соответствующий открытому ключу из сертификата, не обнаружен, либо сертификат уже был установлен в подходящий контейнер ранее.");
    }

    /// <summary>
    ///   Устанавливает личный сертификат в заданный контейнер.
    /// </summary>
    /// <param name="certificate">Сертификат для установки.</param>
    /// <param name="keyContainer">Набор параметров ключевого контейнера.</param>
    public void InstallCertificate([NotNull] Certificate certificate, [NotNull] KeyContainerDescriptor keyContainer)
    {
      if (certificate == null)
        throw new ArgumentNullException("certificate");
      if (keyContainer == null)
        throw new ArgumentNullException("keyContainer");
      // Unlike the search overload, a container whose key pair already has a bound certificate is
      // accepted. Binding is then skipped, but the store entry and the file copy are still made.
      using (var context = new KeyContainerContext(keyContainer))
      using (var keyPair = KeyPair.AcquireKeyPair(context))
      {
        if (keyPair == null)
          throw new CertificateEnrollmentException("В ключевом контейнере отсутствует ключевая пара.");
        if (!keyPair.IsPublicKeyMatching(certificate))
          throw new CertificateEnrollmentException("Открытый ключ в ключевом контейнере не совпадает с открытым ключом из сертификата.");
        if (!keyPair.HasBoundCertificate)
          BindCertificateToKeyPair(certificate, keyPair);
        AddCertificateToMyStoreWithPrivateKeyBinding(certificate, keyPair, keyContainer.UseLocalMachineStore);
        // Called whatever the CSP; it returns early unless the name contains a FAT12 drive part.
        CopyCertificateToFatKeyContainer(certificate, keyContainer.Fqcn);
      }
    }

    #endregion

    #region Private helpers

    /// <summary>
    /// Only OperationNotSupportedException is caught and logged, so the caller carries on to the
    /// store step; any other exception propagates.
    /// </summary>
    private static void BindCertificateToKeyPair([NotNull] Certificate certificate, [NotNull] KeyPair keyPair)
    {
      try
      {
        keyPair.BindCertificate(certificate);
      }
      catch (OperationNotSupportedException ex)
      {
        Log.Error("Не удалось установить личный сертификат в ключевой контейнер.", ex);
      }
    }

    private static void AddCertificateToMyStoreWithPrivateKeyBinding([NotNull] Certificate certificate,
      [NotNull] KeyPair keyPair, bool useLocalMachineStore)
    {
      string knownStoreName = CertificateStore.KnownNames.My;
      var storeLocation = useLocalMachineStore ? CertificateStore.Location.LocalMachine : CertificateStore.Location.CurrentUser;
      using (var certContext = new CertificateContext(certificate))
      using (var systemStore = CertificateStore.OpenSystemStore(knownStoreName, storeLocation, default(CertificateStore.AccessMode)))
      {
        // The key pair is bound to the context before it is added, so the store entry refers to
        // the private key.
        certContext.BindKeyPair(keyPair);
        systemStore.AddCertificate(certContext);
      }
    }

    /// <summary>
    /// Копирует сертификат в контейнер в файл2 (если имя контейнера ключей стартует с \FAT12_C\, то в контейнер пишется файл C:\имя_контейнера.cer )
    /// </summary>
    /// <param name="certificate"></param>
    /// <param name="keyContainerFqcn">Имя ключевого контейнера</param>
    private static void CopyCertificateToFatKeyContainer([NotNull] Certificate certificate,
      [CanBeNull] string keyContainerFqcn)
    {
      if (string.IsNullOrEmpty(keyContainerFqcn))
        return;

      // Matching runs on the upper-cased name, so lower-case \fat12_a\ is found too. For
      // "\\.\fat12_a\MyKeys", the drive is A and the container name taken from the original string
      // is MyKeys, giving A:\MyKeys.cer when FormatSafeFileName leaves the name unchanged.
      Match match = Regex.Match(keyContainerFqcn.ToUpper(), @"\\FAT12_(?<DriveLetter>[A-Z])\\");
      if (!match.Success)
        return;
      
      string driveLetter = match.Groups["DriveLetter"].Value;
      // Everything after the last backslash is taken from the original, not upper-cased, string,
      // so the file keeps the container's case.
      string keyContainerName = keyContainerFqcn.Substring(keyContainerFqcn.LastIndexOf('\\') + 1);

      string fileName = FileNameHelper.FormatSafeFileName(@"{0}.cer", keyContainerName);
      string path = string.Format(@"{0}:\{1}", driveLetter, fileName);

      try
      {
        // The file holds the Base64 text of the certificate, and an existing file is overwritten.
        // Any exception is logged and swallowed, so a write failure never undoes the binding or
        // the store entry made before.
        File.WriteAllText(path, certificate.Base64Encoding);
      }
      catch (Exception ex)
      {
        Log.Error(string.Format("Не удалось сохранить личный сертификат в файл {0}.", path), ex);
      }
    }

    #endregion
  }
}
