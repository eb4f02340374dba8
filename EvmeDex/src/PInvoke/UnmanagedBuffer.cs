using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;

namespace EvmeDex.PInvoke {
    /// <summary>
    /// <see cref="SafeHandle"/>, хранящий в себе указатель на область неуправляемой памяти фиксированного или
    /// переменного размера. Экземпляр может создан вручную, либо быть оболочкой для неуправляемого указателя,
    /// возвращенного в результате операций PInvoke.
    /// </summary>
    public sealed class UnmanagedBuffer : WinApiSafeHandle {
        /// <summary>
        /// Пустой буфер. Используется для создания буфера (для получения его размера) первым вызовом. Создаст буфер
        /// нулевой длины и передаст в параметры его указатель и его длину. Используется совместно с ref-параметром
        /// длины.
        /// </summary>
        public static readonly UnmanagedBuffer Zero = new UnmanagedBuffer();

        /// <summary>
        /// Выделяет неуправляемую память для хранения массива заданных типов, при этом массив должен содержать только
        /// блитабл-типы.
        /// </summary>
        /// <typeparam name="T">Тип элементов массива.</typeparam>
        /// <param name="array">Массив, который необходимо скопировать в неуправляемую память.</param>
        /// <returns>Новый <see cref="UnmanagedBuffer"/>, представляющий собой неуправляемую память со скопированными
        /// данными.</returns>
        public static UnmanagedBuffer Allocate<T>([NotNull] IEnumerable<T> array) where T : struct {
            // The array is enumerated twice, once for the size and once for the copy, so it must
            // yield the same items both times. For three 8-byte structs, 24 bytes are allocated.
            var size = array.Sum(item => Marshal.SizeOf(item));
            var duplicate = Marshal.AllocHGlobal(size);
            try {
                // Copy all bytes to unmanaged memory
                var ptr = duplicate.ToInt64();
                foreach (var item in array) {
                    // This assumes we're talking about structs with no references, which are safe to copy bitwise
                    Marshal.StructureToPtr(item, new IntPtr(ptr), false);
                    ptr += Marshal.SizeOf(item);
                }

                // Ownership passes to the buffer only on success; otherwise the memory is freed
                // here and the exception is rethrown.
                return new UnmanagedBuffer(duplicate);
            } catch (Exception) {
                Marshal.FreeHGlobal(duplicate);
                throw;
            }
        }

        /// <summary>
        /// <see cref="UnmanagedBuffer"/> не разрешается создавать невалидным хэндлом.
        /// </summary>
        private UnmanagedBuffer() : this(InvalidHandleValue) {}

        /// <summary>
        /// Инициализует <see cref="UnmanagedBuffer"/> заданным размером.
        /// </summary>
        /// <param name="size">Размер выделяемой при помощи <see cref="M:System.Runtime.InteropServices.Marshal"/>
        /// памяти.</param>
        public UnmanagedBuffer(int size) : this(Marshal.AllocHGlobal(size)) {}

        /// <summary>
        /// Инициализует <see cref="UnmanagedBuffer"/> при помощи заранее выделенного буфера. Тот буфер, на который
        /// указывают параметры данного конструктора, освобождается при удалении данного объекта.
        /// </summary>
        /// <param name="buffer">Буфер, выделенный для хранения неуправляемых данных, освобождаемый при
        /// <see cref="DisposableObject.Dispose()"/>.</param>
        private UnmanagedBuffer(IntPtr buffer) : base(true) {
            // From here on the buffer owns the pointer and frees it with FreeHGlobal, so the
            // memory must come from AllocHGlobal.
            handle = buffer;
        }

        /// <summary>
        /// Освобождает память из-под буфера.
        /// </summary>
        protected override bool ReleaseHandle() {
            // Zero uses the invalid value, and the runtime does not call ReleaseHandle for invalid
            // handles, so the shared empty buffer never frees anything.
            Marshal.FreeHGlobal(handle);
            handle = InvalidHandleValue;

            // FreeHGlobal reports no status, so the release always counts as successful.
            return true;
        }

        /// <summary>
        /// Проверяет, что объект не владеет указателем и не был освобожден. В случае, евли хэндл невалидный, сгенерирует
        /// исключение.
        /// </summary>
        private void InvalidHandleGuard() {
            // This guard covers both the empty placeholder and a disposed buffer; the marshal
            // methods must call it before reading memory.
            if (IsInvalid || IsClosed)
                throw new InvalidOperationException("Буфер, которым владеет объект UnmanagedBuffer, уже был" +
                    " освобожден или еще не был выделен.");
        }

        /// <summary>
        /// Читает неуправляемую память из объекта <see cref="UnmanagedBuffer"/>, когда существует валидный и
        /// действительный буфер.
        /// </summary>
        /// <param name="actualSize">Количество байт для чтения.</param>
        /// <returns>Скопированная данные в виде массива из управлямой памяти.</returns>
        /// <exception cref="InvalidOperationException">В случае, если объект владеет пустым указателем или уже
        /// освобожден.</exception>
        /// <exception cref="OutOfMemoryException">В случае, если в процессе работы программы была выделена память,
        /// что привело к невозможности разместить новый объект в памяти.</exception>
        [NotNull, Pure] public byte[] MarshalToByteArray(int actualSize) {
            InvalidHandleGuard();

            var result = new byte[actualSize];
            // No bounds are checked here: actualSize must not exceed the allocated size.
            Marshal.Copy(handle, result, 0, actualSize);
            return result;
        }

