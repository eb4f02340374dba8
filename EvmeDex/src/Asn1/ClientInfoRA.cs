/*
 * Wraps a certificate request attribute whose single value is a four-element ASN.1 sequence: an
 * integer followed by three UTF-8 strings. One constructor parses an existing PKCS attribute. The
 * other builds that sequence from plain values, encodes it with RequestAttribute.Encode and hands
 * it to the parsing constructor, so both routes go through the same checks. The properties read
 * the stored DER objects each time they are called.
 */
using System;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;

namespace EvmeDex.Asn1
{
	public class ClientInfoRA : RequestAttribute
	{
		private DerInteger clientId_;
        private DerUtf8String computerName_;
        private DerUtf8String userName_;
        private DerUtf8String procName_;

        internal ClientInfoRA(AttributePkcs bcAttribute)
            : base(bcAttribute)
        {
            // Attributes with more than one value are rejected, so AttrValues[0] below is the only
            // value.
            if ((bcAttribute.AttrValues).Count != 1) throw new ArgumentException("Поддерживаются только атрибуты с единственным значением.");
            var o = Asn1Sequence.GetInstance(bcAttribute.AttrValues[0]);
            // The elements are read by position, so their order is fixed: integer, computer name,
            // user name, process name.
            if (o.Count != 4) throw new ArgumentException("Требуется ASN.1-последовательность из 4-х элементов.");
            this.clientId_ = DerInteger.GetInstance(o[0]);
            this.computerName_ = DerUtf8String.GetInstance(o[1]);
            this.userName_ = DerUtf8String.GetInstance(o[2]);
            this.procName_ = DerUtf8String.GetInstance(o[3]);
        }

        /// <summary>
        /// Encodes the values under OID and passes them through the parsing constructor, so a built
        /// attribute is stored exactly as a received one would be.
        /// </summary>
        internal ClientInfoRA(int clientId, string computerName, string userName, string processName)
            : this(RequestAttribute.Encode(ClientInfoRA.OID.Raw, 
                                           new DerSequence(new Asn1Encodable[]
               {
                   new DerInteger(clientId), new DerUtf8String(computerName), new DerUtf8String(userName), new DerUtf8String(processName)
               })))
        { }

        /// <summary>
        ///   Несущий Объект Идентификатора Объекта (OID).
        /// </summary>
        public static readonly Oid OID = new Oid("1.3.6.1.4.1.311.21.20"); //OID of ClientInfoRA

        /// <summary>
        ///   Идентификатор клиента.
        /// </summary>
        public string ClientId { get { return this.clientId_.Value.ToString(10); } }
        /// <summary>
        ///   Имя компьютера.
        /// </summary>
        public string ComputerName { get { return this.computerName_.GetString(); } }
        /// <summary>
        ///   Имя пользователя.
        /// </summary>
        public string UserName { get { return this.userName_.GetString(); } }
        /// <summary>
        ///   Имя исполняемого модуля.
        /// </summary>
        public string ProcessName { get { return this.procName_.GetString(); } }

        /// <summary>
        /// Produces four labelled lines; the process name comes last and has no trailing newline.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("Идентификатор: ").Append(this.ClientId).Append(Environment.NewLine);
            sb.Append("Имя Комьютера: ").Append(this.ComputerName).Append(Environment.NewLine);
            sb.Append("Имя Пользователя: ").Append(this.UserName).Append(Environment.NewLine);
            sb.Append("Имя Исполняемого Модуля: ").Append(this.ProcessName);
            return sb.ToString();
        }
    }
}
