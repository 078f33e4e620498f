/*
 * Throws a boomerang projectile on both client and server. Each action path spawns the Boomerang
 * prefab in front of the owner and points it along the aim. It then passes the boomerang the
 * clicked position as its turning point, along with this asset, and marks the owner busy for
 * BusyTime. The static lastBoomerangCaught flag stops a player from throwing again until something
 * sets it back to true, and OnEquip reads the same flag.
 */
using UnityEngine;
using Glade.Actors;
using Glade.Actors.Client;
using Glade.Projectiles;
using Glade.Weapons;

namespace Glade.Items
{
	public class BoomerangItemAsset : WeaponItemAsset
	{
		/// <summary>
		/// Static, so this one flag covers every boomerang asset and every player in the process.
		/// Each player throw here clears it, and nothing in this class sets it back.
		/// </summary>
		public static bool lastBoomerangCaught = true;

        [Tooltip("This is the minimum waiting time between 2 boomerang throws, no matter when the boomerang bounced back. if a boomerang exceeds this while flying, no busy state will be set upon catching")]
        public float BusyTime = 0.2f;

		public override bool OnAction(Actor owner, Vector2 aimVector, Vector3 position)
		{
			bool isPlayer = owner is Player;

            if (isPlayer && !lastBoomerangCaught)
				return false;

            // Spawns half a unit along the normalized aim and 0.25 up from the owner, at a fixed
            // depth of 0.9.
            Vector3 projPos = owner.Position + (aimVector.normalized * 0.5f) + new Vector2(0.0f, 0.25f);
            projPos.z = 0.9f;

            if (projectileAsset == null)
            {
				Debug.LogWarning("No ProjectileAsset set in ItemAction::OnAction");
				return false;
            }

            // The flag is cleared only after the projectile asset check passes, so a throw that
            // fails for lack of an asset does not block the next one.
            if(isPlayer)
            {
				lastBoomerangCaught = false;
			}
            GameObject go = Instantiate(projectileAsset.prefab, projPos, Quaternion.identity);
			go.transform.rotation = Quaternion.FromToRotation(Vector3.up, aimVector);
			Boomerang projectile = go.GetComponent<Boomerang>();
			projectile.SetAsset(projectileAsset);
			projectile.SetOwner(owner);
			projectile.SetTurningPoint(position);
            projectile.SetItemAsset(this);
            projectile.isPlayerProjectile = isPlayer;

            if (projectileAsset.sfx != null)
            {
                projectileAsset.sfx.PlayOneShot(go);
            }

			owner.SetBusy(BusyTime);

			return true;
		}

		public override void OnActionServer(Actor owner, Vector2 aimVector, Vector3 position)
		{
            Vector3 projPos = owner.Position + (aimVector.normalized * 0.5f) + new Vector2(0.0f, 0.25f);

            if (projectileAsset == null)
            {
                Debug.LogWarning("No ProjectileAsset set in ItemAction::OnAction");
                return;
            }

			GameObject go = Instantiate(projectileAsset.prefab, projPos, Quaternion.identity);
			go.transform.rotation = Quaternion.FromToRotation(Vector3.up, aimVector);
			Boomerang projectile = go.GetComponent<Boomerang>();
			projectile.SetAsset(projectileAsset);
			projectile.SetOwner(owner);
			projectile.SetTurningPoint(position);
            projectile.SetItemAsset(this);

            owner.SetBusy(BusyTime);
		}

		public override void OnEquip(Actor owner)
		{
			// The delay is reset only when no boomerang is out and the owner is not already busy.
			if(lastBoomerangCaught && !owner.HasState(Actor.State.Busy))
			{
				(owner as Glade.Actors.Client.NetPlayer).ResetDelay();
			}
		}
	}
}
