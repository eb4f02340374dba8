/*
 * Holds process-wide enrollment settings: fixed defaults, certificate authority identity values,
 * and lazily loaded embedded resources. The resources are a catalogue of certificate usages and
 * two XSLT transforms. The static constructor sets UTF-8 indented output and fills the shared XSLT
 * argument list. It then reads an optional CustomCaSettings.xml beside the assembly, which may
 * override the authority's identifier, name, signer, address, gateway URL and default request
 * mode. Each resource property loads its resource on first access and returns the cached object
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using log4net;
using EvmeDex.PInvoke.CryptoApi;

namespace EvmeDex.Enroll {
  /// <summary>
  /// Содержит глобально применяемые параметры.
  /// </summary>
  public static class Config {
    /// <summary>
    /// Pin-код пользователя по умолчанию.
    /// </summary>
    public static readonly string DefaultRutokenUserPinCode = "12345678";

    /// <summary>
    /// Временной интервал, в пределах которого разрешена пролонгация сертификата.
    /// </summary>
    public static readonly TimeSpan ProlongationTimeFrame = new TimeSpan(21, 0, 0, 0);

    /// <summary>
    /// Используемый криптопровайдер для регистрации.
    /// </summary>
    public static readonly Csp DefaultCsp = Csp.CryptoPro2001;

    /// <summary>
    /// Используемая реализация интерфейса ICertificateEnrollment по умолчанию.
    /// </summary>
    public static readonly ICertificateEnrollment DefaultCertificateEnrollment = 
      new CertificateEnrollment(new EvmeDex.Helpers.CmsForge(), new PersonalCertificateInstaller());

    /// <summary>
    /// Настройки создания т.н. средств XML-вывода.
    /// </summary>
    public static readonly XmlWriterSettings XmlWriterSettings = new XmlWriterSettings();

    /// <summary>
    /// Holds exactly the four entries added during type initialisation: current_year, uc_name,
    /// uc_empowered_person and uc_address.
    /// </summary>
    internal static readonly Dictionary<string, object> CommonXsltArgList = new Dictionary<string, object>(4);

    /// <summary>
    /// All static field initialisers run before this body, including the defaults declared at the
    /// bottom of the class and ResourceReader_. LoadCustomCaSettings therefore overwrites values
    /// that are already set. The year is captured once, when the type is first used.
    /// </summary>
    static Config() {
      XmlWriterSettings.Encoding = Encoding.UTF8;
      XmlWriterSettings.Indent = true;
      CommonXsltArgList.Add("current_year", DateTime.Now.Year);
      // Any exception escaping from here surfaces as a TypeInitializationException, and after that
      // the whole Config type stays unusable in the process.
      LoadCustomCaSettings();
    }

    /// <summary>
    /// Reads embedded resources from this assembly; used by the lazy resource properties below.
    /// </summary>
    private static readonly ResourceReader ResourceReader_ = new ResourceReader(Assembly.GetExecutingAssembly());

    /// <summary>
    /// The local defaults for the signer and address are what reach the XSLT argument list when no
    /// custom file exists. If the assembly location yields no directory, the file name is resolved
    /// against an empty path, that is, relative to the current directory.
    /// </summary>
    private static void LoadCustomCaSettings() {
      string empoweredPerson = "А.Б. Петров";
      string address = "101000, г. Примерск, а/я 1";
      DirectoryInfo evmeDexDirInfo = new FileInfo(Assembly.GetExecutingAssembly().Location ?? string.Empty).Directory;
      string configDirPath = evmeDexDirInfo != null ? evmeDexDirInfo.FullName : string.Empty;
      FileInfo customFileInfo = new FileInfo(Path.Combine(configDirPath, "CustomCaSettings.xml"));
      // When the file is absent, every compiled-in default is kept and only the three XSLT entries
      // are added.
      if (customFileInfo.Exists) {
        try {
          XPathDocument settingsDoc;
          using (XmlReader settingsReader = XmlReader.Create(customFileInfo.FullName,
              new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null }))
            settingsDoc = new XPathDocument(settingsReader);
          XPathNavigator nav = settingsDoc.CreateNavigator();
          // These five nodes are required. A missing one makes SelectSingleNode return null, and
          // the resulting exception is wrapped below. Fields assigned before the failing node keep
          // their new values.
          CaId_ = nav.SelectSingleNode("/CustomCaSettings/CaId").Value.ToLower();
          CaSducFnsPassportId_ = nav.SelectSingleNode("/CustomCaSettings/CaSducFnsPassportId").ValueAsInt;
          CaName_ = nav.SelectSingleNode("/CustomCaSettings/CaName").Value;
          empoweredPerson = nav.SelectSingleNode("/CustomCaSettings/CaEmpoweredPerson").Value;
          address = nav.SelectSingleNode("/CustomCaSettings/CaAddress").Value;
          // Optional node: when it is absent, the gateway URL stays null.
          var customCaCertificateEnrollmentGatewayUrlNav = nav.SelectSingleNode("/CustomCaSettings/CertificateEnrollmentGatewayUrl");
          if (customCaCertificateEnrollmentGatewayUrlNav != null) 
            CustomCaCertificateEnrollmentGatewayUrl = customCaCertificateEnrollmentGatewayUrlNav.Value;
          var defaultCertReqModeNav = nav.SelectSingleNode("/CustomCaSettings/DefaultCertReqMode");
          // Enum.Parse is case-sensitive and throws on an unknown name, which is reported through
          // the same wrapping as a missing node.
          if (defaultCertReqModeNav != null)
            DefaultCertReqMode = (Configuration.CertReqMode)Enum.Parse(typeof(Configuration.CertReqMode), defaultCertReqModeNav.Value);
        } catch (Exception ex) {
          // The wrapped message names the file's full path and the original error, and the
          // original exception is kept as the inner exception.
          throw new ApplicationException(string.Format("Не удалось прочитать файл настроек {0} ({1}).",
              customFileInfo.FullName, ex.Message), ex);
        }
      }
      // Added whether or not the file exists, through the CaName property, so an overridden name
      // is what the templates receive.
      CommonXsltArgList.Add("uc_name", CaName);
      CommonXsltArgList.Add("uc_empowered_person", empoweredPerson);
      CommonXsltArgList.Add("uc_address", address);
    }

    /// <summary>
    /// Идентификатор УЦ.
    /// </summary>
    public static string CaId { get { return CaId_; } }

    /// <summary>
    /// Имя УЦ.
    /// </summary>
    public static string CaName { get { return CaName_; } }

    /// <summary>
    /// Идентификатор УЦ в ПФР (для запроса на выдачу СНИЛС).
    /// </summary>
    public static int CaSducFnsPassportId { get { return CaSducFnsPassportId_; } }

    /// <summary>
    /// Custom url of certificate enrollment gateway.
    /// </summary>
    [CanBeNull]
    public static string CustomCaCertificateEnrollmentGatewayUrl { get; private set; }

    /// <summary>
    /// Default cert request mode.
    /// </summary>
    [CanBeNull]
    public static Configuration.CertReqMode? DefaultCertReqMode { get; private set; }

    /// <summary>
    /// The property returns this same list, so callers change the policy set by adding to or
    /// removing from it directly.
    /// </summary>
    private static readonly List<Oid> DisabledNamePolicies_ = new List<Oid>();

    /// <summary>
    /// Включать ли проверку политик имен.
    /// </summary>
    public static bool DisableNamePoliciesCheck { get; set; }

    /// <summary>
    /// Список политик имен, проверка которых должна быть запрещена.
    /// </summary>
    public static List<Oid> DisabledNamePolicies { get { return DisabledNamePolicies_; } }

    /// <summary>
    /// Parsed from the embedded certusages.xml on first access. Later calls return the same
    /// document.
    /// </summary>
    internal static XPathDocument CertUsageRepository {
      get {
        if (CertUsageRepository_ == null) {
          CertUsageRepository_ = new XPathDocument(new MemoryStream(
              ResourceReader_.ReadResource("EvmeDex.Enroll.resources.certusages.xml")));
        }
        return CertUsageRepository_;
      }
    }

    /// <summary>
    /// Built once from each usage element that has an id. Dictionary.Add throws ArgumentException
    /// if two usages share an id.
    /// </summary>
    public static Dictionary<string, CertificateUsage> PredefinedCertUsages {
      get {
        if (PredefinedCertUsages_ == null) {
          var nav = CertUsageRepository.CreateNavigator();
          var usageIterator = nav.Select("/config/certusages/usage[@id]");
          PredefinedCertUsages_ = new Dictionary<string, CertificateUsage>(usageIterator.Count);
          while (usageIterator.MoveNext()) {
            var certUsage = ReadCertificateUsage(usageIterator.Current);
            PredefinedCertUsages_.Add(certUsage.Id, certUsage);
          }
        }
        return PredefinedCertUsages_;
      }
    }

    /// <summary>
    /// Compiled from the embedded request.xsl on first access and then reused.
    /// </summary>
    internal static XslCompiledTransform RequestXslTransform {
      get {
        if (RequestXslTransform_ == null) {
          RequestXslTransform_ = new XslCompiledTransform();
					RequestXslTransform_.Load(XmlReader.Create(new MemoryStream(
						ResourceReader_.ReadResource("EvmeDex.Enroll.resources.request.xsl"))));
        }
        return RequestXslTransform_;
      }
    }

    /// <summary>
    /// Compiled from the embedded certificate.xsl on first access and then reused.
    /// </summary>
    internal static XslCompiledTransform CertificateXslTransform {
      get {
        if (CertificateXslTransform_ == null) {
          CertificateXslTransform_ = new XslCompiledTransform();
					CertificateXslTransform_.Load(XmlReader.Create(new MemoryStream(
						ResourceReader_.ReadResource("EvmeDex.Enroll.resources.certificate.xsl"))));
				}
        return CertificateXslTransform_;
      }
    }

		/// <summary>
		/// A missing id or name attribute reads as an empty string. Each eku child with an oid
		/// attribute becomes one Oid, kept in document order.
		/// </summary>
		private static CertificateUsage ReadCertificateUsage(IXPathNavigable source) {
      XPathNavigator nav = source.CreateNavigator();
      string id = nav.GetAttribute("id", string.Empty);
      string name = nav.GetAttribute("name", string.Empty);
      var ekuIterator = nav.Select("eku[@oid]");
      var ekus = new List<Oid>(ekuIterator.Count);
      while (ekuIterator.MoveNext()) {
        var ekuString = ekuIterator.Current.GetAttribute("oid", string.Empty);
        ekus.Add(new Oid(ekuString));
      }
      return new CertificateUsage(id, name, ekus);
    }

    /// <summary>
    /// Compiled-in identity of the certificate authority; replaced by LoadCustomCaSettings when the
    /// custom file supplies values.
    /// </summary>
    private static string CaId_ = "kontur";
    private static int CaSducFnsPassportId_ = 44;
    private static string CaName_ = "СКБ Контур";
    private static XPathDocument CertUsageRepository_;
    private static Dictionary<string, CertificateUsage> PredefinedCertUsages_;
    private static XslCompiledTransform RequestXslTransform_;
    private static XslCompiledTransform CertificateXslTransform_;
  }
}
