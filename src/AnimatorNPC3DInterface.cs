/*
 * Turns single-number calls, such as animation events would make, into NPC effects: collider
 * toggles, an aiming flag, positional sound, camera shake and two callbacks. The two Action fields
 * stay null until another component assigns them, and both forwarding methods skip the call in
 * that case.
 */
using System;
using Glade.Audio;
using Glade.Cameras;
using UnityEngine;

public class AnimatorNPC3DInterface : MonoBehaviour
{
    public Collider2D[] Colliders;
    public bool aimingAllowed;
    public AudioClip[] clips;
    public Action<int> TriggerEventAction;
    public Action<int> OnAnimationFinished;

    public void TriggerEvent(int TriggerIdentifier)
    {
        if (TriggerEventAction != null)
        {
            TriggerEventAction(TriggerIdentifier);
        }
    }

    public void EnableCollider(int index)
    {
        // Precondition: index must lie within Colliders.
        Colliders[index].enabled = true;
    }
    
    public void DisableCollider(int index)
    {
        Colliders[index].enabled = false;
    }

    public void AllowAiming(int allowed)
    {
        // Any value of 1 or more enables aiming, so 2 gives true; 0 or a negative value disables
        // it.
        aimingAllowed = allowed>=1;
    }

    public void playAudioClip(int ClipIndex)
    {
        // An index at or past clips.Length, or a missing AudioManager, makes this a no-op.
        if (ClipIndex<clips.Length && AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayOneShot(clips[ClipIndex], 1, transform.position, 25f, 1f, Glade.Audio.AudioType.Sfx);
        }
    }

    public void Screenshake(float intensity)
    {
        if (ScreenShake.Instance!=null)
        {
            // The one intensity drives both axes of a 0.5 second bounce shake.
            ScreenShake.Instance.Shake(ScreenShake.Type.Bounce, new Vector2(intensity, intensity), 0.5f);
        }
    }
    public void AnimationFinished(int number)
    {
        if (OnAnimationFinished!=null)
        {
            OnAnimationFinished(number);
        }
    }
}
