/*
 * Builds the client-side view of one map chunk from a server ChunkData packet and keeps its
 * placement overlay and edge masks in step with tile edits. The constructor fills tiles and masks
 * and hooks three handlers onto OnRenderFinish, which run in subscription order once rendering
 * ends: grid and blocker parent are created, placement mode is re-entered if MapManager has it on,
 * then edge-mask overlap tasks are gathered. Tile set and destroy calls notify MapManager and,
 * while placement mode is on, rebuild the blocking quads.
 */
using Neo;
using UnityEngine;
using System.Collections.Generic;
using Glade;
using Glade.Actors;
using Glade.Actors.Client;
using Glade.Cameras;
using Glade.Client;
using Glade.Items;
using Glade.Map;
using Glade.Placeables;
using UnityEngine.SceneManagement;

namespace Glade.Map.Client {
	public class ChunkClient : Chunk {

		public ChunkClient(Neo.Packets.ChunkData chunkData, MapDataClient map) {
			x = chunkData.x;
			y = chunkData.y;
			this.map = map;
			this.biome = chunkData.biome;
			droppedItems = new List<SerializedItem>();
			// The packet produces the tiles with this chunk as owner; the masks below hold one
			// cell per x,y column rather than per layer.
			tiles = chunkData.getTiles(this);
			blockingMask	= new BlockingMaskTile[width,height];
			edgeMask 		= new EdgeMaskTile[width,height];
			wallMask		= new WallMaskTile[width,height];
			Init();
			
			overlapTasks = new List<ChunkOverlapTask>();
			// Subscribes to the map-wide event, so every later chunk's data-ready signal reaches
			// this chunk too; Chunk.Destroy removes this handler again.
			map.OnChunkDataReady += QueueOverlapTask;
			// SetupPlacement must stay ahead of CheckPlacementMode, because EnterPlacementMode
			// activates PlacementGridPlane and blockerParent, which only exist once SetupPlacement
			// has run.
			OnRenderFinish += SetupPlacement;
			OnRenderFinish += CheckPlacementMode;
			OnRenderFinish += SetupOverlayTasks;
			InitItems(chunkData.itemDataList);
		}

		
		void CheckPlacementMode(Chunk chunk) {
			if(MapManager.Instance.PlacementMode) {
				EnterPlacementMode(MapManager.Instance.PlacementModeTileAsset);
			}
		}

		void SetupOverlayTasks(Chunk chunk) {
			// Every column's edge mask is asked for an overlap task; cells that return null add
			// nothing.
			for(int x = 0; x < width; x++) {
				for(int y = 0; y < height; y++) {
					ChunkOverlapTask task = edgeMask[x,y].trySetupAffectedTiles();
					if(task != null) {
						overlapTasks.Add(task);
					}
				}
			}
		}

		public override Tile CreateTile(int x, int y, int z) {
			Tile newTile = new TileClient(x, y, z, this);
			// The tile array is indexed z first, then y, then x.
			tiles[z,y,x] = newTile;	// Add the new tile to the tile data
			return newTile;
		}
		#region PLACEMENT

		public virtual void SetupPlacement(Chunk chunk) {
			PlacementGridPlane = GameObject.Instantiate(map.placementGridPlane, container);
			// The zero y scale flattens the grid; it stays hidden until EnterPlacementMode turns
			// it on.
			PlacementGridPlane.transform.localPosition = new Vector3(5.0f,5.0f,0.99f);
			PlacementGridPlane.transform.localScale = new Vector3(1,0,1);
			PlacementGridPlane.SetActive(false);
			blockerParent = new GameObject("blocker Parent").transform;
			blockerParent.SetParent(container);
		}

		public void UpdateBlockers(TileAsset asset) {
			// A null asset leaves the current blockers untouched rather than clearing them.
			if(asset == null) {
				return;
			}
			// All quads hang under one parent, so destroying it discards the whole previous set
			// before the rebuild.
			if(blockerParent != null) {
				GameObject.Destroy(blockerParent.gameObject);
			}
			blockerParent = new GameObject("blocker Parent").transform;
			blockerParent.SetParent(container);

			for(int x = 0; x < width; x++) {
				for(int y = 0; y < height; y++) {
					if(IsBlockedXY(y,x,asset)) {
						GameObject newQuad = GameObject.Instantiate(map.placementBlockQuad, container);
						// The half-unit offset centres the quad in its cell; reparenting ties its
						// lifetime to blockerParent.
						newQuad.transform.localPosition = new Vector3(y+0.5f,x+0.5f,0.99f);
						newQuad.transform.SetParent(blockerParent);
					}
				}
			}
						
		}

		public void EnterPlacementMode(TileAsset tileAsset) {
			// Needs SetupPlacement to have run first, or blockerParent and PlacementGridPlane are
			// null.
			UpdateBlockers(tileAsset);
			blockerParent.gameObject.SetActive(true);
			PlacementGridPlane.SetActive(true);
			placementMode = true;
		}

		public void ExitPlacementMode() {
			blockerParent.gameObject.SetActive(false);
			PlacementGridPlane.SetActive(false);
			placementMode = false;
		}
		#endregion

		protected override GameObject GetItemPrefab() {
			return PrefabManager.GetPrefabByType(PrefabManager.PrefabType.ItemWorld);
		}


		public override Tile SetTileAt(int x, int y, int z, TileAsset tileAsset, TileRotation tileRotation) {
			Tile newTile = base.SetTileAt(x,y,z,tileAsset,tileRotation);
			MapManager.Instance.NotifyChunkChanged(); // notify MapManager that the map changed
			if (MapManager.Instance.PlacementMode) {
				UpdateBlockers(tileAsset);
			}

			// Registers the new tile with this column's edge mask; TileClient.Kill undoes this
			// with UnRegisterTile.
			edgeMask[x,y].RegisterTile(newTile, true);
			return newTile;
		}

		public override void DestroyTileAt(int x, int y, int z) {
			base.DestroyTileAt(x,y,z);
			MapManager.Instance.NotifyChunkChanged(); // notify MapManager that the map changed
			if(MapManager.Instance.PlacementMode) {
				UpdateBlockers(MapManager.Instance.PlacementModeTileAsset);
			}
		}

		public override void Destroy() {
			base.Destroy();
			// If rendering never finished, the three OnRenderFinish handlers are removed so the
			// event no longer calls them on this chunk.
			if(!finishedRendering) {
				Debug.LogWarning("Chunk " + x + ", " + y +" has not finished rendering. Removing callbacks.");
				OnRenderFinish -= SetupPlacement;
				OnRenderFinish -= CheckPlacementMode;
				OnRenderFinish -= SetupOverlayTasks;
			}
			// Only border cells of the edge mask are destroyed; corner cells are reached by both
			// loops, so their Destroy runs twice.
			for(int i = 0; i < width; i++) {
				edgeMask[i,0].Destroy();
				edgeMask[i,height - 1].Destroy();
			}
			for(int j = 0; j < height; j++) {
				edgeMask[0,j].Destroy();
				edgeMask[width - 1,j].Destroy();
			}
		}
	}
}
