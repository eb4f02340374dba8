/*
 * Returns a ProgramVersionInfo describing the latest program version.
 */
namespace EvmeDex.Enroll.Client
{
	public interface IProgramUpdatesChecker
	{
		ProgramVersionInfo GetLatestVersionInfo();
	}
}
