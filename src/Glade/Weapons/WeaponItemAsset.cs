using UnityEngine;
using Glade.Actors;
using Glade.Effects;
using Glade.Items;
using Glade.Map;
using Glade.Tiles;

namespace Glade.Weapons
{
	[CreateAssetMenu(fileName = "New Weapon", menuName = "Glade/Items/Weapon", order = 1)]
	public class WeaponItemAsset : ItemAsset
	{
		
	}
}
