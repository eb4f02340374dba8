// Stand-in for the CA's request gateway: the project's own test CA. The product's CA certificates
// cannot be had, so the gateway stand-in makes its own roots and intermediates and signs with them.
namespace EvmeDex.GatewayStub
{
	using System;
	using System.IO;

	using Org.BouncyCastle.Asn1;
	using Org.BouncyCastle.Asn1.CryptoPro;
	using Org.BouncyCastle.Asn1.X509;
	using Org.BouncyCastle.Crypto;
	using Org.BouncyCastle.Crypto.Generators;
	using Org.BouncyCastle.Crypto.Operators;
	using Org.BouncyCastle.Crypto.Parameters;
	using Org.BouncyCastle.Math;
	using Org.BouncyCastle.OpenSsl;
	using Org.BouncyCastle.Pkcs;
	using Org.BouncyCastle.Security;
	using Org.BouncyCastle.X509;
	using Org.BouncyCastle.X509.Extension;

	/// <summary>
	/// Тестовый УЦ проекта: корневые и подчиненные сертификаты 2008 и 2010 годов с ключами
	/// ГОСТ Р 34.10-2001 (CryptoPro-A), подпись ГОСТ Р 34.11/34.10-2001.
	/// </summary>
	public static class TestCa
	{
		public const string SignatureAlgorithm = "GOST3411WITHECGOST3410";

		private static readonly SecureRandom Random_ = new SecureRandom();

		/// <summary>
		/// Создает ключи УЦ в caDir (PKCS#8 PEM) и сертификаты в certDir (DER), затем проверяет подписи.
		/// </summary>
		public static void Init(string caDir, string certDir)
		{
			Directory.CreateDirectory(caDir);
			Directory.CreateDirectory(certDir);

			foreach (var year in new[] { 2008, 2010 })
			{
				var rootKeyPath = Path.Combine(caDir, string.Format("root{0}.key.pem", year));
				var intermediateKeyPath = Path.Combine(caDir, string.Format("intermediate{0}.key.pem", year));
				if (File.Exists(rootKeyPath) || File.Exists(intermediateKeyPath))
				{
					throw new InvalidOperationException(string.Format("Ключи УЦ {0} года уже есть в {1}.", year, caDir));
				}

				var rootKey = GenerateKeyPair();
				var rootName = new X509Name(string.Format("C=RU,O=Учебный УЦ проекта EvmeDex,CN=Корневой УЦ EvmeDex {0}", year));
				var root = Issue(
					rootName,
					SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(rootKey.Public),
					null,
					rootKey.Private,
					new DateTime(year, 6, 1, 0, 0, 0, DateTimeKind.Utc),
					new DateTime(2040, 12, 31, 0, 0, 0, DateTimeKind.Utc),
					new BasicConstraints(true),
					new KeyUsage(KeyUsage.KeyCertSign | KeyUsage.CrlSign));

				var intermediateKey = GenerateKeyPair();
				var intermediateName = new X509Name(string.Format("C=RU,O=Учебный УЦ проекта EvmeDex,CN=УЦ EvmeDex {0}", year));
				var intermediate = Issue(
					intermediateName,
					SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(intermediateKey.Public),
					root,
					rootKey.Private,
					new DateTime(year, 6, 2, 0, 0, 0, DateTimeKind.Utc),
					new DateTime(2040, 12, 30, 0, 0, 0, DateTimeKind.Utc),
					new BasicConstraints(0),
					new KeyUsage(KeyUsage.KeyCertSign | KeyUsage.CrlSign));

				WritePrivateKey(rootKeyPath, rootKey.Private);
				WritePrivateKey(intermediateKeyPath, intermediateKey.Private);
				File.WriteAllBytes(Path.Combine(certDir, string.Format("root{0}.cer", year)), root.GetEncoded());
				File.WriteAllBytes(Path.Combine(certDir, string.Format("intermediate{0}.cer", year)), intermediate.GetEncoded());
			}

			foreach (var year in new[] { 2008, 2010 })
			{
				var root = ReadCertificate(Path.Combine(certDir, string.Format("root{0}.cer", year)));
				var intermediate = ReadCertificate(Path.Combine(certDir, string.Format("intermediate{0}.cer", year)));
				root.Verify(root.GetPublicKey());
				intermediate.Verify(root.GetPublicKey());
				Console.WriteLine("{0}: {1} - {2}, подпись проверена", root.SubjectDN, root.NotBefore, root.NotAfter);
				Console.WriteLine("{0}: {1} - {2}, подпись проверена", intermediate.SubjectDN, intermediate.NotBefore, intermediate.NotAfter);
			}
		}

