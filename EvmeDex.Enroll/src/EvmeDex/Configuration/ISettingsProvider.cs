/*
 * Reads and replaces a settings value, constrained to equatable struct types.
 */
namespace EvmeDex.Configuration
{
	using System;

	public interface ISettingsProvider<TSettings> where TSettings : struct, IEquatable<TSettings>
	{
		TSettings GetSettings();

		void UpdateSettings(TSettings settings);
	}
}
