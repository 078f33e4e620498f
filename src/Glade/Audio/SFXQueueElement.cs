/*
 * Data record for a queued sound effect: the SFX, a 2D position, pitch defaulting to 1 and max
 * distance defaulting to 25.
 */
using UnityEngine;
using Glade.Actors;
using Glade.Actors.Client;
using Glade.Audio;
using Glade.Client;
using Glade.Map;

namespace Glade.Audio
{
    public class SFXQueueElement
    {
        public SFX sfx;
        public Vector2 position;
        public float pitch = 1f;
        public float maxDistance = 25f;
    }
}
