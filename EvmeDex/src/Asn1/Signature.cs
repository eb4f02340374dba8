/*
 * Pairs an algorithm identifier with a bit string value, and the internal constructor sets both
 * once. ToString lays them out as indented text, with every line ending in a newline.
 */
using System.Text;

namespace EvmeDex.Asn1
{
    /// <summary>
    ///   Подпись
    /// </summary>
    public class Signature
    {
        internal Signature(Algorithm alg, BitString value)
        {
            this.Algorithm = alg;

            this.Value = value;
        }

        /// <summary>
        ///   Algorithm identifier
        /// </summary>
        public Algorithm Algorithm { get;
            private set;
        }

        /// <summary>
        ///   Структура, содержащая подпись.
        /// </summary>
        public BitString Value { get;
            private set;
        }

        public override string ToString()
        {
            var sb =  new StringBuilder();

            // The algorithm is printed through its own ToString, then its Params, then the value.
            sb.AppendLine("Подпись:")
              .AppendLine("  Алгоритм:")
              .AppendLine("    Название: " + this.Algorithm)
              .AppendLine("    Параметры: " + this.Algorithm.Params)
              .AppendLine("  Значение: " + this.Value);

            return sb.ToString();

        }
    }
}
