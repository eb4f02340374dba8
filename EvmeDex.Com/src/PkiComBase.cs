using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using log4net;
using log4net.Config;
using EvmeDex.Enroll;
using EvmeDex.PInvoke;
using JetBrains.Annotations;

namespace EvmeDex.Com
{
    /// <summary>
    /// Базовый класс всех COM-типов.
    /// </summary>
    public abstract class PkiComBase : SafeComObject
    {
        /// <summary>
        /// Регистратор логирования.
        /// </summary>
        private static readonly ILog Log;

        /// <summary>
        /// This runs once per AppDomain, before the first use of any derived COM type. log4net
        /// reads EvmeDex.log4net from the assembly's code base directory. ConfigureAndWatch
        /// reapplies the file when it changes, without restarting the host.
        /// </summary>
        static PkiComBase()
        {
            Log = LogManager.GetLogger(typeof(PkiComBase));
            string assemblyLocation = FileNameHelper.GetCodeBaseDirectoryName(Assembly.GetExecutingAssembly());
            string pathToConfigurationFile = Path.Combine(assemblyLocation, "EvmeDex.log4net");
            XmlConfigurator.ConfigureAndWatch(new FileInfo(pathToConfigurationFile));
            Log.InfoFormat("Используется COM-интерфейс EvmeDex v{0}. Каталог установки: {1}.",
                EvmeDexVersionInfo.Version, assemblyLocation);
        }

        /// <summary>
        /// Генерирует исключение, если обертываемый объект равен <c>null</c>.
        /// </summary>
        /// <typeparam name="T">Тип обертываемого объекта.</typeparam>
        /// <param name="wrappee">Обертываемый объект.</param>
        /// <returns>Обертываемый объект.</returns>
        [NotNull]
        protected T GuardWrappee<T>([CanBeNull] T wrappee)
            where T : class
        {
            // The message names the concrete type's ProgId, so it tells which COM object was used
            // uninitialised.
            if (wrappee == null)
            {
                throw new InvalidOperationException(string.Format("Объект {0} не инициализирован.",
                    GetThisProgId()));
            }

            return wrappee;
        }

        /// <summary>
        /// Вызывает COM-метод, перехватывает ошибки, формирует лог-запись об ошибках.
        /// </summary>
        /// <typeparam name="TResult">The type of operation result.</typeparam>
        /// <param name="methodCallLogEntry">Строка лога, представляющая вызов COM-метода,
        /// помогающая идентифицировать запись в логе.</param>
        /// <param name="methodImpl">Реализация метода.</param>
        /// <returns>Результат операции.</returns>
        protected TResult InvokeComMethodImpl<TResult>([NotNull] string methodCallLogEntry,
            [NotNull] Func<TResult> methodImpl)
        {
            try
            {
                // Every exception is caught here, logged with ProgId and method name, and wrapped.
                // Callers get the original exception only as InnerException.
                return methodImpl();
            }
            catch (Exception e)
            {
                Log.Error(string.Format("При вызове COM-метода {0}.{1} произошла ошибка.",
                                        GetThisProgId(),
                                        methodCallLogEntry),
                          e);
                throw new PkiComException(e);
            }
        }

        /// <summary>
        /// Возвращает своё ProgId.
        /// </summary>
        private string GetThisProgId()
        {
            // Every concrete subclass must carry ProgIdAttribute. Without it, progIdAttribute is
            // null and reading Value throws. Inside the catch block, that exception would replace
            // the one being logged.
            var progIdAttribute = (ProgIdAttribute)Attribute.GetCustomAttribute(GetType(), typeof(ProgIdAttribute));
            return progIdAttribute.Value;
        }
    }
}
