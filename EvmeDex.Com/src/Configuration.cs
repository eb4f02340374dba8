using System;
using System.Runtime.InteropServices;
using EvmeDex.Enroll;
using JetBrains.Annotations;

namespace EvmeDex.Com
{
    /// <summary>
    /// Конфигурация EvmeDex.
    /// </summary>
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    [ProgId("EvmeDex.Com.Configuration")]
    [Guid("05630494-59E9-46F3-A853-6B9F93D693D8")]
	public class Configuration : PkiComBase
	{
		/// <summary>
        /// Возвращает номер текущей сборки.
		/// </summary>
        /// <value>Номер текущей сборки.</value>
		public int BuildNumber
		{
            get
            {
                // Even a plain constant read goes through the wrapper, so every COM member logs
                // and wraps errors the same way.
                return InvokeComMethodImpl("BuildNumber", () =>
                {
                    return EvmeDexVersionInfo.BuildNumber;
                });
            }
		}

        /// <summary>
        /// Gets the version string.
        /// </summary>
        /// <value>The version string.</value>
        public string Version
        {
            get
            {
                return InvokeComMethodImpl("Version", () =>
                {
                    return EvmeDexVersionInfo.Version.ToString();
                });
            }
        }

        /// <summary>
        /// Если свойство установлено в <c>true</c>, то проверки соответствия 
        /// атрибутов сертификата и атрибутов учётной записи отключаются.
        /// </summary>
        public bool DisableNamePoliciesCheck
        {
            get
            {
                return InvokeComMethodImpl("DisableNamePoliciesCheck", () =>
                {
                    // Config is read and written through its type name. The setting is therefore
                    // shared by every Configuration object in the process, not held per instance.
                    return Config.DisableNamePoliciesCheck;
                });
            }
            set
            {
                // The set_ prefix in the log entry separates setter failures from getter failures,
                // which would otherwise share one name.
                InvokeComMethodImpl<object>("set_DisableNamePoliciesCheck", () =>
                {
                    Config.DisableNamePoliciesCheck = value;
                    return null;
                });
            }
        }
		
		/// <summary>
		/// Отключает определенную проверку атрибутов сертификата и учётной записи.
		/// </summary>
		/// <param name="policyId">OID-идентификатор отключаемой проверки.</param>
		public void DisableNamePolicy([NotNull] string policyId)
		{
		    InvokeComMethodImpl<object>("DisableNamePolicy", () =>
		    {
                // Any exception from the Oid constructor or from Add is reported to the COM caller
                // as PkiComException.
                Config.DisabledNamePolicies.Add(new Oid(policyId));
                return null;
		    });
		}
		
		/// <summary>
		/// Очищает список проверок соответствия атрибутов учётной записи и сертификата.
		/// </summary>
		public void ClearDisabledNamePoliciesList()
		{
		    InvokeComMethodImpl<object>("ClearDisabledNamePoliciesList", () =>
		    {
                Config.DisabledNamePolicies.Clear();
		        return null;
		    });
		}
		
		/// <summary>
		/// Возвращает список отключённых проверок соответствия атрибутов учётной записи и сертификата.
		/// </summary>
		/// <returns>Строку с разделителями без пробелов, содержащую список OID-идентификаторов отключённых проверок.
        /// Если список пуст, то возвращается пустая строка.
        /// </returns>
		public string GetDisabledNamePoliciesList()
		{
            return InvokeComMethodImpl("GetDisabledNamePoliciesList", () =>
            {
                var str = new System.Text.StringBuilder();
                // Every value is followed by a comma. For example, policies 1.2.3 and 1.2.4 build
                // "1.2.3,1.2.4," and the trailing comma is trimmed below.
                foreach (Oid nameId in Config.DisabledNamePolicies)
                {
                    str.Append(nameId.Value);
                    str.Append(",");
                }
                // An empty list has no trailing comma to cut. Without this check, ToString(0, -1)
                // would throw.
                if (str.Length <= 0)
                {
                    return string.Empty;
                }
                // NOTE: Отрезать последний разделитель.
                return str.ToString(0, str.Length - 1);
            });
		}
	}
}
