/*
 * An NPC that teleports to its target's tile whenever the target goes out of range, at most once
 * per 4 seconds. It uses the catalog's teleport item, sending the action and also running the
 * item's server action itself.
 */
using System;
using Glade.Actors.Client;
using Glade.Actors.Server;
using Glade.Items;
using UnityEngine;
using Glade.Server;
using Glade.Actors;
using Glade.Map;
using Random = UnityEngine.Random;

public class TeleportingGhost : NPC
{
    private ItemAsset TeleportItem;
    private float cooldown = 0;

    private void LateUpdate()
    {
        cooldown -= Time.deltaTime;
    }

    void Start()
    {
        TargetOutOfRange += TryTeleport;
        TeleportItem = CatalogHolder.Instance.itemCatalog.GetAssetOfType(ItemType.Teleport);
    }

    private void TryTeleport(Actor target)
    {
        if (cooldown>0)
        {
            return;
        }

        // LateUpdate counts this down every frame, so the next attempt can succeed about 4 s
        // later.
        cooldown = 4;
        Debug.Log("TELEPOOOOOOOOOOOORTIMH "+target.tile.worldPosition);
        // Both the sent action and the local OnActionServer use the target's tile position.
        SendAction(TeleportItem, target.tile.worldPosition, Vector2.zero);
        TeleportItem.OnActionServer(this, Vector2.zero, target.tile.worldPosition);
    }
}
