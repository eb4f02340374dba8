namespace EvmeDex
{
	/// <summary>
	/// Extended key usage OIDs this library names. They compare against
	/// ExtendedKeyUsageCE.HasUsage.
	/// </summary>
	public static class KnownEkus
	{
		/// <summary>
		/// Checks EKUs for SSL/TLS Server operation.
		/// </summary>
		public static readonly Oid ServerAuthentication = new Oid("1.3.6.1.5.5.7.3.1");

		/// <summary>
		/// Client authentication purpose.
		/// </summary>
		public static readonly Oid ClientAuthentication = new Oid("1.3.6.1.5.5.7.3.2");

		/// <summary>
		/// E-mail protection purpose.
		/// </summary>
		public static readonly Oid EmailProtection = new Oid("1.3.6.1.5.5.7.3.4");

		/// <summary>
		/// Smart card logon purpose.
		/// </summary>
		public static readonly Oid SmartCardLogon = new Oid("1.3.6.1.4.1.311.20.2.2");


        /// <summary>
        /// Безопасник1, ТОС: ВЕРИФИКАЦИЯ СЕРТИФИКАТОВ КЛЮЧЕЙ ПРОВЕРКИ ЭЛЕКТРОННОЙ ПОДПИСИ, 
        /// ВЫДАННЫХ В РЕЖИМЕ ИСПЫТАНИЙ, ЗАРЕГИСТРИРОВАННЫХ В ТЕСТОВОМ УЦ ФБУ «ЦСКЗИ ФСО РОССИИ»
        /// </summary>
        public static readonly Oid CryptoProRaTemporaryToken = new Oid("1.2.643.2.2.34.2");


        /// <summary>
        /// Безопасник3, ТОС: ВЕРИФИКАЦИЯ СЕРТИФИКАТА АДМИНИСТРАТОРА РЕГИСТРАЦИОННОГО ОРГАНА ЗАРЕАГИСТРИРОВАННОГО
        /// В РЕГИСТРАЦИОННОМ ПУНКТЕ, КОТОРЫЙ ЯВЛЯЕТСЯ РЕГИСТРАЦИОННЫМ ОРГАНОМ УЦ ДРУГОГО УРОВНЯ СЕРТИФИКАЦИИ
        /// С ДАННЫМ МИНКОМСВЯЗИ РОССИИ.
        /// </summary>
        public static readonly Oid CryptoProRaAdmin = new Oid("1.2.643.2.2.34.4");


        /// <summary>
        /// Безопасник4, ТОС: ВЕРИФИКАЦИЯ СЕРТИФИКАТА ОПЕРАТОРА РЕГИСТРАЦИОННОГО ОРГАНА,
        /// ЗАРЕГИСТРИРОВАННОГО В РЕГИСТРАЦИОННОМ ПУНКТА, КОТОРЫЙ ЯВЛЯЕТСЯ РЕГИСТРАЦИОННЫМ ОРГАНОМ УЦ ДРУГОГО УРОВНЯ СЕРТИФИКАЦИИ
        /// Подписывать могут: администраторы РО, операторы РО.
        /// </summary>
        public static readonly Oid CryptoProRaOperator = new Oid("1.2.643.2.2.34.5");


        /// <summary>
        /// Безопасник6, ТОС: ВЕРИФИКАЦИЯ СЕРТИФИКАТОВ КЛЮЧЕЙ ПРОВЕРКИ ЭЛЕКТРОННОЙ ПОДПИСИ, ВЫДАННЫХ УЦ ДРУГОГО
        /// УРОВНЯ СЕРТИФИКАЦИИ, ЗАРЕГИСТРИРОВАННЫХ В РЕГИСТРАЦИОННОМ ПУНКТУ, КОТОРЫЙ ЯВЛЯЕТСЯ РЕГИСТРАЦИОННЫМ ОРГАНОМ УЦ ДРУГОГО УРОВНЯ
        /// Подписывать могут: операторы РО.
        /// </summary>
        public static readonly Oid CryptoProRaUser = new Oid("1.2.643.2.2.34.6");


        /// <summary>
        /// Безопасник7, ТОС: ВЕРИФИКАЦИЯ СЕРТИФИКАТОВ КЛЮЧЕЙ ПРОВЕРКИ ЭЛЕКТРОННОЙ ПОДПИСИ, ВЫДАННЫХ
        /// ПО ЗАПРОСАМ НА РЕГИСТРАЦИЮ СЕРТИФИКАТА, РАСПЕЧАТАННЫХ НА МАШИНОЧИТАЕМОМ БЛАНКЕ 
        /// Подписывать могут: администраторы РО, операторы РО.
        /// </summary>
        public static readonly Oid CryptoProRa = new Oid("1.2.643.2.2.34.7");

        
        /// <summary>
        /// Checks EKUs for Kontur Extern operations.
        /// </summary>
        public static readonly Oid KonturExtern = new Oid("1.2.643.3.7.1");
		/// <summary>
		/// The following OIDs sit under the KonturExtern arc, one per participant role named by
		/// each field.
		/// </summary>
		public static readonly Oid KeClient = new Oid("1.2.643.3.7.1.1.1");
		public static readonly Oid KeSos = new Oid("1.2.643.3.7.1.1.2");
		public static readonly Oid KeIfns = new Oid("1.2.643.3.7.1.1.3");
		public static readonly Oid KeOpfr = new Oid("1.2.643.3.7.1.1.4");
		public static readonly Oid KeStat = new Oid("1.2.643.3.7.1.1.5");
		public static readonly Oid KeMonitoring = new Oid("1.2.643.3.7.1.1.6");
		public static readonly Oid KeRtn = new Oid("1.2.643.3.7.1.1.7");


		/// <summary>
		/// Checks EKUs for ФСТ operations.
		/// </summary>
		public static readonly Oid Fst = new Oid("1.2.643.3.7.3.3");


		/// <summary>
		/// Checks EKUs for "Сбербанк-АСТ" operations.
		/// </summary>
		public static readonly Oid SberbankAst = new Oid("1.2.643.3.7.3.10");


		/// <summary>
		/// Checks EKUs for FNS B2G Workflow operations.
		/// </summary>
		public static readonly Oid FnsB2GWorkflow = new Oid("1.2.643.3.7.3.12");


		/// <summary>
		/// Checks EKUs for "Контур-Норматив" operations.
		/// </summary>
		public static readonly Oid KonturNormativ = new Oid("1.2.643.3.7.3.15");


		/// <summary>
		/// Checks EKUs for "Фонд социального страхования" operations.
		/// </summary>
		public static readonly Oid Fss = new Oid("1.2.643.3.7.3.22");


		/// <summary>
		/// Checks EKUs за "ГАС Выборы" operations.
		/// </summary>
		public static readonly Oid GovAgencyInfoSystem = new Oid("1.2.643.3.7.4.2");
		

		/// <summary>
		/// Checks EKUs for "Электронная торговая площадка" operations.
		/// </summary>
		public static readonly Oid Etp = new Oid("1.2.643.6.3.1.1");


        /// <summary>
        /// Checks EKUs for "Единая Информационная Система".
        /// </summary>
        public static readonly Oid ExtendedClassInfoSystem = new Oid("1.2.643.3.7.5.50");


        /// <summary>
        /// Checks EKUs for "Расширенная Информационная Система - Комплексная информационная система в сфере государственных закупок"
        /// </summary>
        public static readonly Oid EnhancedClassInfoSystem = new Oid("1.2.643.3.7.5.60");


        /// <summary>
        /// Checks EKUs for "Расширенная Информационная Система 94 - Комплексная информационная система в сфере государственных закупок"
        /// </summary>
        public static readonly Oid Enhanced94ClassInfoSystem = new Oid("1.2.643.3.7.5.70");


        /// <summary>
        /// Checks EKUs for "Портал доверенных сервисов - Клиентский модуль"
        /// </summary>
        public static readonly Oid TrustPortalClient = new Oid("1.2.643.2.25.1.3.1");


        /// <summary>
        /// Checks EKUs for "Портал доверенных сервисов - Модуль сервиса"
        /// </summary>
        public static readonly Oid TrustPortalService = new Oid("1.2.643.3.7.3.4.2.1");


        /// <summary>
        /// Checks EKUs for "Ростовской области*' operations.
        /// </summary>
        public static readonly Oid RostovProcurement = new Oid("1.3.6.1.4.1.29919.21");


        /// <summary>
        /// Checks EKUs for "Ставропольского Края" operations.
        /// </summary>
        public static readonly Oid StavropolProcurement = new Oid("1.3.6.1.4.1.29919.22");


        /// <summary>
        /// Checks EKUs for "Краснодарского Края" operations.
        /// </summary>
        public static readonly Oid KrasnodarProcurement = new Oid("1.3.6.1.4.1.29919.23");


		/// <summary>
		/// Checks EKUs for Контур server verifications.
		/// </summary>
		public static readonly Oid KonturWebServer = new Oid("1.2.643.3.7.98");

		/// <summary>
		/// Purpose named DemoAccess.
		/// </summary>
		public static readonly Oid DemoAccess = new Oid("1.2.643.3.7.99");

		/// <summary>
		/// Purpose named Developer.
		/// </summary>
		public static readonly Oid Developer = new Oid("1.2.643.3.7.100");
	}
}
