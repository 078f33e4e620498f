/*
 * Handles how a world item looks and sounds on the client. After the shared setup, items in the
 * WorldAppear state play a spawn sound. On Kill, a drowned item plays a splash. A collected item
 * plays a pickup effect and sound, plus a trail toward the collecting player. The shared kill runs
 * after these effects.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Glade.Items.Client
{
    public class ItemWorldClient : ItemWorld
    {

        public override void Setup(ItemAsset item, SerializedItem serializedItem)
        {
            base.Setup(item, serializedItem);

            if (serializedItem.itemData.state == ItemData.State.WorldAppear)
            {
                float deltaDifferenceInPitch = 0.2f;
                // Pitch is 1.1 minus up to 0.2, so it varies between 0.9 and 1.1 per spawn.
                Audio.AudioManager.Instance.PlaySoundByNameQueue("item spawn", transform.position, 25f, 1.1f - Random.value * deltaDifferenceInPitch);
            }
        }

        private void PlayCollectedFX()
        {
            Vector3 position = transform.position + new Vector3(0.5f, 0f, 0f);
            GameObject trailFX = GameObject.Instantiate(Resources.Load("FX/Collect") as GameObject, position, Quaternion.identity);
            float deltaDifferenceInPitch = 0.05f;
            // Pitch here stays between 1.05 and 1.1, and the effect object is destroyed after one
            // second.
            Audio.AudioManager.Instance.PlaySoundByNameQueue("item pickup", transform.position, 25f, 1.1f - Random.value * deltaDifferenceInPitch);

            Destroy(trailFX, 1f);
        }

        private void PlayTrailFX(Transform target)
        {
            Vector3 position = transform.position + new Vector3(0.5f, 0f, 0f);
            GameObject trailFX = GameObject.Instantiate(Resources.Load("FX/ItemTrail2") as GameObject, position, Quaternion.identity);
            ItemTrail itemTrail = trailFX.GetComponent<ItemTrail>();
            // The trail gets the player's transform to move toward and, like the pickup effect, is
            // destroyed after one second.
            itemTrail.SetTarget(target);

            Destroy(trailFX, 1f);
        }

        public override void Kill()
        {
            if (serializedItem.itemData.killReason == ItemData.KillReason.WaterDrown)
            {
                Instantiate(Resources.Load("FX/WaterSplashParticle"), transform.position + new Vector3(0.5f, 0f, -0.85f), Quaternion.identity);
                Audio.AudioManager.Instance.PlaySoundByName("splash", transform.position, 25f, 1f);
            }
            else if (serializedItem.itemData.killReason == ItemData.KillReason.Collected)
            {
                PlayCollectedFX();

                // Play trail to player on pickup
                Actors.Client.NetPlayer netPlayer = Glade.Client.GameManager.Instance.GetPlayerById(serializedItem.itemData.ActorId);
                // The collector is looked up by the ActorId in the item data; if no player
                // matches, only the trail is skipped.
                if (netPlayer != null)
                {
                    PlayTrailFX(netPlayer.transform);
                }
                else
                {
                    Debug.LogWarning("Player is Null");
                }
            }


            // The base kill runs last, after the effects have read this item's position.
            base.Kill();
        }
    }
}
