/*
 * Item asset whose action is refused, returning false, while its owner is in the KnockBack state;
 * otherwise the base item action runs.
 */
using UnityEngine;
using Glade.Actors;
using Glade.Items;
using Glade.Map;

namespace Glade.Weapons
{
	[CreateAssetMenu(fileName = "New Weapon", menuName = "Glade/Items/Weapon", order = 1)]
	public class ChainHookItemAsset : ItemAsset
	{
		public override bool OnAction(Actor owner, Vector2 aimVector, Vector3 position)
		{
			if (owner.HasState(Actor.State.KnockBack))
				return false;

			return base.OnAction(owner, aimVector, position);

		}
	}
}