        /// <summary>
        /// Читает неуправляемую память из объекта <see cref="UnmanagedBuffer"/>, когда существует валидный и
        /// действительный буфер.
        /// </summary>
        /// <returns>Скопированные данные в виде <see cref="T:System.Int32" />, если в хэндле содержался валидный
        /// указатель.</returns>
        /// <exception cref="InvalidOperationException">В случае, если объект владеет пустым указателем или уже
        /// освобожден.</exception>
        /// <exception cref="OutOfMemoryException">В случае, если в процессе работы программы была выделена память,
        /// что привело к невозможности разместить новый объект в памяти.</exception>
        [Pure] public int MarshalToInt32() {
            InvalidHandleGuard();

            return Marshal.ReadInt32(handle);
        }

        /// <summary>
        /// Копирует содержимое неуправляемой памяти из объекта <see cref="UnmanagedBuffer"/> в
        /// <see cref="T:System.String" />, когда существует валидный и действительный буфер.
        /// </summary>
        /// <returns><see cref="T:System.String"/>, хранящийся в неуправляемой памяти, если хэндл содержит
        /// валидный указатель.</returns>
        /// <exception cref="InvalidOperationException">В случае, если объект владеет пустым указателем или уже
        /// освобожден.</exception>
        /// <exception cref="OutOfMemoryException">В случае, если в процессе работы программы была выделена память,
        /// что привело к невозможности разместить новый объект в памяти.</exception>
        [Pure] public string MarshalToStringAuto() {
            InvalidHandleGuard();

            // The Auto variant picks ANSI or Unicode from the platform, so the result depends on
            // the encoding the native side wrote.
            return Marshal.PtrToStringAuto(handle);
        }

        /// <summary>
        /// Копирует содержимое неуправляемой памяти из объекта <see cref="UnmanagedBuffer"/> в объект
        /// <see cref="T:System.String" />, когда существует валидный и действительный буфер. При этом копирование
        /// осуществляется с учетом того, что каждый символ является однобайтовым (ANSI).
        /// </summary>
        /// <returns><see cref="T:System.String"/>, хранящийся в неуправляемой памяти, если хэндл содержит
        /// валидный указатель.</returns>
        /// <exception cref="InvalidOperationException">В случае, если объект владеет пустым указателем или уже
        /// освобожден.</exception>
        /// <exception cref="OutOfMemoryException">В случае, если в процессе работы программы была выделена память,
        /// что привело к невозможности разместить новый объект в памяти.</exception>
        [Pure] public string MarshalToStringAnsi() {
            InvalidHandleGuard();

            // The copy stops at the first zero byte, so the buffer must be NUL-terminated within
            // its allocation.
            return Marshal.PtrToStringAnsi(handle);
        }

        /// <summary>
        /// Копирует содержимое неуправляемой памяти из объекта <see cref="UnmanagedBuffer"/> в объект
        /// <see cref="T:System.String" />, когда существует валидный и действительный буфер.
        /// </summary>
        /// <returns><see cref="T:System.String"/>, хранящийся в неуправляемой памяти, если хэндл содержит
        /// валидный указатель.</returns>
        /// <exception cref="InvalidOperationException">В случае, если объект владеет пустым указателем или уже
        /// освобожден.</exception>
        /// <exception cref="OutOfMemoryException">В случае, если в процессе работы программы была выделена память,
        /// что привело к невозможности разместить новый объект в памяти.</exception>
        [Pure] public string MarshalToStringUnicode() {
            InvalidHandleGuard();

            // The copy reads UTF-16 characters up to a two-byte zero terminator.
            return Marshal.PtrToStringUni(handle);
        }

        /// <summary>
        /// Конвертирует неуправляемую память из объекта <see cref="UnmanagedBuffer"/> в объект
        /// <see cref="T:System.Object" />, когда существует валидный и действительный буфер.
        /// </summary>
        /// <returns><see cref="T:System.Object"/>, содержащийся в неуправляемой памяти по адресу хэндла.</returns>
        /// <param name="structureType">Тип объекта <see cref="T:System.Object" />, который нужно
        /// создать. Этот объект должен быть форматированным классом или структурой.</param>
        /// <exception cref="InvalidOperationException">В случае, если объект владеет пустым указателем или уже
        /// освобожден.</exception>
        /// <exception cref="ArgumentNullException">Параметр <paramref name="structureType" /> имеет
        /// пустую ссылку (<see langword="Nothing" /> или <see langword="null" />).</exception>
        /// <exception cref="MissingMethodException">В случае, если <paramref name="structureType" /> не имеет
        /// видимого конструктора по умолчанию.</exception>
        /// <exception cref="OutOfMemoryException">В случае, если в процессе работы программы была выделена память,
        /// что привело к невозможности разместить новый объект в памяти.</exception>
        public object MarshalToStructure(Type structureType) {
            InvalidHandleGuard();

            // The memory must hold a layout matching structureType; its size is not checked
            // against the allocation.
            return Marshal.PtrToStructure(handle, structureType);
        }
    }
}
