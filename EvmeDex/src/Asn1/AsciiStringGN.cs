using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

namespace EvmeDex.Asn1
{
    /// <summary>
    /// Имя типа, одним из базовых типов которого является ASCII-строка
    /// </summary>
    public class AsciiStringGN : GeneralName
    {

        internal AsciiStringGN(Org.BouncyCastle.Asn1.X509.GeneralName bcName) :
            base(bcName)
        {
            // The wrapped name must be an IA5String, otherwise GetInstance throws.
            ia5String_ = DerIA5String.GetInstance(bcName.Name);
        }

        public override string ToString()
        {
            return ia5String_.GetString();
        }

        private readonly DerIA5String ia5String_;
    }
}
