using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using JetBrains.Annotations;

namespace EvmeDex.Com
{
    /// <summary>
    /// The GUID must equal the IObjectSafety interface ID. ComImport declares an existing
    /// interface, so its methods must stay in this order to match the vtable.
    /// </summary>
    [ComImport]
    [Guid("CB5BDC81-93C1-11CF-8F20-00805F2CD064")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IObjectSafety
    {
        /// <summary>
        /// PreserveSig keeps the int return value as the raw HRESULT, without turning it into
        /// exceptions.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [UsedImplicitly]
        int GetInterfaceSafetyOptions(ref System.Guid riid, out int pdwSupportedOptions, out int pdwEnabledOptions);

        /// <summary>
        /// Like the method above, this returns its HRESULT directly, and the order of declaration
        /// must stay unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [UsedImplicitly]
        int SetInterfaceSafetyOptions(ref System.Guid riid, int dwOptionSetMask, int dwEnabledOptions);
    }

    /// <summary>
    /// Базовый класс, реализующий COM-интерфейс <c>IObjectSafety</c>.
    /// </summary>
    public abstract class SafeComObject : IObjectSafety
    {
        /// <summary>
        /// These are the IObjectSafety bit flags. Combined, they give 0x00000003.
        /// </summary>
        private const int INTERFACESAFE_FOR_UNTRUSTED_CALLER = 0x00000001;
        private const int INTERFACESAFE_FOR_UNTRUSTED_DATA = 0x00000002;

        /// <summary>
        /// Реализует метод <c>IObjectSafety::GetInterfaceSafetyOptions</c>.
        /// </summary>
        /// <param name="riid">Запрашиваемый интерфейс.</param>
        /// <param name="pdwSupportedOptions">Поддерживает ли объект вызов методов интерфейса из кода, не имеющего прав на выполнение.</param>
        /// <param name="pdwEnabledOptions">Включена ли возможность вызов методов интерфейса из кода, не имеющего прав на выполнение.</param>
        /// <returns>Значение <c>VBA.VbErrorCodes.S_OK</c>.</returns>
        int IObjectSafety.GetInterfaceSafetyOptions(ref System.Guid riid, out int pdwSupportedOptions, out int pdwEnabledOptions)
        {
            // Таким образом, независимо от запрашиваемого интерфейса устанавливаются два флага:
            // метод работает вне зависимости от наличия или отсутствия у вызывающего кода прав на вызов метода;
            // объект устойчив к передаче ему методом некорректных данных.
            pdwSupportedOptions = INTERFACESAFE_FOR_UNTRUSTED_CALLER | INTERFACESAFE_FOR_UNTRUSTED_DATA;
            // The same value, 0x3, is reported for every riid, whatever interface the host asks
            // about.
            pdwEnabledOptions = INTERFACESAFE_FOR_UNTRUSTED_CALLER | INTERFACESAFE_FOR_UNTRUSTED_DATA;

            // COM-метод всегда возвращает 0 (S_OK).
            return 0;
        }

        /// <summary>
        /// Реализует метод <c>IObjectSafety::SetInterfaceSafetyOptions</c>.
        /// Данный метод не производит никаких действий.
        /// </summary>
        /// <param name="riid">Запрашиваемый интерфейс.</param>
        /// <param name="dwOptionSetMask">Разрешается ли объекту вызывать методы интерфейса, доступные только из кода, имеющего соответствующие права.</param>
        /// <param name="dwEnabledOptions">Разрешается ли обрабатывать входные данные методов безопасным образом.</param>
        /// <returns>Значение <c>VBA.VbErrorCodes.S_OK</c>.</returns>
        int IObjectSafety.SetInterfaceSafetyOptions(ref System.Guid riid, int dwOptionSetMask, int dwEnabledOptions)
        {
            // SafeComObject сообщает о безопасности объекта независимо ни от каких сторонних вызовов, так что этот метод ничего не делает.

            // COM-метод всегда возвращает 0 (S_OK).
            return 0;
        }
    }
}
