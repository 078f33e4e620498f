/*
 * A floating damage number that pops in at double scale and shrinks to normal size. It drifts
 * sideways at a random speed and rises on a decaying upward speed, then falls. SetValue fills both
 * texts and schedules destruction after expireTime. A value of zero shows a red X that moves
 * straight up.
 */
using UnityEngine;
using TMPro;

namespace Glade.UI {
    public class DamageIndicator : MonoBehaviour {
        public TMP_Text text;
        public TMP_Text shadow;
        public float expireTime = 1f;
        Vector2 vec = Vector2.zero;
        public float mag = 1f;
        public float fac = .02f;
        public float scale = 2f;
        public float scaleSpeed = 1f;
        private float spawnTime;

        private Vector3 position;

        void Awake() {
            // Update writes this field back to the transform every frame, so moving the object
            // from outside after Awake is overwritten.
            position = transform.position;
            vec.x = Random.Range(-1.5f, 1.5f);
            vec.y = Random.Range(10f, 15f);
        }

        public void SetValue(int value) {
            var valueText = value.ToString();
            if (value==0){
                text.text = "<color=red>X</color>";
                shadow.text = "X";
                vec.x = 0f;
            } else {
                text.text = valueText;
                shadow.text = valueText;
            }
            Destroy(gameObject, expireTime);
        }

        void Update() {
            if (scale > 1) {
                scale -= scaleSpeed * Time.deltaTime;
                if (scale<1f){
                    scale = 1f;
                }
                transform.localScale = Vector3.one * scale;
            }
            position.x += vec.x * Time.deltaTime;
            position.y += vec.y * mag * Time.deltaTime;
            mag -= fac * Time.deltaTime;
            // vec.y loses mag each frame, not per second. For example, starting at vec.y 12 and
            // mag 1, it reaches zero after about 12 frames, then turns negative and the number
            // falls.
            vec.y -= mag;
            transform.position = position;
        }
    }
}
