using System;
using System.ComponentModel;
using System.Threading;


namespace EvmeDex.Enroll.Client
{
    /// <summary>
    /// Представляет асинхронную операцию, результатом завершения которой является результат тупа
    /// TResult, или исключительная ситуация.
    /// Допускается прерывание операции, если это явно задекларировано при создании экземпляра.
    /// </summary>
    /// <typeparam name="TResult">Тип возвращаемого операцией результата.</typeparam>
    public class AsyncOperation<TResult>: IAsyncOperation<TResult>
    {
        #region Состояния операции
        /// <summary>
        /// Определяет: является ли операция прерываемой или нет.
        /// </summary>
        public bool IsCancelable { get; private set; }

        /// <summary>
        /// Определяет, была ли операция прервана, или нет.
        /// </summary>
        public bool IsCancelled {
            get {
                // Reads the state with a volatile read because another thread writes it, either
                // the provider or the timeout timer.
                return Thread.VolatileRead(ref operationState_) == OperationState.Cancelled;
            }
        }

        /// <summary>
        /// Прерывает выполнение операции.
        /// </summary>
        public void Cancel()
        {
            // Cancel is refused unless the operation was created as cancelable. The constructor
            // makes sure that a cancelable operation always has a cancel handler.
            if (!IsCancelable)
            {
                throw new InvalidOperationException("Операция не поддерживает прерывание.");
            }

            // Cancel does not change the state itself. It starts the cancel handler on a pool
            // thread and returns at once. The operation counts as cancelled only once the provider
            // calls SetAsCancelled, so IsCancelled can stay false for a while after Cancel
            // returns.
            operationCancelledCallback_.BeginInvoke(this, null, null);
        }

        /// <summary>
        /// Сообщает операции о том, что результат ее выполнения больше никого не интересует.
        /// Уменьшает вероятность утечки ресурсов, при условии, что выполнявшиеся
        /// механизмы прерывания позволяют освободить задействоаные ресурсы.
        /// </summary>
        public void Abandon()
        {
            // Clears the completion handler under the same lock that CompleteOperation holds. A
            // completion after Abandon then notifies no one, but waiters on AsyncWaitHandle are
            // still released.
            lock (this) {
                operationCompletedCallback_ = null;
            }
        }

        #endregion

        #region Результат выполнения операции

