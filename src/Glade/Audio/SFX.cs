/*
 * Serializable pairing of a name with an audio clip and a volume scale.
 */
using UnityEngine;

namespace Glade.Audio
{
    [System.Serializable]
    public class SFX
    {
        public string name;
        public AudioClip clip;
        public float volumeScale;
    }
}
