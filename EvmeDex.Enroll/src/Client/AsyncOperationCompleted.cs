/*
 * Declares two callback types that differ by arity and receive an IAsyncOperation, one with an
 * intermediate result type.
 */
namespace EvmeDex.Enroll.Client
{
	public delegate void AsyncOperationCompleted<TResult>(IAsyncOperation<TResult> operation);

	public delegate void AsyncOperationCompleted<TResult, TIntermediateResult>(IAsyncOperation<TResult, TIntermediateResult> operation);
}
