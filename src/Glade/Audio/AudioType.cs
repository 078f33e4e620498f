/*
 * Kinds of audio: Sfx is value 0, Music is 1.
 */
namespace Glade.Audio
{
    public enum AudioType
    {
        Sfx,
        Music
    }
}
