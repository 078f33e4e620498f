/*
 * Wraps one audio clip in an asset made from the editor menu.
 */
using UnityEngine;

namespace Glade.Audio
{
    [CreateAssetMenu(fileName = "New Sound Asset", menuName = "Glade/Audio/Sound Asset", order = 1)]
    public class SoundAsset : ScriptableObject
    {
        public AudioClip audioClip;
    }
}
