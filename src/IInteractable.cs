/*
 * Contract for objects an Actor can interact with, reporting position, minimum distance, destroyed
 * state and one of three InteractionType kinds.
 */
using UnityEngine;
using Glade.Actors;

public interface IInteractable
{
    void Interact(Actor actor, bool packetInduced);

    void StopInteract(Actor actor, bool packetInduced);
    bool NeedsStopInteract();

    InteractionType GetInteractionType();

    // needed to show interaction text on clients
    float MinDistance();

    Vector2 GetPosition();

    bool Destroyed();
}

public enum InteractionType
{
    UI,
    StayInRange,
    OneShot,
}
