/*
 * Extends IAsyncResult in three layers: first cancellation, cancel state and abandonment; then
 * typed result retrieval, including an overload with an out exception; then a readable
 * intermediate result and a write-only BreakExecution flag.
 */
namespace EvmeDex.Enroll.Client
{
	using System;

	public interface IAsyncOperation : IAsyncResult
	{
		bool IsCancelable { get; }

		bool IsCancelled { get; }

		void Cancel();

		void Abandon();
	}

	public interface IAsyncOperation<out TResult> : IAsyncOperation
	{
		TResult GetResult();

		TResult GetResult(out Exception exception);
	}

	public interface IAsyncOperation<out TResult, out TIntermediateResult> : IAsyncOperation<TResult>, IAsyncOperation
	{
		TIntermediateResult IntermediateResult { get; }

		bool BreakExecution { set; }
	}
}
