/*
 * Holds the client's loaded chunks under one "Map" scene object, unpacks incoming chunk packets,
 * and passes placement-mode changes to chunks that have finished rendering; chunks still rendering
 * pick the mode up themselves when they finish.
 */
using Neo;
using UnityEngine;
using System.Collections.Generic;
using Glade.Actors;
using Glade.Client;
using Glade.Items;
using Glade.Map;

namespace Glade.Map.Client {
	public class MapDataClient : MapData {
		public int RenderCountBeforeFinishedLoadIsSentToServer = 10;


		public MapDataClient(int seed) {
			this.seed = seed;
			LightSources = new List<Tile>();
			chunks = new List<Chunk>();
			container = new GameObject("Map").GetComponent<Transform>();
			placementGridPlane 	= Resources.Load<GameObject>("Tiles/ChunkGridOverlay");
			placementBlockQuad 	= Resources.Load<GameObject>("Tiles/BlockingTile");
			
			edgeDetectionHelper = new EdgeDetectionHelper();
		}


		public ChunkClient UnpackChunk(Neo.Packets.ChunkData serializedChunk) {
			ChunkClient newChunk = new ChunkClient(serializedChunk, this);
			chunks.Add(newChunk);
			// Subscribed before rendering starts so MapManager counts the chunk and draws it onto
			// the minimap once it finishes; the chunk's own handlers, added in its constructor,
			// run before these.
			newChunk.OnRenderFinish += MapManager.Instance.ChunkLoaded;
			newChunk.OnRenderFinish += MapManager.Instance.AddChunkToMap;
			// false keeps the chunk's local transform instead of preserving its world position.
			newChunk.RenderInCoroutine().SetParent(container, false);

			return newChunk;
		}

		public void EnterPlacementMode(TileAsset tileAsset) {
			foreach(var chunk in chunks) {
				// The cast assumes every entry is a ChunkClient.
				ChunkClient c = chunk as ChunkClient;
				if(c.finishedRendering) {
					c.EnterPlacementMode(tileAsset);
				}
			}
		}

		public void ExitPlacementMode() {
			foreach(var chunk in chunks) {
				ChunkClient c = chunk as ChunkClient;
				if(c.finishedRendering) {
					c.ExitPlacementMode();
				}
			}
		}
	}
}
