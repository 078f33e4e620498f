/*
 * Drives a dropped item in the world: its sprite, stack count label, spawn jump and idle hover.
 * Setup links the object to its SerializedItem, and Update plays the jump while jumpAnimate is
 * set. When the jump ends, OnJumpDone writes the resting position and World state back into the
 * item data and switches to the hover. Subclasses hook in through OnCollectPossible, CheckTileOn
 * and Kill.
 */
using Glade;
using Glade.Weapons;
using TMPro;
using UnityEngine;

namespace Glade.Items
{
    public abstract class ItemWorld : MonoBehaviour
    {
        public int count = 1;

        public ItemAsset collectableAsset { get; private set; }
        public Collider2D collider { get; set; }
        public SerializedItem serializedItem { get; private set; }

        public Transform countBox;
        public TextMeshPro countText;
        public Transform image;
        public float hoverSpeed = 1f;
        public float hoverMax = 1f;
        protected SpriteRenderer spriteRenderer;

        protected Vector3 startPos;
        protected Vector3 startSize;

        [Header("Idle Animation Settings")]
        protected float idleStartTime;
        public bool idleAnimate = false;

        // added, as some items like machines are always lightning and should be offset a bit to the bottom
        public float offsetY = 0;

        [Header("Spawn Animation Settings")]
        public bool jumpAnimate = true;

        public Vector3 jumpDirection;
        public float minJumpDistance = 0.3f;
        public float maxJumpDistance = 1.2f;
        public float jumpHeight = 1f;
        public float jumpDuration = 0.3f;

        public AnimationCurve jumpHeightCurve;
        public AnimationCurve xSqueezeCurve;
        public AnimationCurve ySqueezeCurve;
        public AnimationCurve speedSlowCurve;

        protected float jumpProgress = 0;
        protected float jumpTimePassed = 0f;
        protected bool collectable = false;

        protected virtual void Awake()
        {
            // Requires a child named Sprite that has a SpriteRenderer; Setup writes the item's
            // sprite into it.
            spriteRenderer = transform.Find("Sprite").GetComponent<SpriteRenderer>();

            return;
        }

        /// <summary>
        /// sets up the given ItemWorld instance with an random direction and serializedItem
        /// 
        /// serializedItem will have this ItemWorld instance assigned so that this class has a reference
        /// </summary>
        public virtual void Setup(ItemAsset item, SerializedItem serializedItem)
        {
            // Assigned first because OnJumpDone, called just below for items already at rest,
            // reads serializedItem's data and chunk.
            this.serializedItem = serializedItem;
            if (serializedItem.itemData.state == ItemData.State.WorldAppear)
            {
                jumpDirection = serializedItem.itemData.direction;
                jumpAnimate = true;
            }

            // Items saved in the World state skip the jump and start hovering at once.
            if (serializedItem.itemData.state == ItemData.State.World)
            {
                jumpAnimate = false;
                OnJumpDone();
            }

			serializedItem.itemWorld = this;
			Setup(item, serializedItem.itemData.count);
		}

		public void Setup(ItemAsset item, int count)
		{
			collectableAsset = item;
			spriteRenderer.sprite = item.sprite;
			this.count = count;

			// The count label shows only for stacks above one; otherwise the whole box is hidden.
			if (count > 1)
			{
				countText.SetText(count.ToString());
			}
			else
				countBox.gameObject.SetActive(false);
		}

		protected void Start()
        {
            startPos = transform.position;
            startSize = transform.localScale;
        }

        protected virtual void Update()
        {
            if (jumpAnimate)
                Bounce();

            if (idleAnimate)
                Idle();
        }

        protected virtual void Bounce()
        {
            // The angle runs from 2π to 6π, two full sine cycles. Before the curve is applied, the
            // height swings between 0 and twice jumpHeight; for example, progress 0.125 gives an
            // angle of 2.5π and a height of 2 × jumpHeight.
            float jump = 2 * Mathf.PI + Mathf.PI * 4f * jumpProgress;

            Vector3 posOffset = jumpDirection * jumpProgress * speedSlowCurve.Evaluate(jumpProgress);
            transform.position = startPos + posOffset;

            float height = (jumpHeight + Mathf.Sin(jump) * jumpHeight)*jumpHeightCurve.Evaluate(jumpProgress);
            Vector3 heightOffset = new Vector3(0, 0, height);

            // Height is applied as a negative z offset on the image child, while the root moves
            // along jumpDirection.
            image.localPosition = -heightOffset;

            transform.localScale = new Vector3(startSize.x * xSqueezeCurve.Evaluate(jumpProgress), startSize.y * ySqueezeCurve.Evaluate(jumpProgress), 1);

            // Progress is updated after the pose is drawn, so each frame shows the previous
            // frame's progress. With jumpDuration 0.3, progress passes 0.8 just after 0.24
            // seconds, and the item becomes collectable.
            jumpProgress = jumpTimePassed / jumpDuration;
            jumpTimePassed += Time.deltaTime;

            if (!collectable && jumpProgress > 0.8f)
                OnCollectPossible();

            if (jumpProgress >= 1f)
            {
                OnJumpDone();
                CheckTileOn();
            }
        }

        protected virtual void OnJumpDone()
        {
            idleAnimate = true;
            jumpAnimate = false;
            startPos = transform.position;
            // Stores the rest position relative to the chunk container. The World state makes any
            // later Setup skip the jump.
            serializedItem.itemData.relativePosition = startPos - serializedItem.chunk.container.position;
            serializedItem.itemData.state = ItemData.State.World;
            startSize = transform.localScale;
            idleStartTime = Time.time;
        }

        protected virtual void OnCollectPossible()
        {
            collectable = true;
        }

        protected virtual void CheckTileOn()
        {
            return;
        }

        protected virtual void Idle()
        {
            // Hover height is hoverMax + sin(angle) × hoverMax, which ranges from 0 to twice
            // hoverMax. With hoverSpeed 1, the angle at idleStartTime is 1.5π, so the hover begins
            // at height 0.
            Vector3 idlePos = new Vector3(0f, hoverMax + Mathf.Sin(Mathf.PI * 1.5f + idleStartTime - Time.time * hoverSpeed) * hoverMax, 0f);
            idlePos = image.localRotation * idlePos;

            idlePos.y += offsetY;

            image.localPosition = idlePos;
        }

        public void Destroy()
        {
            Destroy(this.gameObject);
        }

        public virtual void Kill()
        {
            // Clears the link to the serialized item before the GameObject is destroyed.
            serializedItem = null;
            Destroy();
        }
    }
}
