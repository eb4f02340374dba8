/*
 * A value type holding proxy mode, host, port and credentials, with value equality over all five
 * fields. ConfigManager relies on this equality to skip saving unchanged settings.
 */
using System;

namespace EvmeDex.Configuration
{
    public struct WebProxySettings : IEquatable<WebProxySettings>
    {
        public WebProxyMode Mode { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        public bool Equals(WebProxySettings other)
        {
            return Equals(other.Mode, Mode) && Equals(other.Host, Host) && other.Port == Port && Equals(other.UserName, UserName) && Equals(other.Password, Password);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            // This is an exact type check, so null or a boxed value of any other type compares
            // unequal.
            if (obj.GetType() != typeof(WebProxySettings)) return false;
            return Equals((WebProxySettings)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Fields are mixed by multiplying by 397 and XOR-ing inside unchecked, so overflow
                // wraps. Null strings count as 0, which agrees with Equals treating two nulls as
                // equal.
                var result = Mode.GetHashCode();
                result = (result * 397) ^ (Host != null ? Host.GetHashCode() : 0);
                result = (result * 397) ^ Port;
                result = (result * 397) ^ (UserName != null ? UserName.GetHashCode() : 0);
                result = (result * 397) ^ (Password != null ? Password.GetHashCode() : 0);
                return result;
            }
        }

        public override string ToString()
        {
            // The password is shown as one 'x' per character, e.g. "secret" becomes "xxxxxx", so
            // output reveals only its length.
            return string.Format("{{Mode = {0}, Host = '{1}', Port = {2}, UserName = '{3}', Password = '{4}'}}", Mode, Host, Port, UserName, new string('x', Password != null ? Password.Length : 0));
        }
    }
}
