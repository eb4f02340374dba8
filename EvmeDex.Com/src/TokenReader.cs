using System;
using System.Runtime.InteropServices;
using JetBrains.Annotations;
using EnrollTokenReader = EvmeDex.Enroll.TokenReader;

namespace EvmeDex.Com
{
    /// <summary>
    /// Считыватель смарт-карт.
    /// </summary>
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    [ProgId("EvmeDex.Com.TokenReader")]
    [Guid("0F5FDA47-09C2-4dbb-BF27-C6191A9E87A2")]
    public class TokenReader : PkiComBase
    {
        /// <summary>
        /// The constructor is internal, so only code in this assembly, such as
        /// TokenReaderEnumerator, can create one. A null reader is rejected here rather than on the
        /// first call.
        /// </summary>
        internal TokenReader(EnrollTokenReader tokenReader)
        {
            if (tokenReader == null)
            {
                throw new ArgumentNullException("tokenReader");
            }
            tokenReader_ = tokenReader;
        }

        /// <summary>
        /// Every member reads the reader through this property inside InvokeComMethodImpl, so a
        /// GuardWrappee exception is also logged and wrapped.
        /// </summary>
        private EnrollTokenReader Wrappee
        {
            get { return GuardWrappee(tokenReader_); }
        }

        /// <summary>
        /// Имя (идентификатор) считывателя.
        /// </summary>
        public string Name
        {
            get
            {
                // The lambda reads Wrappee inside the wrapper, so errors from the underlying
                // reader reach COM as PkiComException.
                return InvokeComMethodImpl("Name", () => Wrappee.Name);
            }
        }

        /// <summary>
        /// Определяет подключена ли к данному считывателю смарт-карта.
        /// </summary>
        public bool IsTokenConnected
        {
            get
            {
                return InvokeComMethodImpl("IsTokenConnected", () => Wrappee.IsTokenConnected());
            }
        }

        /// <summary>
        /// Определяет, была ли подключённая к данному считывателю смарт-карта инициализирована.
        /// </summary>
        public bool IsTokenInitialized
        {
            get
            {
                return InvokeComMethodImpl("IsTokenInitialized", () => Wrappee.IsTokenInitialized());
            }
        }

        /// <summary>
        /// Возвращает идентификатор содержимого смарт-карты, подключённой к текущему считывателю.
        /// </summary>
        /// <returns>Идентификатор содержимого смарт-карты, подключённой к текущему считывателю.
        /// Если смарт-карта не была инициализирована или не подключена, то возвращается значение <c>null</c>.</returns>
        public string ReadTokenId()
        {
            // A null result for an absent or uninitialised card is passed to the COM caller
            // unchanged.
            return InvokeComMethodImpl("ReadTokenId", () => Wrappee.ReadTokenId());
        }

        /// <summary>
        /// Инициализирует (сбрасывает) содержимое смарт-карты, подключённой к текущему считывателю.
        /// </summary>
        /// <param name="pinCode">PIN-код смарт-карты.</param>
        public void InitializeToken([NotNull] string pinCode)
        {
            // The log line written by the wrapper holds only ProgId and "InitializeToken", never
            // pinCode. The PIN is passed to the reader unchanged.
            InvokeComMethodImpl<object>("InitializeToken", () =>
            {
                Wrappee.InitializeToken(pinCode);
                return null;
            });
        }

        private readonly EnrollTokenReader tokenReader_;
    }
}
