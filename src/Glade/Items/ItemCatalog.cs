using Glade;
using Glade.Projectiles;
using Glade.Items;
using System.Collections.Generic;
using UnityEngine;

namespace Glade.Items
{
	/// <summary>
	/// unique id is quite literally just the id of the ItemType inside this enum
	/// </summary>
	[CreateAssetMenu(fileName = "ItemAssetCatalog", menuName = "Glade/ItemAssetCatalog", order = 1)]
	public class ItemCatalog : ScriptableObject
	{
		public List<ItemAsset> Items;
		public List<ItemType> uniqueIds;
		public int maxId = 0;

		/// <summary>
		/// No range check: the enum value must be a valid Items index.
		/// </summary>
		public ItemAsset GetAssetOfType(ItemType type)
		{
			return Items[(int)type];
		}

		/// <summary>
		/// Two-step lookup: id indexes uniqueIds, and the ItemType found there indexes Items. For
		/// example, if uniqueIds[3] has value 7, the result is Items[7]. Either step out of range
		/// gives null.
		/// </summary>
		public ItemAsset GetAssetOfId(short id)
		{
			if (id < 0 || id >= uniqueIds.Count)
				return null;

			int itemIndex = (int)(uniqueIds[id]);
			if (itemIndex < 0 || itemIndex >= Items.Count)
				return null;

			return Items[itemIndex];
		}
	}
}
