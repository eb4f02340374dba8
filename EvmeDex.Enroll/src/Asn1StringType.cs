/*
 * Names twelve ASN.1 string kinds, from Numeric through Directory.
 */
namespace EvmeDex.Enroll
{
	public enum Asn1StringType
	{
		Numeric,
		Printable,
		Teletex,
		Videotex,
		Ia5,
		Graphic,
		Visible,
		General,
		Universal,
		Bmp,
		Utf8,
		Directory
	}
}
