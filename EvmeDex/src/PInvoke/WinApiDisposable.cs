namespace EvmeDex.PInvoke
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Базовый класс объектов, владеющих дескриптором Windows API.
    /// </summary>
    /// <remarks>
    /// Наследники передают в конструктор общий недействительный дескриптор (<c>XxxHandle.Zero</c>)
    /// и присваивают <see cref="handle_"/> только после успешного получения дескриптора,
    /// поэтому освобождается лишь действительный дескриптор.
    /// </remarks>
    public abstract class WinApiDisposable : IDisposable
    {
        /// <summary>
        /// Дескриптор, которым владеет объект.
        /// </summary>
        protected SafeHandle handle_;

        /// <summary>
        /// Признак того, что объект уже уничтожен.
        /// </summary>
        private bool disposed_;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="handle">
        /// Инициализирующий дескриптор.
        /// </param>
        protected WinApiDisposable(SafeHandle handle)
        {
            handle_ = handle;
        }

        /// <summary>
        /// Освобождение дескриптора.
        /// </summary>
        public void Dispose()
        {
            // The shared invalid Zero instances stay usable as null arguments, so only a valid
            // handle is disposed.
            if (!disposed_ && !handle_.IsInvalid) {
                handle_.Dispose();
            }
            disposed_ = true;
        }

        /// <summary>
        /// Проверка того, что объект ещё не уничтожен.
        /// </summary>
        /// <exception cref="ObjectDisposedException">
        /// Объект уже был уничтожен.
        /// </exception>
        protected void DisposedGuard()
        {
            if (disposed_) {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }
    }
}
