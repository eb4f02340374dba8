/*
 * Exposes the Regions text resource as a static read-only string.
 */
namespace EvmeDex.Ui.Resources
{
    public static class TextResources
    {
        public static readonly string Regions = Resources.Regions;
    }
}
