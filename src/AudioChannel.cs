/*
 * Channels that audio is routed on; Custom is pinned to 99.
 */
namespace SelviNia.Audio
{
    public enum AudioChannel
    {
        Master,
        Music,
        Sfx,
        Ui,
        Custom = 99
    }
}
