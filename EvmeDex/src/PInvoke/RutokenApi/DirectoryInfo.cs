/*
 * Copies a native directory entry's name and private flag; any non-zero isPrivate, such as 1,
 * means true.
 */
namespace EvmeDex.PInvoke.RutokenApi
{
    public sealed class DirectoryInfo
    {
        public ushort Name { get; private set;}
        public bool IsPrivate { get; private set;}

        internal DirectoryInfo(Api.RTL_DIR_INFO dirInfo)
        {
            Name = dirInfo.wDirName;
            IsPrivate = (dirInfo.isPrivate != 0);
        }
    }
}
