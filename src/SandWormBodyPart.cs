/*
 * Moves a chain of sand worm segments. The master segment is positioned by other code, and the
 * others trail the segment named in followTransform. A follower samples its leader's position on a
 * timer and eases toward it each frame while holding a spacing gap. Show and Hide give a follower
 * a surfacing or burrowing point. The follower travels there and only then switches its sprite,
 * particles and damage trigger. The master switches its sprite and shadow at once.
 */
using UnityEngine;
using UnityEngine.Events;

public class SandWormBodyPart : MonoBehaviour
{
	private void Awake()
	{
		this.spriteRenderer = base.GetComponent<SpriteRenderer>();
	}

	/// <summary>
	/// Stores the point and raises OnAppear before any master check, so followers hear it too. Hide
	/// works the same way with the opposite effects.
	/// </summary>
	public void Show(Vector2 pos)
	{
		this.showPoint = pos;
		this.willShow = true;
		this.OnAppear?.Invoke(pos);
		if (this.master)
		{
			this.spriteRenderer.enabled = true;
			if (this.playFX)
			{
				this.shadowGameObject.SetActive(true);
				this.burrowParticle.SetActive(false);
			}
		}
	}

	public void Hide(Vector2 pos)
	{
		this.hidePoint = pos;
		this.willHide = true;
		this.OnDisappear?.Invoke(pos);
		if (this.master)
		{
			this.spriteRenderer.enabled = false;
			if (this.playFX)
			{
				this.shadowGameObject.SetActive(false);
				this.burrowParticle.SetActive(true);
			}
		}
	}

	private void Start()
	{
		if (!this.master)
		{
			base.InvokeRepeating("CacheFollowTransformPosition", 0f, this.distance);
			// Each follower re-raises its own events from Show and Hide, so a surface or burrow on
			// the master travels down the whole chain. A non-master needs followTransform set
			// before Start.
			this.followTransform.OnAppear += this.Show;
			this.followTransform.OnDisappear += this.Hide;
		}
		// Every part starts facing Right, so directionSprites must hold at least two sprites here.
		// lastPos is seeded from the scene position because Update builds each move from it.
		this.SetDirection(SandWormBodyPart.JumpingDirection.Right);
		this.lastPos = base.transform.position;
	}

	public void SetDirection(SandWormBodyPart.JumpingDirection direction)
	{
		// directionSprites must follow the enum order, eight entries in all. Up, UpRight and
		// LeftUp use bodyPartIndex as the sorting order, and every other direction uses
		// totalBodyParts minus bodyPartIndex. With 5 parts, part 1 sorts at 1 facing Up but at 4
		// facing Right.
		this.spriteRenderer.sprite = this.directionSprites[(int)direction];
		switch (direction)
		{
		default:
			if (direction != SandWormBodyPart.JumpingDirection.LeftUp)
			{
				this.spriteRenderer.sortingOrder = (this.bodyPartIndex - this.totalBodyParts) * -1;
				return;
			}
			break;
		case SandWormBodyPart.JumpingDirection.Up:
		case SandWormBodyPart.JumpingDirection.UpRight:
			break;
		}
		this.spriteRenderer.sortingOrder = this.bodyPartIndex;
	}

	public void CacheFollowTransformPosition()
	{
		// Runs every distance seconds, so followers chase a leader position that lags by up to
		// that interval.
		this.target = this.followTransform.transform.position + this.offset;
	}

	private void Update()
	{
		Transform transform = base.transform;
		Vector3 newPosition = transform.position;
		if (!this.master)
		{
			if (!this.willHide && !this.willShow)
			{
				float gap = Vector3.Distance(this.target, this.lastPos);
				// The step scales with how far the gap exceeds distance. With speed 2, dt 0.02,
				// gap 3 and distance 1, the part moves 0.08 toward target. A gap below distance
				// gives a negative factor, so the part backs away.
				newPosition = this.lastPos + (this.target - this.lastPos).normalized * (this.speed * Time.deltaTime) * (gap - this.distance);
			}
			else if (this.willShow)
			{
				Vector3 showTarget = new Vector3(this.showPoint.x, this.showPoint.y, this.lastPos.z) + this.offset;
				float showGap = Vector3.Distance(showTarget, this.lastPos);
				// Each step covers speed times dt of the remaining gap, so the part slows as it
				// nears the point. The current z is kept.
				newPosition = this.lastPos + (showTarget - this.lastPos).normalized * (this.speed * Time.deltaTime) * showGap;
			}
			else if (this.willHide)
			{
				Vector3 hideTarget = new Vector3(this.hidePoint.x, this.hidePoint.y, this.lastPos.z) + this.offset;
				float hideGap = Vector3.Distance(hideTarget, this.lastPos);
				newPosition = this.lastPos + (hideTarget - this.lastPos).normalized * (this.speed * Time.deltaTime) * hideGap;
			}
			transform.position = newPosition;
			this.lastPos = newPosition;
			// Arrival is tested in 2D within 0.1 units. Until then the sprite and trigger keep
			// their old state.
			if (this.willHide && Vector2.Distance(newPosition, this.hidePoint) < 0.1f)
			{
				this.willHide = false;
				this.spriteRenderer.enabled = false;
				if (this.playFX)
				{
					this.burrowParticle.SetActive(true);
					this.burrowedParticle.SetActive(true);
					this.damagableTrigger.enabled = false;
					return;
				}
				this.damagableTrigger.enabled = false;
				return;
			}
			else if (this.willShow && Vector2.Distance(newPosition, this.showPoint) < 0.1f)
			{
				this.willShow = false;
				this.spriteRenderer.enabled = true;
				if (this.playFX)
				{
					this.burrowParticle.SetActive(false);
					this.burrowedParticle.SetActive(false);
					this.damagableTrigger.enabled = true;
					return;
				}
				this.damagableTrigger.enabled = true;
			}
		}
	}

	[Header("SharedSettings")]
	public float distance;

	public float speed;

	public SandWormBodyPart followTransform;

	public bool master;

	private Vector3 target;

	private Vector3 offset;

	public UnityAction<Vector2> OnAppear;

	public UnityAction<Vector2> OnDisappear;

	/// <summary>
	/// The follower's position from the previous frame. Update overwrites any outside change to the
	/// transform with a position built from this value.
	/// </summary>
	private Vector3 lastPos;

	private Vector2 hidePoint;

	private Vector2 showPoint;

	private bool willShow;

	private bool willHide;

	[Header("Should be false on server")]
	public bool playFX;

	[Header("ServerOnlySettings")]
	public Collider2D damagableTrigger;

	[Header("ClientOnlySettings")]
	public Sprite[] directionSprites;

	private SpriteRenderer spriteRenderer;

	public GameObject burrowParticle;

	public GameObject burrowedParticle;

	public GameObject shadowGameObject;

	public int totalBodyParts;

	public int bodyPartIndex;

	public enum JumpingDirection
	{
		Up,
		Right,
		Down,
		Left,
		UpRight,
		RightDown,
		DownLeft,
		LeftUp
	}
}
