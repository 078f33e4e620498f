/*
 * Drives the editor side panels. On Awake it fills the map type, biome and rarity dropdowns from
 * enum names and starts the tile overview closed. When the editor reports the map is initialized,
 * it builds one row per layer. It keeps the selected layer index so the previous row can be reset,
 * and converts between dropdown indices and enum values for the map metadata.
 */
using Glade.Map;
using System;
using System.Collections.Generic;
using Glade.Editor.Map;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Glade.Editor.UI
{
	public class MapEditorUIManager : MonoBehaviour
	{
		public static MapEditorUIManager Instance;

		public Transform TilePalette;
		public Transform LayerHirachyParent;
		public GameObject LayerUIPrefab;

		public string CurrentEnteredMapName;

		public TMP_InputField MapNameField;
		public TMP_Dropdown MapTypeDropdown;
		public TMP_Dropdown BiomeDropdown;
		public TMP_Dropdown RarityDropdown;
		
		public RectTransform TileOverview;

		private List<MapEditorLayerUI> layerUIs;
		private int selectedLayer = 0;

		private void Awake()
		{
			Instance = this;
			layerUIs = new List<MapEditorLayerUI>();
			// Needs MapEditor.Instance to exist already, since Init is hooked to its
			// map-initialized event.
			MapEditor.Instance.OnMapInitialized += Init;
			MapTypeDropdown.options.Clear();
			// Enum.GetNames lists names by underlying value, so index i matches value i only when
			// the enum values run 0, 1, 2 and so on; the Get and Set methods below depend on that.
			foreach (string t in Enum.GetNames(typeof(MapMeta.MapType)))
			{
				MapTypeDropdown.options.Add(new TMP_Dropdown.OptionData(t));
			}

			BiomeDropdown.options.Clear();
			foreach (string t in Enum.GetNames(typeof(Biome.Type)))
			{
				BiomeDropdown.options.Add(new TMP_Dropdown.OptionData(t));
			}
			
			RarityDropdown.options.Clear();
			foreach (string t in Enum.GetNames(typeof(MapMeta.Rarity)))
			{
				RarityDropdown.options.Add(new TMP_Dropdown.OptionData(t));
			}
			
			// The overview starts collapsed, showing only its open button.
			TileOverview.GetComponent<Animator>().Play("MapEditorToolsClose");
			TileOverview.transform.Find("ButtonOpen").gameObject.SetActive(true);
			TileOverview.transform.Find("ButtonClose").gameObject.SetActive(false);
		}

		public void ShowTilePalette()
		{
			TilePalette.gameObject.SetActive(true);
		}
		
		public void HideTilePalette()
		{
			TilePalette.gameObject.SetActive(false);
		}

		void Init()
		{
			// Rows are created from the top layer down, so the top layer comes first in the
			// hierarchy. With 3 layers the list is [2,1,0], and the reverse below makes it
			// [0,1,2], so layerUIs[i] belongs to layer i.
			for (int i = MapEditor.Instance.map.Layers.Count - 1; i >= 0; i--)
			{
				MapEditorLayerUI ui = Instantiate(LayerUIPrefab, LayerHirachyParent).GetComponent<MapEditorLayerUI>();
				ui.SetLayer(i);
				layerUIs.Add(ui);
			}

			layerUIs.Reverse();
			layerUIs[0].SelectLayerAction();
			// Selecting layer 0 and a stone floor tile gives the editor a starting state.
			MapEditorPlayer.Instance.SetCurrentTile(MapEditor.Instance.tileCatalog.GetAssetOfType(TileType.StoneFloor));
		}

		public void NotifySelectedLayerChanged(int newLayer)
		{
			// Selecting the same layer again does nothing; otherwise only the previous row's
			// background is reset.
			if (newLayer != selectedLayer)
			{
				layerUIs[selectedLayer].ResetBackgroundColor();
				selectedLayer = newLayer;
			}
		}

		void OnDestroy()
		{
			MapEditor.Instance.OnMapInitialized -= Init;
		}

		public void UpdateEnteredMapName()
		{
			CurrentEnteredMapName = MapNameField.text;
		}

		public Biome.Type GetSelectedBiome()
		{
			// The index passes through byte before the enum cast.
			return (Biome.Type) (byte) BiomeDropdown.value;
		}

		public MapMeta.MapType GetSelectedMapType()
		{
			return (MapMeta.MapType) (byte) MapTypeDropdown.value;
		}

		public MapMeta.Rarity GetSelectedRarity()
		{
			return (MapMeta.Rarity) (byte) RarityDropdown.value;
		}

		public void SetSelectedBiome(Biome.Type biome)
		{
			// Sets the shown option without invoking the dropdown's change listeners.
			BiomeDropdown.SetValueWithoutNotify((byte) biome);
		}
		
		public void SetSelectedRarity(MapMeta.Rarity rarity)
		{
			RarityDropdown.SetValueWithoutNotify((byte) rarity);
		}
		
		public void SetSelectedMapType(MapMeta.MapType type)
		{
			MapTypeDropdown.SetValueWithoutNotify((byte) type);
		}
	}
}
