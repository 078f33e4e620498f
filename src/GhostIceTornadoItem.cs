/*
 * An item asset whose overrides pass each call straight to the ItemAsset base. The only change is
 * that OnAction always reports true, whatever the base returns.
 */
using Glade;
using Glade.Actors;
using Glade.Cameras;
using Glade.Items;
using Glade.Map;
using UnityEngine;

public class GhostIceTornadoItem : ItemAsset
{
    public override bool OnAction(Actor owner, Vector2 aimVector, Vector3 position)
    {
        // The base result is discarded, so the client action always reports success.
        base.OnAction(owner, aimVector, position);
        return true;
    }


    public override void OnActionServer(Actor owner, Vector2 aimVector, Vector3 position)
    {
        base.OnActionServer(owner, aimVector, position);
    }

    public override void OnEquip(Actor owner)
    {
        base.OnEquip(owner);
    }

    public override void OnEquipServer(Actor owner)
    {
        base.OnEquipServer(owner);
    }

    public override void OnUnEquip(Actor owner)
    {
        base.OnUnEquip(owner);
    }

    public override void OnUnEquipServer(Actor owner)
    {
        base.OnUnEquipServer(owner);
    }
}
