/*
 * Declares a callback type that receives the generic AsyncOperation for TResult.
 */
namespace EvmeDex.Enroll.Client
{
	public delegate void AsyncOperationCancelled<TResult>(AsyncOperation<TResult> operation);
}
