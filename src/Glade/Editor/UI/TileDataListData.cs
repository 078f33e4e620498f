/*
 * Tree nodes for the tile list: categories carry a path and child nodes, and tile entries wrap one
 * asset and select it for the editor player.
 */
using System.Collections.Generic;
using Glade.Map;
using Glade.Editor.Map;

namespace Glade.Editor.UI
{
	public class ListData
	{
		public string Name;
		public CategoryData Parent;
		public List<ListData> Children;
		
		public override string ToString()
		{
			return Name;
		}
	}

	public class CategoryData : ListData
	{
		public string Path;
		public CategoryData(string name, string p_path)
		{
			Path = p_path;
			Name = name;
			Children = new List<ListData>();
		}
	}

	public class TileAssetData : ListData
	{
		public TileAsset asset;
		public TileAssetData(TileAsset p_asset)
		{
			asset = p_asset;
			Name = asset.name;
			Children = new List<ListData>();
		}

		public void SelectItemAsset(bool toggle)
		{
			// Only a toggle turning on selects the asset; turning off leaves the current tile as
			// it is.
			if (toggle) {
				MapEditorPlayer.Instance.SetCurrentTile(asset);
			}
		}
	}
}