        /// <summary>
        /// Возвращает результат выполнения операции.
        /// </summary>
        /// <remarks>
        /// Если операция еще завершена, то метод будет ожидать, пока она не завершится.
        /// В случае, если во время выполнения операции возникла исключительная ситуация,
        /// то мы пробрасываем ее.
        /// </remarks>
        public TResult GetResult()
        {
            // This rethrows whatever was stored at completion. After SetAsCancelled it is an
            // OperationCanceledException, and after the timer fires it is a TimeoutException.
            Exception ex;
            var result = GetResult(out ex);
            if (ex != null) {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Возвращает результат выполнения операции.
        /// </summary>
        /// <param name="exception">Исключения, которое может содержать результат операции.</param>
        /// <remarks>
        /// Если операция еще завершена, то метод будет ожидать, пока она не завершится.
        /// </remarks>
        public TResult GetResult(out Exception exception)
        {
            // The wait handle is only created here if the operation is still pending, so a caller
            // who only polls never allocates an event.
            if (!IsCompleted) {
                AsyncWaitHandle.WaitOne();
            }

            // These fields are stored before the state changes in CompleteOperation. Once the
            // state reads as completed, they hold the final values.
            exception = exception_;
            return result_;
        }

        /// <summary>
        /// Устанавливает результат операции.
        /// </summary>
        /// <param name="result">Результат операции.</param>
        /// <param name="exception">Исключительная ситуация, переданная к потребителю операции.</param>

        /// <param name="completedSynchronously">Определяет: была ли операция
        /// выполнена сразу же, в результате вызова вызывающим потоком.</param>
        /// <remarks>
        /// Предполагается, что этот метод вызывается только из производимой операции.
        /// </remarks>
        public void SetAsCompleted(TResult result, Exception exception, bool completedSynchronously)
        {
            // The flag only picks which completed state is recorded. The CompletedSynchronously
            // property reports it later.
            var state = completedSynchronously ? OperationState.CompletedSynchronously : OperationState.CompletedAsynchronously;
            CompleteOperation(state, result, exception);
        }

        /// <summary>
        /// Помечает операцию как прерванную. В этом случае методу GetResult будет переброшена исключительная ситуация типа OperationCanceledException.
        /// </summary>
        /// <remarks>
        /// Предполагается, что этот метод вызывается только из производимой операции.
        /// </remarks>
        public void SetAsCancelled()
        {
            // A cancelled operation carries the default TResult and an OperationCanceledException,
            // so GetResult() throws instead of returning that default.
            CompleteOperation(OperationState.Cancelled, default(TResult), new OperationCanceledException("Операция была прервана."));
        }

        /// <summary>
        /// Позволяет ассоциировать с операцией блок данных, необходимых на стадии обработки
        /// выполнения заверщения операции. 
        /// </summary>
        /// <remarks>
        /// Предполагается, что только класс порожденный от базового типа Asynhronous<TResult> берет
        /// на себя обязанности по управлению данным обьектом.
        /// </remarks>
        public object ProviderState {
            get {
                return providerState_;
            }
        }
        #endregion

        #region Инициализация операции
        /// <summary>
        /// Инициализирует новый непрерываемый экземпляр класса <c>AsyncOperation</c>.
        /// </summary>
        /// <param name="operationCompletedCallback">Обработчик событю, вызываемый по завершении операции.</param>
        /// <param name="consumerState">Содержимое ассоциируемое клиентской частью экземпляра операции.</param>
        /// <remarks>
        /// Таймаут операции не ограничен.
        /// </remarks>
        public AsyncOperation(AsyncOperationCompleted<TResult> operationCompletedCallback, object consumerState)
            : this(operationCompletedCallback, consumerState, null, false, null, Timeout.Infinite)
        {
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <c>AsyncOperation</c>.
        /// </summary>
        /// <param name="operationCompletedCallback">Обработчик событю, вызываемый по завершении операции.</param>
        /// <param name="consumerState">Содержимое ассоциируемое клиентской частью
        /// экземпляра операции. Доступно через свойство <c>AsyncState</c>.</param>
        /// <param name="providerState">Содержимое ассоциируемое производящей результат операции частью
        /// экземпляра аснхронной операции. Доступно через свойство <c>ProviderState</c>.</param>
        /// <param name="cancelable">Определяет, можно ли будет впоследствии прерывать операцию.</param>
        /// <param name="operationCancelledCallback">Обработчик, вызываемый при прерывании операции.</param>
        /// <remarks>
        /// Таймаут операции не ограничен.
        /// </remarks>
        public AsyncOperation(AsyncOperationCompleted<TResult> operationCompletedCallback, object consumerState, object providerState, bool cancelable, AsyncOperationCancelled<TResult> operationCancelledCallback)
            : this(operationCompletedCallback, consumerState, providerState, cancelable, operationCancelledCallback, Timeout.Infinite)
        {
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <c>AsyncOperation</c>.
        /// </summary>
        /// <param name="operationCompletedCallback">Обработчик событю, вызываемый по завершении операции.</param>
        /// <param name="consumerState">Содержимое ассоциируемое клиентской частью
        /// экземпляра операции. Доступно через свойство <c>AsyncState</c>.</param>
        /// <param name="providerState">Содержимое ассоциируемое производящей результат операции частью
        /// экземпляра аснхронной операции. Доступно через свойство <c>ProviderState</c>.</param>
        /// <param name="cancelable">Определяет, можно ли будет впоследствии прерывать операцию.</param>
        /// <param name="operationCancelledCallback">Обработчик, вызываемый при прерывании операции.</param>
        /// <param name="timeoutMilliseconds">Таймаут для операции. В случае, если по истечении указанного
        /// срока операция не будет завершена средствами ее исполняющей части - экземпляр операции сам завершится, а в
        /// качестве исключительной ситуации будет передано ссылка на экземпляр класса <c>System.TimeoutException</c>.</param>
        public AsyncOperation(AsyncOperationCompleted<TResult> operationCompletedCallback, object consumerState, object providerState, bool cancelable, AsyncOperationCancelled<TResult> operationCancelledCallback, int timeoutMilliseconds)
            : this(consumerState, providerState, timeoutMilliseconds, cancelable, operationCancelledCallback)
        {
            // The wrapper is built on the calling thread, so it captures that thread's
            // SynchronizationContext.
            operationCompletedCallback_ = new OperationCompletedCallbackWrapper(this, operationCompletedCallback);
        }


        // Для операций, определяемых пользователем.
        protected AsyncOperation(object consumerState, object providerState, int timeoutMilliseconds, bool cancelable, AsyncOperationCancelled<TResult> operationCancelledCallback)
        {
            consumerState_ = consumerState;
            providerState_ = providerState;
            IsCancelable = cancelable;
            operationCancelledCallback_ = operationCancelledCallback;

            // A cancelable operation must have a cancel handler, because Cancel invokes it without
            // a null check.
            if (IsCancelable && operationCancelledCallback_ == null) {
                throw new ArgumentNullException("operationCancelledCallback", "Для операции, поддерживающей отмену, требуется указать непустой обработчик соответствующего события.");
            }

            // Если по истечении указанного срока, операция не перейдет в завершенное состояние, то
            // мы переведем операцию в это состояние самостоятельно.
            timeoutTimer_ = new Timer((state) => {
                // The timer has an infinite period, so it fires at most once. With
                // Timeout.Infinite as the due time it never fires, and the operation has no time
                // limit.
                try {
                    // The timer is disposed before completion. Any exception in the callback is
                    // swallowed, because nothing on the timer thread could observe it.
                    timeoutTimer_.Dispose();
                    // Specify completedSynchronously parameter in abruptly, because we should not
                    // try to wait for the last chance, when invoking
                    // operationCompletedCallback.BeginInvoke.
                    SetAsCompleted(default(TResult), new TimeoutException("Отведенный операции таймаут истек."), false);
                } catch(Exception) {
                }
            }, null, timeoutMilliseconds, Timeout.Infinite);
        }
        #endregion

        #region Информация о состоянии операции
        /// <summary>
        /// Возвращает объект, определяющий контекст для выполнения асинхронной операции.
        /// </summary>
        /// <returns>
        /// Объект, определяющий контекст, который объединяет сведения о выполнении асинхронной операции.
        /// </returns>
        public object AsyncState {
            get {
                return consumerState_;
            }
        }

        /// <summary>
        /// Получает дескриптор для ожидания, связанный с асинхронной операцией.
        /// </summary>
        /// <returns>
        /// Объект <see cref="T:System.Threading.WaitHandle"/> для ожидания, связанный с асинхронной операцией.
        /// </returns>
        public WaitHandle AsyncWaitHandle {
            get {
                lock (this) {
                    if (waitHandle_ == null) {
                        // The event is created under the lock that CompleteOperation also takes.
                        // So it is either created already signalled or signalled later by Set, and
                        // a waiter cannot miss a completion that races with creation.
                        waitHandle_ = new ManualResetEvent(IsCompleted);
                    }
                }

                return waitHandle_;
            }
        }

        /// <summary>
        /// Получает значение, указывающее, произошло ли завершение синхронно.
        /// </summary>
        /// <returns>
        /// true, если завершение произошло синхронно; в противном случае — false.
        /// </returns>
        public bool CompletedSynchronously {
            get {
                return Thread.VolatileRead(ref operationState_) == OperationState.CompletedSynchronously;
            }
        }

        /// <summary>
        /// Получает значение, указывающее, произошло ли завершение асинхронной операции.
        /// </summary>
        /// <returns>
        /// true, если операция завершена; в противном случае — false.
        /// </returns>
        public bool IsCompleted {
            get {
                return Thread.VolatileRead(ref operationState_) != OperationState.Pending;
            }
        }
        #endregion

        #region Implementation
        // Переводит операцию в завершенное состояние, сохраняет результат и оповещает обработчик.
        private void CompleteOperation(int finalState, TResult result, Exception exception)
        {
            // Only the first completion counts. A later one, such as the timeout firing after the
            // provider finished, is ignored, and the stored result is not overwritten.
            if (IsCompleted) {
                return;
            }

            lock (this) {
                // Result and exception are written before the state, so any thread that sees a
                // non-pending state also sees them.
                result_ = result;
                exception_ = exception;
                operationState_ = finalState;
                // Stops the timeout once the operation has finished by other means.
                timeoutTimer_.Dispose();
                if (waitHandle_ != null) {
                    waitHandle_.Set();
                }
                if (operationCompletedCallback_ != null) {
                    // The handler is only queued here, onto the captured context or a pool thread.
                    // It does not run inside this lock.
                    operationCompletedCallback_.PostOperationCompleted();
                }
            }
        }

        #region Callback
        // http://blogs.msdn.com/b/thetweaker/archive/2009/04/02/implementing-the-asynchronous-programming-model.aspx
        //
        // Служит для вызова обработчиков событий по завершению операции, ее кэнселу и
        // т.д т.п.
        //
        // Благодаря этому классу код, взаимодействующий с методами класса, выполняющего
        // операцию, может остаться неизменным, а обработчик будет выполняться в указанном
        // из контролов окружении.
        //
        protected abstract class Callback
        {
            /// <summary>
            /// This is false when a null delegate was passed. In that case both
            /// PostOperationCompleted and Send do nothing.
            /// </summary>
            private readonly bool callbackSpecified_; // Указывает: допустимо ли вызывть обработчик.
            // Обеспечивает выполнение обработчика в контексте того потока, который вызвал
            // конструктор AsyncOperation.
            private readonly SynchronizationContext synchronizationContext_;
            private readonly AsyncOperation contextWrapper_;

            protected Callback(Delegate callback)
            {
                callbackSpecified_ = callback != null;

                // The handler is marshalled only if its method carries
                // SynchronizedCallbackAttribute and the constructing thread has a
                // SynchronizationContext. Otherwise it runs on a pool thread.
                if (callback != null && SynchronizationContext.Current != null && Attribute.IsDefined(callback.Method, typeof(SynchronizedCallbackAttribute))) {
                    synchronizationContext_ = SynchronizationContext.Current;
                    contextWrapper_ = AsyncOperationManager.CreateOperation(null);
                }
            }


            public void PostOperationCompleted()
            {
                if (callbackSpecified_) {
                    if (synchronizationContext_ != null) {
                        // Posts through the AsyncOperationManager operation created in the
                        // constructor, so the handler runs asynchronously in the captured context.
                        contextWrapper_.PostOperationCompleted((state) => InvokeCallback(), null);
                    } else {
                        new Action(InvokeCallback).BeginInvoke(null, null);
                    }
                }
            }

            /// <summary>
            /// Send runs the handler synchronously and returns only after it finishes. This lets a
            /// progress handler change BreakExecution before the operation resumes.
            /// </summary>
            public void Send()
            {
                if (callbackSpecified_) {
                    if (synchronizationContext_ != null) {
                        synchronizationContext_.Send((state) => InvokeCallback(), null);
                    } else {
                        // With no captured context, the handler runs right on the calling thread.
                        InvokeCallback();
                    }
                }
            }

            protected abstract void InvokeCallback();
        }
        #endregion

        #region OperationCompletedCallbackWrapper
        private class OperationCompletedCallbackWrapper: Callback
        {
            private readonly IAsyncOperation<TResult> operation_;
            private readonly AsyncOperationCompleted<TResult> callback_;

            public OperationCompletedCallbackWrapper(IAsyncOperation<TResult> operation, AsyncOperationCompleted<TResult> callback)
                : base(callback)
            {
                callback_ = callback;
                operation_ = operation;
            }

            protected override void InvokeCallback()
            {
                callback_(operation_);
            }
        }
        #endregion


        protected AsyncOperation<TResult>.Callback operationCompletedCallback_;
        private readonly AsyncOperationCancelled<TResult> operationCancelledCallback_;
        private readonly object consumerState_;
        private readonly object providerState_;
        private int operationState_;
        private TResult result_;
        private Exception exception_;
        // Используетя для автоматического перевода операции в состояние завершенной, по истечении установленного интервала времени.
        private readonly Timer timeoutTimer_;
        // Находится в состоянии: сигнализировано, когда операция переходит в состояние завершенной.
        private ManualResetEvent waitHandle_;

        // Состояния операции
        private struct OperationState
        {
            /// <summary>
            /// Pending must stay 0, the default of the int field, because IsCompleted treats every
            /// other value as completed.
            /// </summary>
            public const int Pending = 0;
            public const int CompletedSynchronously = 1;
            public const int CompletedAsynchronously = 2;
            public const int Cancelled = 3;
        }

        // http://blogs.msdn.com/b/thetweaker/archive/2009/04/02/implementing-the-asynchronous-programming-model.aspX
        // http://msdn.microsoft.com/en-us/library/2e08f6yc%28v=vs.71%29.aspx
        #endregion
    }

    /// <summary>
    /// Представляет обьект, выполняющий операцию, результатом завершения которой является
    /// значнеие, типа <c>TResult</c>, выдаваемое по мере выполнения операции. 
    /// </summary>
    /// <typeparam name="TResult">Окончательный тип результата, выдаваемый операцией после завершения ее выполнения.</typeparam>
    /// <typeparam name="TIntermediateResult">Промежуточный тип результата, выдаваемый
    /// по мере выполнения операции.
    /// </typeparam>
    /// <remarks>
    /// В частности оно используется для реализации индикации процента работы, выполненного
    /// контрольным процедурой.
    /// 
    /// Это значение может быть получено зарегистрированной обработчиком частью, путем
    /// вызова SetIntermediateResult и доступно через свойство IntermediateResult.
    /// </remarks>
    public class AsyncOperation<TResult, TIntermediateResult>: AsyncOperation<TResult>, IAsyncOperation<TResult, TIntermediateResult>
    {
        /// <summary>
        /// Written by the controlling side and read by the running procedure. The operation itself
        /// never acts on it.
        /// </summary>
        private bool breakExecution_;

        #region Инициализация операции
        /// <summary>
        /// Инициализирует новый непрерываемый экземпляр класса <c>AsyncOperation</c>.
        /// </summary>
        /// <param name="operationCompletedCallback">Обработчик событю, вызываемый по завершении операции.</param>
        /// <param name="consumerState">Содержимое ассоциируемое клиентской частью экземпляра операции.</param>
        /// <remarks>
        /// Таймаут операции не ограничен.
        /// </remarks>
        public AsyncOperation(AsyncOperationCompleted<TResult, TIntermediateResult> operationCompletedCallback, object consumerState)
            : this(operationCompletedCallback, consumerState, null, false, null, Timeout.Infinite)
        {
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <c>AsyncOperation</c>.
        /// </summary>
        /// <param name="operationCompletedCallback">Обработчик событю, вызываемый по завершении операции.</param>
        /// <param name="consumerState">Содержимое ассоциируемое клиентской частью
        /// экземпляра операции. Доступно через свойство <c>AsyncState</c>.</param>
        /// <param name="providerState">Содержимое ассоциируемое производящей результат операции частью
        /// экземпляра аснхронной операции. Доступно через свойство <c>ProviderState</c>.</param>
        /// <param name="cancelable">Определяет, можно ли будет впоследствии прерывать операцию.</param>
        /// <param name="operationCancelledCallback">Обработчик, вызываемый при прерывании операции.</param>
        /// <remarks>
        /// Таймаут операции не ограничен.
        /// </remarks>
        public AsyncOperation(AsyncOperationCompleted<TResult, TIntermediateResult> operationCompletedCallback, object consumerState, object providerState, bool cancelable, AsyncOperationCancelled<TResult> operationCancelledCallback)
            : this(operationCompletedCallback, consumerState, providerState, cancelable, operationCancelledCallback, Timeout.Infinite)
        {
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <c>AsyncOperation</c>.
        /// </summary>
        /// <param name="operationCompletedCallback">Обработчик событию, вызываемый по завершении операции.</param>
        /// <param name="consumerState">Содержимое ассоциируемое клиентской частью
        /// экземпляра операции. Доступно через свойство <c>AsyncState</c>.</param>
        /// <param name="providerState">Содержимое ассоциируемое производящей результат операции частью
        /// экземпляра синхронной операции. Доступно через свойство <c>ProviderState</c>.</param>
        /// <param name="cancelable">Определяет, можно ли будет впоследствии прерывать операцию.</param>
        /// <param name="operationCancelledCallback">Обработчик, вызываемый при прерывании операции.</param>
        /// <param name="timeoutMilliseconds">Таймаут для операции. В случае, если по истечении указанного
        /// срока операция не будет завершена средствами ее исполняющей части - экземпляр операции сам завершится, а в
        /// качестве исключительной ситуации будет передано ссылка на экземпляр класса <c>System.TimeoutException</c>.</param>
        public AsyncOperation(AsyncOperationCompleted<TResult, TIntermediateResult> operationCompletedCallback, object consumerState, object providerState, bool cancelable, AsyncOperationCancelled<TResult> operationCancelledCallback, int timeoutMilliseconds)
            : base(consumerState, providerState, timeoutMilliseconds, cancelable, operationCancelledCallback)
        {
            operationCompletedCallback_ = new OperationCompletedCallbackWrapper(this, operationCompletedCallback);
        }
        #endregion

        /// <summary>
        /// Содержит промежуточный значение, вычисляемый процедурой по мере ее выполнения.
        /// Не используется в обычных синхронных операциях, которые не генерируют в процессе
        /// своей работы процентов, например.
        /// </summary>
        public TIntermediateResult IntermediateResult { get; private set; }

        /// <summary>
        /// Может быть выставлен в контролирующей части,
        /// для того, чтобы прервать работу процедуры после того как будет вычислен
        /// промежуточный результат.
        /// Бит может быть использует при реализации процедур, вычисляющих процент выполненной работы.
        /// </summary>
        /// <exception cref="InvalidOperationException">В случае, если операция не поддерживает прерывание.</exception>
        public bool BreakExecution
        {
            get {
                return breakExecution_;
            }
            set {
                // Like Cancel, this flag may be set only on operations created as cancelable.
                if (!IsCancelable) {
                    throw new InvalidOperationException("Операция не поддерживает прерывание.");
                }

                breakExecution_ = value;
            }
        }

        /// <summary>
        /// Устанавливает промежуточный результат операции. Генерирует событие, на которое может реагировать
        /// система, контролирующая состояние выполняющейся функции. После возврата из кода обработчика события,
        /// управление будет передано в исполняемою функцию, полпадая туда после возврата из метода, генерирующего это событие.
        /// </summary>
        /// <param name="intermediateResult">Промежуточный результат операции.</param>
        /// <remarks>
        /// Обработчик события может изменить флаг прерывания. Для получения этого значения необходимо
        /// проверить флаг, возвращаемый методом.
        /// </remarks>
        public void SetIntermediateResult(TIntermediateResult intermediateResult)
        {
            // The value is stored before the handler runs, so the handler can read it through
            // IntermediateResult.
            IntermediateResult = intermediateResult;
            // This goes to the same handler as completion, but synchronously. The handler tells
            // progress from completion by checking IsCompleted.
            var callback = operationCompletedCallback_;
            if (callback != null) {
                callback.Send();
            }
        }

        #region Implementation
        private new class OperationCompletedCallbackWrapper: AsyncOperation<TResult>.Callback
        {
            private readonly IAsyncOperation<TResult, TIntermediateResult> operation_;
            private readonly AsyncOperationCompleted<TResult, TIntermediateResult> callback_;

            public OperationCompletedCallbackWrapper(IAsyncOperation<TResult, TIntermediateResult> operation, AsyncOperationCompleted<TResult, TIntermediateResult> callback)
                : base(callback)
            {
                callback_ = callback;
                operation_ = operation;
            }

            protected override void InvokeCallback()
            {
                callback_(operation_);
            }
        }
        #endregion
    }

    /// <summary>
    /// Используется для помечения обработчика событий операции как требующего
    /// вызова его в контексте исполнения управляющего потока.
    /// Полезно боработчиков событий по завершении операции, прерывании и т.д т.п.
    /// В обработчике событий не рекомендуется использовать методы Join и Sleep.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class SynchronizedCallbackAttribute: Attribute
    {
    }

    /// <summary>
    /// Используется для представления результата выполнения операции,
    /// если результат операции, например, содержит только код ошибки.
    /// </summary>
    public struct VoidResult {
        /// <summary>
        /// Представляет единственное значение для экземпляра пустого результата.
        /// </summary>
        public static readonly VoidResult Value = new VoidResult();
    }
}
