using System;
using EvmeDex.PInvoke.RutokenApi;

namespace EvmeDex.PInvoke.RutokenApi {
    /// <summary>
    /// Класс, предоставляющий методы определения наличия драйверов rtAPIlt.dll.
    /// </summary>
    public static class RutokenApiProbe {
        /// <summary>
        /// Хранит статус доступности драйверов rtAPIlt.dll.
        /// </summary>
        [CanBeNull] static bool? IsApiAccessible_;

        /// <summary>
        /// Проверяет возможность использования драйверов rtAPIlt.dll. Драйвера могут быть не установлены на целевой
        /// машине.
        /// </summary>
        [UsedImplicitly] public static bool IsApiAccessible() {
            try {
                EnsureApiAccessibility();
            } catch (RutokeApiIsNotAccessibleException) { }
            // After a failed probe the cached value is false, so the exception is swallowed here
            // and false is returned.
            return IsApiAccessible_ ?? false;
        }

        /// <summary>
        /// Проверяет возможность использования драйверов rtAPIlt.dll. Мы бы хотели, чтобы решение об использовании
        /// драйверов на целевой машине принимал код верхних уровней. Тем не менее, генерация исключения из этого метода
        /// является не самым плохим способом, поэтому мы здесь попробуем подключить драйверы (первый вызов их функции).
        /// В случае, если попытка завершится неудачей, будет сгененировано исключение.
        /// </summary>
        [UsedImplicitly] public static void EnsureApiAccessibility() {
            // The result is cached for the life of the process, so the driver is probed at most
            // once, and a driver installed later is not noticed until restart.
            if (IsApiAccessible_ == true)
                return;
            if (IsApiAccessible_ == false)
                throw new RutokeApiIsNotAccessibleException(new DllNotFoundException());

            try {
                TokenHandle token;
                // The call is made only to force the DLL to load, so its return code is ignored;
                // only DllNotFoundException counts as "not accessible".
                Api.rtlBindToken(out token, string.Empty);

                IsApiAccessible_ = true;

                // If the binding happened to succeed, the handle is released right away so that no
                // token stays bound by the probe.
                if (token != null)
                    token.Dispose();
            } catch (DllNotFoundException e) {
                IsApiAccessible_ = false;
                // The false result is cached before throwing, so later calls throw again
                // without probing the driver.
                throw new RutokeApiIsNotAccessibleException(e);
            }
        }
    }
}
