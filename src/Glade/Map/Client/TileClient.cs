/*
 * Client tile that adds hit feedback to damage and keeps the chunk's edge mask in step when the
 * tile is killed.
 */
using Neo;
using UnityEngine;
using Glade.Actors;
using Glade.Cameras;
using Glade.Client;
using Glade.Items;
using Glade.Map;
using Glade.Placeables;

namespace Glade.Map.Client {
	public class TileClient : Tile {
		public TileClient(int x, int y, int z, Chunk chunk) : base(x,y,z,chunk) { }

		/// <summary>
		/// Builds a tile from an asset alone, with fresh TileData and no position or chunk set
		/// here.
		/// </summary>
		public TileClient(TileAsset asset) {
			tileData 	 = new Neo.Packets.TileData();
			SetAsset(asset);
		}

		public TileClient(Neo.Packets.TileData tileData) {
			this.tileData = tileData;
		}


		public override void DamageApply(int damage, Actor actor, bool forceDestructable = false) {
			base.DamageApply(damage, actor, forceDestructable);
			if (!tileAsset.destructable && !forceDestructable) {
				return;
			}

			// Shake shrinks as damage grows relative to health and is capped at 0.05: health 100
			// with damage 50 gives 0.1, clamped to 0.05; health 10 with damage 50 gives 0.01.
			float amt = Mathf.Clamp((float) tileAsset.health / damage * 0.05f, 0f, 0.05f);
			if (actor == GameManager.Instance.player) {
				ScreenShake.Instance.Shake(ScreenShake.Type.Linear, new Vector2(1f, 1f) * amt, 0.1f);
			}

			if (tileAsset.sfxHit) {
				tileAsset.sfxHit.PlayOneShot(gameObject);
			}
		}

		public override GameObject Render() {
			return base.Render();
		}



		public override void Kill() {
			base.Kill();
			// Pairs with RegisterTile in ChunkClient.SetTileAt.
			chunk.edgeMask[x,y].UnRegisterTile(this);
		}

		public override void Destroy() {
			base.Destroy();
		}

	}
}
