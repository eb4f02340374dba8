namespace EvmeDex
{
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.XPath;

    /// <summary>
    /// Справочник известных OID и их названий, загружаемый из встроенного ресурса EvmeDex.Oid.Oids.xml.
    /// </summary>
    /// <remarks>
    /// Ресурс имеет вид /oids/group[@name]/…/oid[@value][@name]; группы могут быть вложенными.
    /// Расширенные назначения ключа лежат в группе "extended-key-usages", фиктивные из них —
    /// во вложенной в нее группе "fake".
    /// </remarks>
    public sealed class OidRepository
    {
        /// <summary>
        /// Единственный экземпляр справочника.
        /// </summary>
        public static readonly OidRepository Instance = new OidRepository();

        private readonly Dictionary<Oid, string> names_ = new Dictionary<Oid, string>();
        private readonly List<Oid> fakeEkus_ = new List<Oid>();

        private OidRepository()
        {
            var doc = new XPathDocument(new MemoryStream(
                new ResourceReader(typeof(OidRepository).Assembly).ReadResource("EvmeDex.Oid.Oids.xml")));
            var nav = doc.CreateNavigator();

            // An OID listed twice keeps the name met last.
            var oids = nav.Select("/oids//oid");
            while (oids.MoveNext())
                names_[new Oid(oids.Current.GetAttribute("value", string.Empty))] = oids.Current.GetAttribute("name", string.Empty);

            var fakeEkus = nav.Select("/oids/group[@name='extended-key-usages']//group[@name='fake']//oid");
            while (fakeEkus.MoveNext())
                fakeEkus_.Add(new Oid(fakeEkus.Current.GetAttribute("value", string.Empty)));
        }

        /// <summary>
        /// Фиктивные расширенные назначения ключа: их наличие или отсутствие в сертификате
        /// не меняет его область применения.
        /// </summary>
        public ICollection<Oid> FakeEkus
        {
            get { return fakeEkus_.AsReadOnly(); }
        }

        /// <summary>
        /// Возвращает название OID; для неизвестного OID — его точечную запись.
        /// </summary>
        /// <param name="oid">OID.</param>
        /// <returns>Название OID.</returns>
        public string ResolveName(Oid oid)
        {
            string name;
            return names_.TryGetValue(oid, out name) ? name : oid.Value;
        }
    }
}
