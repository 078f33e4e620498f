/*
 * Item asset with no behaviour beyond ItemAsset, created from the same asset menu path as
 * ChainHookItemAsset.
 */
using UnityEngine;
using Glade.Actors;
using Glade.Items;
using Glade.Map;

namespace Glade.Weapons
{
	[CreateAssetMenu(fileName = "New Weapon", menuName = "Glade/Items/Weapon", order = 1)]
	public class WeaponItemAsset : ItemAsset
	{
		
	}
}
