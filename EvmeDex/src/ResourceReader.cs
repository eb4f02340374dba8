namespace EvmeDex
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Чтение встроенных ресурсов сборки.
    /// </summary>
    public class ResourceReader
    {
        private readonly Assembly assembly_;

        /// <summary>
        /// Создает читатель ресурсов заданной сборки.
        /// </summary>
        /// <param name="assembly">Сборка, ресурсы которой читаются.</param>
        public ResourceReader(Assembly assembly)
        {
            assembly_ = assembly;
        }

        /// <summary>
        /// Читает встроенный ресурс целиком.
        /// </summary>
        /// <param name="name">Полное имя ресурса в манифесте, например "EvmeDex.Oid.Oids.xml".</param>
        /// <returns>Содержимое ресурса.</returns>
        /// <exception cref="ArgumentException">Ресурс с таким именем в сборке отсутствует.</exception>
        public byte[] ReadResource(string name)
        {
            using (Stream stream = assembly_.GetManifestResourceStream(name))
            {
                if (stream == null)
                    throw new ArgumentException(string.Format("В сборке {0} отсутствует ресурс {1}.", assembly_.GetName().Name, name));

                var result = new MemoryStream();
                stream.CopyTo(result);
                return result.ToArray();
            }
        }

        /// <summary>
        /// Возвращает имена встроенных ресурсов, соответствующие регулярному выражению.
        /// </summary>
        /// <param name="pattern">Регулярное выражение для имени ресурса.</param>
        /// <returns>Имена ресурсов в порядке манифеста.</returns>
        public IEnumerable<string> GetResourceNames(string pattern)
        {
            return assembly_.GetManifestResourceNames().Where(name => Regex.IsMatch(name, pattern));
        }
    }
}
