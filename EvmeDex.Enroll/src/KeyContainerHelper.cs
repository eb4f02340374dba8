using System;
using System.IO;
using System.Linq;
using System.Text;

using EvmeDex.Enroll.Client;
using EvmeDex.PInvoke.CryptoApi;

namespace EvmeDex.Enroll {
  /// <summary>
  /// Содержит вспомогательные методы для работы с контейнерами ключей.
  /// </summary>
  public static class KeyContainerHelper {
    /// <summary>
    /// Формирует предлагаемое имя контейнера ключей на основе имени субъекта.
    /// </summary>
    /// <param name="dn">Имя субъекта.</param>
    /// <returns>Предлагаемое имя контейнера ключей.</returns>
    [NotNull]
    public static string SuggestContainerNameHint([NotNull] this Asn1.DistinguishedName dn) {
      // The organization is preferred, and the common name is used only when the organization is
      // missing or empty.
      string result = dn[KnownDnAttributes.Organization];
      if (string.IsNullOrEmpty(result))
        result = dn[KnownDnAttributes.CommonName];
      return result;
    }

    /// <summary>
    /// Формирует предлагаемое имя контейнера ключей на основе имени субъекта.
    /// </summary>
    /// <param name="subjectName">Имя субъекта.</param>
    /// <returns>Предлагаемое имя контейнера ключей.</returns>
    [NotNull]
    public static string SuggestContainerNameHint([NotNull] this ImmutableSubjectName subjectName) {
      string result = subjectName.Organization;
      if (string.IsNullOrEmpty(result))
        result = subjectName.CommonName;
      return result;
    }

		/// <summary>
		/// Формирует имя контейнера ключей на основе подсказки.
		/// </summary>
		/// <param name="name">Подсказка.</param>
		/// <returns>Имя контейнера ключей.</returns>
		[NotNull]
		public static string DecorateContainerName(string name) {
      // The name consists of a time-based counter, the local date and the hint with invalid
      // file-name characters removed.
      var now = DateTime.Now;
      var nameBuilder = new StringBuilder();
      // Ticks divided by 30000000 counts 3-second units. Taking that modulo 100000000 and padding
      // to 8 digits keeps it at 8 characters. For example, 1234 units gives "00001234".
      nameBuilder.Append((now.Ticks / 30000000L % 100000000L).ToString("D8"));
			nameBuilder.Append(now.ToString("@yyyy-MM-dd-"));
			// Characters that are invalid in file names are dropped, not replaced. For example,
			// "A/B" becomes "AB".
			foreach (string nameSubstring in name.Split(Path.GetInvalidFileNameChars(), StringSplitOptions.RemoveEmptyEntries))
				nameBuilder.Append(nameSubstring);
			return nameBuilder.ToString();
		}

		/// <summary>
    /// Формирует дескриптор контейнера ключей.
    /// </summary>
    /// <param name="enrollment">Объект регистрации сертификатов.</param>
    /// <param name="csp">Криптопровайдер.</param>
    /// <param name="containerNameHint">Подсказка для формирования имени контейнера.</param>
    /// <param name="useLocalMachineStore">Признак использования хранилища локального компьютера.</param>
    /// <returns>Дескриптор контейнера ключей.</returns>
    [NotNull]
    public static KeyContainerDescriptor PrepareKeyContainerDescriptor([NotNull] this ICertificateEnrollment enrollment,
        [NotNull] Csp csp, string containerNameHint, bool useLocalMachineStore) {
      // Candidate names are compared only with this CSP's existing short names.
      string nameCandidate = DecorateContainerName(containerNameHint);
      string[] shortNames = enrollment.GetKeyContainersList(csp, false).Select(kc => kc.ShortName).ToArray();
      // The name is cut to the CSP's maximum length. Because of this, two different hints can
      // collide after truncation.
      string result = nameCandidate.Substring(0, Math.Min(nameCandidate.Length, csp.MaxKeyContainerNameLength));
      if (Array.IndexOf(shortNames, result) != -1) {
        int index = 0;
        do {
          // On a clash, "[1]", "[2]" and so on are appended. The base is shortened so the suffix
          // always fits. For example, with a limit of 10, "[1]" leaves 7 characters of base.
          string indexString = string.Format("[{0}]", ++index);
          string baseName = nameCandidate.Substring(0, Math.Min(nameCandidate.Length, csp.MaxKeyContainerNameLength - indexString.Length));
          result = string.Format("{0}{1}", baseName, indexString);
        } while (Array.IndexOf(shortNames, result) != -1);
      }
      return new KeyContainerDescriptor(csp, result, useLocalMachineStore);
    }
  }
}
