using System;
using System.Collections;
using System.Linq;
using System.Runtime.InteropServices;
using JetBrains.Annotations;

namespace EvmeDex.Com
{
    /// <summary>
    /// Перечислитель считывателей смарт-карт.
    /// </summary>
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    [Guid("073C83B3-5BDF-4c8c-A7E8-4AD3BE83EF41")]
    [ProgId("EvmeDex.Com.TokenReaderEnumerator")]
    public class TokenReaderEnumerator : PkiComBase
    {
        /// <summary>
        /// Gets the available token readers.
        /// </summary>
        /// <param name="withConnectedTokenOnly">If true then only readers with connected smart cards will be returned.</param>
        /// <returns>The list of available token readers.</returns>
        public ArrayList GetAvailableTokenReaders(bool withConnectedTokenOnly)
        {
            return InvokeComMethodImpl("GetAvailableTokenReaders", () =>
            {
                // Each Enroll reader is wrapped in a COM TokenReader.
                var r = from tokenReader in Enroll.TokenReaderEnumerator.Enumerate(withConnectedTokenOnly)
                        select new TokenReader(tokenReader);
                // ToList runs the enumeration here, inside the wrapper's try, so enumeration
                // errors are logged and wrapped. No readers gives an empty ArrayList.
                return new ArrayList(r.ToList());
            });
		}
	}
}