		public static AsymmetricCipherKeyPair GenerateKeyPair()
		{
			var generator = new ECKeyPairGenerator("ECGOST3410");
			generator.Init(new ECKeyGenerationParameters(CryptoProObjectIdentifiers.GostR3410x2001CryptoProA, Random_));
			return generator.GenerateKeyPair();
		}

		/// <summary>
		/// Выпускает сертификат на заданный открытый ключ (берется как есть). Без issuer сертификат самоподписанный.
		/// Прочие расширения (например, запрошенные в PKCS#10) копируются как есть, кроме уже заданных здесь.
		/// </summary>
		public static X509Certificate Issue(
			X509Name subject,
			SubjectPublicKeyInfo subjectPublicKeyInfo,
			X509Certificate issuer,
			AsymmetricKeyParameter issuerKey,
			DateTime notBefore,
			DateTime notAfter,
			BasicConstraints basicConstraints,
			KeyUsage keyUsage,
			X509Extensions otherExtensions = null)
		{
			var subjectKeyId = new SubjectKeyIdentifier(subjectPublicKeyInfo);
			var authorityKeyId = issuer == null
				? new AuthorityKeyIdentifier(subjectKeyId.GetKeyIdentifier())
				: new AuthorityKeyIdentifier(SubjectKeyIdentifier.GetInstance(
					X509ExtensionUtilities.FromExtensionValue(issuer.GetExtensionValue(X509Extensions.SubjectKeyIdentifier))).GetKeyIdentifier());

			var extensions = new X509ExtensionsGenerator();
			if (basicConstraints != null)
			{
				extensions.AddExtension(X509Extensions.BasicConstraints, true, basicConstraints);
			}
			if (keyUsage != null)
			{
				extensions.AddExtension(X509Extensions.KeyUsage, true, keyUsage);
			}
			extensions.AddExtension(X509Extensions.SubjectKeyIdentifier, false, subjectKeyId);
			extensions.AddExtension(X509Extensions.AuthorityKeyIdentifier, false, authorityKeyId);
			if (otherExtensions != null)
			{
				foreach (DerObjectIdentifier oid in otherExtensions.ExtensionOids)
				{
					if (oid.Equals(X509Extensions.SubjectKeyIdentifier) || oid.Equals(X509Extensions.AuthorityKeyIdentifier)
						|| (oid.Equals(X509Extensions.BasicConstraints) && basicConstraints != null)
						|| (oid.Equals(X509Extensions.KeyUsage) && keyUsage != null))
					{
						continue;
					}
					var extension = otherExtensions.GetExtension(oid);
					extensions.AddExtension(oid, extension.IsCritical, extension.GetParsedValue());
				}
			}

			var signatureFactory = new Asn1SignatureFactory(SignatureAlgorithm, issuerKey, Random_);
			var signatureAlgorithm = (AlgorithmIdentifier)signatureFactory.AlgorithmDetails;

			var tbsGenerator = new V3TbsCertificateGenerator();
			tbsGenerator.SetSerialNumber(new DerInteger(new BigInteger(127, Random_).Add(BigInteger.One)));
			tbsGenerator.SetSignature(signatureAlgorithm);
			tbsGenerator.SetIssuer(issuer == null ? subject : issuer.SubjectDN);
			tbsGenerator.SetStartDate(new Time(notBefore));
			tbsGenerator.SetEndDate(new Time(notAfter));
			tbsGenerator.SetSubject(subject);
			tbsGenerator.SetSubjectPublicKeyInfo(subjectPublicKeyInfo);
			tbsGenerator.SetExtensions(extensions.Generate());
			var tbs = tbsGenerator.GenerateTbsCertificate();

			var calculator = signatureFactory.CreateCalculator();
			var tbsDer = tbs.GetDerEncoded();
			calculator.Stream.Write(tbsDer, 0, tbsDer.Length);
			calculator.Stream.Close();
			var signature = ((IBlockResult)calculator.GetResult()).Collect();

			return new X509Certificate(new X509CertificateStructure(tbs, signatureAlgorithm, new DerBitString(signature)));
		}

		public static void WritePrivateKey(string path, AsymmetricKeyParameter key)
		{
			using (var writer = new StreamWriter(path))
			{
				new PemWriter(writer).WriteObject(new Pkcs8Generator(key));
			}
		}

		public static AsymmetricKeyParameter ReadPrivateKey(string path)
		{
			using (var reader = new StreamReader(path))
			{
				return (AsymmetricKeyParameter)new PemReader(reader).ReadObject();
			}
		}

		public static X509Certificate ReadCertificate(string path)
		{
			return new X509CertificateParser().ReadCertificate(File.ReadAllBytes(path));
		}
	}
}
