/*
 * Links an item's saved data to its chunk and, once the item is spawned, to its ItemWorld. The
 * constructor stamps the chunk's coordinates into the data.
 */
using Glade.Items;
using Glade.Map;
using UnityEngine;

namespace Glade.Items
{
	public class SerializedItem
	{
		public ItemData itemData;
		public ItemWorld itemWorld;
		public Chunk chunk;

		public SerializedItem(ItemData itemData, Chunk chunk)
		{
			itemData.chunkPos = new Vector2Int(chunk.x, chunk.y);

			this.itemData = itemData;
			this.chunk = chunk;
		}

		public void Destroy()
		{
			if (itemWorld == null)
			{
				Debug.LogError("ItemWorld is null.");
				return;
			}

			itemWorld.Destroy();
		}	

		public void Kill()
		{
			itemWorld.Kill();
		}
	}
}
