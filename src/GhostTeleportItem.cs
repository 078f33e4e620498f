/*
 * Teleport item that moves its owner to the chosen position after castTime seconds. The server
 * coroutine does the move and the tile update. The client coroutine plays the disappear effect,
 * hides the owner's sprite and moves. It then plays the appear sound and effect and shows the
 * sprite again. Both sides mark the owner busy for castTime plus teleportRecover.
 */
using Glade;
using Glade.Audio;
using Glade.Items;
using System.Collections;
using UnityEngine;

[CreateAssetMenu(fileName = "GHOSTTELEPORT", menuName = "Glade/Items/GHOSTTELEPORT", order = 1)]
public class GhostTeleportItem : ItemAsset
{
    public float castTime = 1f;
    public float teleportRecover = 1f;
    public float hideSpriteDelay = .5f;
    public float showSpriteDelay = .5f;
    public GameObject DisappearEffect;
    public GameObject AppearEffect;
    public AudioAsset appearAudio;
    public Vector3 particleOffset;

    public override bool OnAction(Glade.Actors.Actor owner, Vector2 aimVector, Vector3 position)
    {
        base.OnAction(owner, aimVector, position);

        // The destination keeps x and y but gets z = 1, the same as the server path.
        position = new Vector3(position.x, position.y, 1);
        owner.StartCoroutine(ClientCoroutine(owner, position));

        // The cast sound starts at once, before any wait in the coroutine.
        if (sfx != null)
            sfx.PlayOneShot(owner.gameObject);

        return true;
    }


    public override void OnActionServer(Glade.Actors.Actor owner, Vector2 aimVector, Vector3 position)
    {
        base.OnActionServer(owner, aimVector, position);
        position = new Vector3(position.x, position.y, 1);
        owner.StartCoroutine(ServerCoroutine(owner, position));
    }

    private IEnumerator ServerCoroutine(Glade.Actors.Actor owner, Vector3 position)
    {
        // With the defaults the owner is busy for 2 s, which covers the cast and the recovery
        // after arrival.
        owner.SetBusy(castTime + teleportRecover);
        yield return new WaitForSeconds(castTime);
        owner.transform.position = position;
        // The tile update starts after the position change, so its first step already sees the new
        // location.
        owner.StartCoroutine(owner.OnTileOnChanged());
    }

    private IEnumerator ClientCoroutine(Glade.Actors.Actor owner, Vector3 position)
    {
        // Precondition: the owner's model has a first child that carries a SpriteRenderer.
        SpriteRenderer sprite = owner.model.GetChild(0).GetComponent<SpriteRenderer>();
        Transform transform = owner.transform;
        owner.SetBusy(castTime + teleportRecover);
        // The disappear effect spawns at the start position plus particleOffset, before any wait.
        Instantiate(DisappearEffect, transform.position + particleOffset, Quaternion.identity);
        // With the default values, the sprite hides at 0.5 s and the client moves at 1 s
        // (castTime, as on the server).
        yield return new WaitForSeconds(castTime - hideSpriteDelay);
        sprite.enabled = false;
        yield return new WaitForSeconds(hideSpriteDelay);
        transform.position = position;
        if (appearAudio != null) appearAudio.PlayOneShot(owner.gameObject);
        owner.StartCoroutine(owner.OnTileOnChanged());
        Instantiate(AppearEffect, transform.position + particleOffset, Quaternion.identity);
        // The sprite reappears showSpriteDelay after arrival, so with the defaults the client
        // sequence lasts 1.5 s in all.
        yield return new WaitForSeconds(showSpriteDelay);
        sprite.enabled = true;
    }

    public override void OnEquip(Glade.Actors.Actor owner)
    {
        base.OnEquip(owner);
    }

    public override void OnEquipServer(Glade.Actors.Actor owner)
    {
        base.OnEquipServer(owner);
    }

    public override void OnUnEquip(Glade.Actors.Actor owner)
    {
        base.OnUnEquip(owner);
    }

    public override void OnUnEquipServer(Glade.Actors.Actor owner)
    {
        base.OnUnEquipServer(owner);
    }
}
