/*
 * Lists stat categories numbered from 0 in declaration order, so reordering changes stored values.
 */
namespace Zenlefen.Patcher.Data
{
    public enum PATCHER_STAT
    {
        PATCHER_VERSION = 0,
        PRODUCT_MIX,
        LANGUAGE,
        BACKGROUND,
        OS_VERSION,
        DOTNET_SUPPORT,
        DOTNET_RUNNING,
        IPS_PER_HOUR,
        DOWNLOADS
    }
}
