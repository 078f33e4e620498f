/*
 * Shared base for every in-game creature and player. It owns movement, knockback, health, the
 * equipped weapon and armor, inventories, and a bit-flag state set that gates what the actor may
 * do. Each physics step, FixedUpdate asks IsActionAllowed whether to run Move or, during
 * knockback, KnockBackMove; both write through the Rigidbody2D and cache the result in position.
 * State changes go through AddState and RemoveState, which toggle the model and collider as side
 * effects, and SetState syncs a whole flag set through them. Equipping armor updates ArmorSet and
 * stats, then UpdateSpriteSheet composites the layered sheets into one texture.
 */
using Glade.Actors;
using Glade.Actors.Client;
using Neo;
using Glade.Items;
using System;
using System.Collections;
using System.Collections.Generic;
using Glade.Items.Armor;
using Glade.Map.Server;
using Glade.Map;
using Glade.UI;
using UnityEngine;
using UnityEngine.Rendering;

namespace Glade.Actors
{
    public abstract class Actor : MonoBehaviour, IDamageable, IBuffable
    {
        /// <summary>
        /// Each faction takes its own bit, so values can be or-ed together into a mask.
        /// </summary>
        public enum Faction {WildLife = 0b_0001, EvilCreature = 0b_0010, Player = 0b_0100, Neutral = 0b_1000,} 
        public string guid { get; protected set; }
        public string displayName;
        public short id { get; protected set; }
        public short prefabId;
        public Faction faction = Faction.EvilCreature;
        
        public Transform model { get; protected set; }
        [Header("References")]
        protected Rigidbody2D rigidBody;
        protected CircleCollider2D collider;

        [Header("Movement")]
        protected Vector2 movementDirection = Vector2.zero;
        public float movementSpeedWalk = 3.5f;
        public float movementSpeedRun = 7;
        protected float movementSpeedCurrent;

        [Header("Health")]
        protected short health;
        public short Health {
           get => health;
           set => health = value;
        }
        public short healthMax;
        public short HealthMax {
           get => healthMax;
        }
        
        [Header("Inventory")] 
        public int hotbarSlots = 10;

        [Header("Weapon")]
        public ItemAsset defaultMainHand;
        protected ItemAsset mainHand;
        /// <summary>
        /// Reads fall back lazily to defaultMainHand whenever nothing is set, so assigning null
        /// through SetMainHand restores the default on the next read.
        /// </summary>
        public ItemAsset MainHand
        {
           get
           {
              if (mainHand == null)
              {
                 mainHand = defaultMainHand;
              }
              return mainHand;
           }
           protected set
           {
              mainHand = value;
           }
        }
        public void SetMainHand(ItemAsset item)
		  {
			  MainHand = item;
		  }
        public void SetMainHand(int inventoryIndex)
        {
           // The index is not range-checked here before the slot is read.
           var slot = inventory.inventorySlots[inventoryIndex];
           SetMainHand(slot);
        }
        public void SetMainHand(InventorySlot inventorySlot)
		  {
			  // An empty slot re-equips the default weapon rather than leaving the hand empty.
			  if (inventorySlot.isEmpty)
			  {
				  SetMainHand(defaultMainHand);
				  return;
			  }

			  SetMainHand(inventorySlot.itemAsset);
		  }

        // Damage handling
        public List<Map.DamageModifier> DamageModifiers {
	        get;
	        set;
        }

        public MaterialTier MaterialTier {
	        get;
	        set;
        }

        [Header("Stats")]
        [SerializeField]
        protected Stats statsDefault;
        public Stats stats;

        // Inventory logic
        public Inventory inventory {
           get;
           set;
        }

        public InventoryEquipment equipmentInventory {
           get;
           set;
        }
        
        public int inventoryIndex { //is the index of selected item
	        get;
	        protected set;
        }
        
        public Action<int> SelectedItemSlotWillChange;
        public Action<int> SelectedItemSlotChanged;
        
        // positioning
        protected Vector2 position;
        public Vector2 Position
        {
           get { return position; }
        }

        public Vector2 PathfindingPosition
        {
           // Offsets the cached position 0.25 units up for pathfinding queries; for example, (3,
           // 2) becomes (3, 2.25).
           get {return position + new Vector2(0, 0.25f);}
        }

        public Vector2 SpawnPoint { get; protected set; }
        public Chunk chunk {
			get;
			protected set;
		}
		public Tile tile { //Position in Chunk I'm standing in
            get;
            protected set;
        }

        /*Slittering */
        [Header("Ice Sliding")]
        public AnimationCurve SlidingDirectionCurve;
        protected bool slittering;
        protected Vector2 slitteringDirection;
        
        /// <summary>
        /// Starts at int.MinValue so the first Move always sees a tile change and runs
        /// OnTileOnChanged.
        /// </summary>
        protected Vector2Int tileOnLast = Vector2Int.one * int.MinValue;
        protected Vector2 positionLast = Vector2.one * float.MinValue;
        protected float movementDistance;

        protected bool slitterControl = true;
        
        protected float busyTimer;
        protected Action OnJumpFinish;
        
        /*Events */
        public Action<IDamageable, short> OnHpChange { get; set; }
		public Action<IDamageable> OnKill {	get; set; }
		public Action<Actor> OnDestroy { get; set; }
		
		/*KnockBack handling*/
	    public Vector2 knockBackTarget;
		protected const float KnockBackSpeed = 15;
		protected float knockBackDuration;
		protected float maxKnockBackDuration = 2f;

		public Action OnKnockBack { get; set; }
		public Action OnEndKnockBack { get; set; }
		
		/*State */
		[Flags, Serializable]
		public enum State : short {
			Loading = 1 << 0,
			NoInput = 1 << 1,
			Stunned = 1 << 2,
			Rooted = 1 << 3,
			Silenced = 1 << 4,
			Hit = 1 << 5,
			NoClip = 1 << 6,
			KnockBack = 1 << 7,
			Attacking = 1 << 8,
			Aggro = 1 << 9,
			Anticipation = 1 << 10,
			Busy = 1 << 11,
			Jumping = 1 << 12,
			Death = 1 << 13
		}

		/// <summary>
		/// Must equal the number of State flags (14, bits 0 to 13), because SetState walks exactly
		/// this many bits.
		/// </summary>
		const int StateLength = 14;
		public State state { get; protected set; }

        protected bool isHit;
		protected float hitTimer;
		protected float hitDuration =.15f;
		
        // Actionable Handling
        [Serializable, Flags]
        public enum ActionType
        {
	        Inventory = 0,
	        Movement = 1,
	        Attack = 2,
	        Spell = 3,
	        Craft = 4,
	        HealthRegen = 5,
	        Jump = 6,
        }

        /// <summary>
        /// True when any bit of the argument is set, so a combined mask matches partially and an
        /// argument of 0 always returns false.
        /// </summary>
        public bool HasState(State state) {
			return ((this.state & state) != 0);
        }

        /// <summary>
        /// Loading and Death block every action type. After that, only Movement, Attack,
        /// HealthRegen and Jump have extra checks, and the remaining types are allowed.
        /// </summary>
        public bool IsActionAllowed(ActionType actionType)
        {
	        if (HasState(State.Loading)) {
				return false;
	        }

	        if (HasState(State.Death)) {
				return false;
	        }
	        switch (actionType)
	        {
		        case ActionType.Movement:
			        if (HasState(State.Busy) || HasState(State.KnockBack)) {
				        return false;
			        }

			        break;
		        case ActionType.Attack:
			        if (HasState(State.Attacking) || HasState(State.Jumping)) {
				        return false;
			        }

			        break;
		        case ActionType.HealthRegen:
			        if (HasState(State.Death) || HasState(State.Loading)) {
				        return false;
			        }
			        break;
		        case ActionType.Jump:
			        if (HasState(State.Attacking) || HasState(State.Busy) || HasState(State.KnockBack)) {
				        return false;
			        }
			        break;
	        }

	        return true;
        }

        /*Sprite Management*/
        [Header("Sprite Management")]
        public Vector2 size = Vector2.one;
        private SwappedTextures textureSwapper;
        public RenderTexture renderTexture;
        public Material renderMaterial;
        public Texture2D characterSpriteSheet;
        public bool fixedSpriteSheet;
        
        /*Default Armor */
        [Header("Default Armor")] 
        public ArmorItemAsset Face;
        public ArmorItemAsset Body;
        public ArmorItemAsset Head;
        protected Dictionary<ArmorSlot, ArmorItemAsset> ArmorSet;


        protected virtual void Awake()
        {
	        rigidBody = GetComponent<Rigidbody2D>();
	        collider = GetComponent<CircleCollider2D>();
			model = transform.Find("Model");
			// Inventories are created only when nothing has assigned them before Awake runs.
			if (inventory == null) {
				inventory = new Inventory(this, 5, 5);
			}
			if (equipmentInventory == null) {
				equipmentInventory = new InventoryEquipment(this, 1, 8); 
			}
			
			movementSpeedCurrent = movementSpeedWalk;
			DamageModifiers = new List<Map.DamageModifier>();
			// Requires a child named Model holding a SwappedTextures component; SetSpriteSheet and
			// UpdateSpriteSheet swap textures through it.
			textureSwapper = model.GetComponentInChildren<SwappedTextures>();
			if (!fixedSpriteSheet)
			{
				// A fresh 256 by 128 point-filtered sheet is built unless fixedSpriteSheet keeps
				// the assigned one. UpdateSpriteSheet copies its composite into this sheet, so
				// renderTexture has to match its size.
				characterSpriteSheet = new Texture2D(256, 128, TextureFormat.RGBA32, false);
				characterSpriteSheet.filterMode = FilterMode.Point;
			}
			// Default stats are added on top of whatever stats holds at this point rather than
			// replacing it.
			stats = stats.Add(statsDefault);

			// Every slot key is seeded with null so that the loop in UpdateSpriteSheet visits all
			// slots and its ArmorSet[ArmorSlot.Head] lookup always finds the key.
			ArmorSet = new Dictionary<ArmorSlot, ArmorItemAsset>();
			ArmorSet[ArmorSlot.NakedChest] = null;
			ArmorSet[ArmorSlot.Chest] = null;
            ArmorSet[ArmorSlot.Face] = null;
            ArmorSet[ArmorSlot.Hair] = null;
            ArmorSet[ArmorSlot.Head] = null;
            ArmorSet[ArmorSlot.Shield] = null;
		}
		
		public virtual void SetSpawnPoint(Vector2 spawnPoint) {
			  SpawnPoint = spawnPoint;
		}
		
		public void SetSpriteSheet()
		{
			textureSwapper.SwapTexture(characterSpriteSheet);
		}
		
		public void UpdateSpriteSheet()
		{
			if (renderTexture == null)
			{
				return;
			}
		 	// Clears the render target to transparent by making it active briefly, then restores
		 	// the previously active target.
		 	RenderTexture saveActiveT = RenderTexture.active;
			RenderTexture.active = renderTexture;
            GL.Clear(true, true, Color.clear);
            RenderTexture.active = saveActiveT;
			// Blits each slot's sheet onto renderTexture through renderMaterial in dictionary
			// enumeration order, each layer drawn over the last. NakedChest and Shield entries
			// yield no texture and are skipped.
			foreach (var x in ArmorSet)
			{
				Texture2D tx = null;
				switch (x.Key)
				{
					case ArmorSlot.Face:
						tx = x.Value.spriteSheet;
						break;
					case ArmorSlot.Chest:
						// An empty Chest slot falls back to the sheet of the item in the
						// equipment's NakedChest slot.
						var naked = (equipmentInventory.GetSlotOfArmorType(ArmorSlot.NakedChest).itemAsset as ArmorItemAsset);
						tx = x.Value == null? naked.spriteSheet : x.Value.spriteSheet;
						break;
					case ArmorSlot.Head:
						tx = x.Value == null? null : x.Value.spriteSheet;
						break;
					case ArmorSlot.Hair:
						var headSlot = ArmorSet[ArmorSlot.Head];
						// Hair is drawn only when no head armor is set or when the head piece does
						// not hide hair.
						if (headSlot == null || !headSlot.hidesHair)
						{
							tx = x.Value == null? null : x.Value.spriteSheet;
						}
						break;
				}
				if (tx == null)
				{
					continue;
				}

				Graphics.Blit(tx, renderTexture, renderMaterial);
			}

			// Copies the composite into characterSpriteSheet and hands it to the swapper so the
			// model shows the new layers.
			Graphics.CopyTexture(renderTexture, characterSpriteSheet);
			textureSwapper.SwapTexture(characterSpriteSheet);
		}

		public virtual void EquipArmor(InventorySlot slot) {
			var armor = slot.itemAsset as ArmorItemAsset;
			// Equipping the WingsSlitters catalog item turns slitterControl on; unequipping it
			// turns it off again.
			if (armor == CatalogHolder.Instance.itemCatalog.GetAssetOfType(ItemType.WingsSlitters))
			{
				slitterControl = true;
			}
			if (armor.armorSlot == ArmorSlot.Shield && equipmentInventory.IsSlotDisabled(slot)) { //shield stays disabled if its in a disabled slot
				return;
			}
			// Records the piece under its slot and adds its stats; UnEquipArmor removes the same
			// stats, so each equip needs exactly one matching unequip.
			ArmorSet[armor.armorSlot] = armor;
			stats = stats.Add(armor.stats);
						
			if (armor.armorSlot == ArmorSlot.Shield) {
				EquipShield(armor);
			}
			UpdateSpriteSheet();
		}

		public virtual void UnEquipArmor(InventorySlot slot) {
			var armor = slot.itemAsset as ArmorItemAsset;
			if (armor == CatalogHolder.Instance.itemCatalog.GetAssetOfType(ItemType.WingsSlitters))
			{
				slitterControl = false;
			}
			if (armor.armorSlot == ArmorSlot.Shield && MainHand.twoHanded){ //shield stays equipped if its in a disabled slot
				return;
			}
			// The early return above leaves ArmorSet and stats untouched, so while the main hand
			// is two-handed the shield's stats stay applied.
			ArmorSet[armor.armorSlot] = null;
			stats = stats.Remove(armor.stats);
			
			if (armor.armorSlot == ArmorSlot.Shield) {
				UnEquipShield(armor);
			}
			UpdateSpriteSheet();
		}

		protected bool shieldEquipped;
		protected virtual void EquipShield(ArmorItemAsset shield, bool mainHandCheck = true) {
			shieldEquipped = true;
		}

		protected virtual void UnEquipShield(ArmorItemAsset shield) {
			shieldEquipped = false;
		}

		public virtual void SetHealth(short health) {
			// Returns before clamping when the value is unchanged, so no event fires in that case.
			// A value above HealthMax is clamped only after this check: with HealthMax 100 and
			// Health 100, SetHealth(150) stores 100 and still fires OnHpChange with 100.
			if (Health == health) {
				return;
			}

			Health = health;
			if (Health > HealthMax) {
				Health = HealthMax;
			}

			OnHpChange?.Invoke(this, Health);
			// There is no lower clamp, so zero or a negative value stays stored and triggers Kill
			// after the change event.
			if (Health <= 0) {
				Kill();
			}
		}

		protected virtual void SetMovementSpeed(float speed) {
			movementSpeedCurrent = speed;
		}

		/// <summary>
		/// The base version applies nothing and just reports current health; subclasses supply the
		/// damage logic.
		/// </summary>
		public virtual short DamageApply(int damage, Actor damagingActor) {
			return this.Health;
		}

	    public virtual void DropResources() {
	    }

		protected virtual void Update()
		{
			if (isHit)
			{
				HandleHitState();
			}

			// Counts busyTimer down each frame and clears Busy once it reaches zero; any overshoot
			// below zero stays in busyTimer.
			if (HasState(State.Busy))
			{
				busyTimer -= Time.deltaTime;
				if (busyTimer <= 0)
				{
					RemoveState(State.Busy);
				}
			}	
		}

	    protected virtual void FixedUpdate()
	    {
		    // Movement is refused during KnockBack, so knockback motion replaces normal movement.
		    // When Busy, Loading or Death blocks movement without a knockback, the actor does not
		    // move this step.
		    if (IsActionAllowed(ActionType.Movement)) {
				Move();
		    }
		    else if (HasState(State.KnockBack)) {
			    KnockBackMove();
		    }
		    // movementDistance is the distance covered in this step, measured from the
		    // positionLast set by Move or KnockBackMove.
		    movementDistance = Vector2.Distance(positionLast, position);
	    }

		protected virtual void OnCollisionEnter2D(Collision2D other)
		{
			// Any collision ends a knockback early and restores the Actor layer.
			if (HasState(State.KnockBack))
			{
				EndKnockBack();

			}
		}

		public virtual void EndKnockBack()
		{
			RemoveState(State.KnockBack);
			knockBackDuration = 0;
			gameObject.layer = LayerMask.NameToLayer("Actor");

			OnEndKnockBack?.Invoke();
		}
		
		public virtual void KnockBack(Vector2 target)
		{
			if (HasState(State.KnockBack)) {
				return;
			}

			// The time limit scales with distance: 2 units at KnockBackSpeed 15 with a 0.02 fixed
			// step gives 2 * 15 * 0.02 = 0.6 seconds.
			maxKnockBackDuration = Vector2.Distance(Position, target) * KnockBackSpeed * Time.fixedDeltaTime;
			knockBackTarget = target;

			AddState(State.KnockBack);
			// The layer stays KnockBackActor until EndKnockBack sets it back to Actor.
			gameObject.layer = LayerMask.NameToLayer("KnockBackActor");

			OnKnockBack?.Invoke();
		}

		protected virtual void KnockBackMove() {
			knockBackDuration += Time.fixedDeltaTime;
			// The knockback ends when elapsed time exceeds maxKnockBackDuration or when the actor
			// is within 0.1 units of the target. The step computed below is still applied in this
			// frame.
			if (knockBackDuration > maxKnockBackDuration)
			{
				EndKnockBack();
			}

			positionLast = position;
			// Moves at most 15 * fixedDeltaTime toward the target per step, never past it.
			var newPos = Vector2.MoveTowards(position, knockBackTarget, KnockBackSpeed * Time.fixedDeltaTime);

			// Distance break, stop moving when on top of target
			if (Vector2.Distance(position, knockBackTarget) < .1f) {
				EndKnockBack();
			}
			rigidBody.MovePosition(newPos);
			position = rigidBody.position;

			if (position != positionLast) {
				OnPositionUpdate();
			}
		}
		
		protected virtual void Move()
		{
			positionLast = position;

			// Movement
			float movementSpeedFinal = movementSpeedCurrent + (stats.Speed * .1f);
			Vector2 movement = movementDirection * movementSpeedFinal * Time.fixedDeltaTime;
			Vector2 newPosition = new Vector2(rigidBody.position.x + movement.x, rigidBody.position.y + movement.y);
			rigidBody.MovePosition(newPosition);
			position = rigidBody.position;

			if (position != positionLast) {
				OnPositionUpdate();
			}

			// Tiles are whole-unit cells found by flooring. Moving from x 2.95 to 3.04 changes the
			// cell and starts OnTileOnChanged as a coroutine.
			if (tileOnLast.x != Mathf.FloorToInt(position.x) || tileOnLast.y != Mathf.FloorToInt(position.y)) {
				tileOnLast.x = Mathf.FloorToInt(position.x);
				tileOnLast.y = Mathf.FloorToInt(position.y);
				StartCoroutine(OnTileOnChanged());
			}
		}

		protected virtual bool HandleHitState()
		{
			// isHit lasts hitDuration seconds (0.15) of frame time, then the timer resets for the
			// next hit.
			hitTimer += Time.deltaTime;
			if (hitTimer < hitDuration)
			{
				return true;
			}

			hitTimer = 0;
			isHit = false;
			return false;
		}

		/// <summary>
		/// Writes the transform directly, keeping its z, and mirrors x and y into the cached
		/// position; OnPositionUpdate is not called.
		/// </summary>
		protected virtual void SetWorldPosition(Vector2 position)
		{
			var v3 = transform.position;
			v3.x = position.x;
			v3.y = position.y;
			transform.position = v3;
			this.position = v3;
		}

		protected virtual void SetWorldPositionX(float x)
		{
			var v3 = transform.position;
			v3.x = x;
			transform.position = v3;
			position.x = x;
		}

		protected virtual void SetWorldPositionY(float y)
		{
			var v3 = transform.position;
			v3.y = y;
			transform.position = v3;
			position.y = y;
		}

		protected virtual void OnPositionUpdate()
		{
		}
		
		public virtual IEnumerator OnTileOnChanged() {
			yield return null;
		}

		protected float GetDistanceTo(Actor actor) {
			  return (actor.Position - Position).magnitude;
		}

		protected Vector2 GetDirectionTo(Actor actor) {
			  return (actor.Position - Position).normalized;
		}
		
		public void SetBusy(float duration)
		{
			AddState(State.Busy);
			// If Busy is already set, AddState only warns, but the duration is still added: 0.2
			// seconds left plus SetBusy(0.5) gives 0.7.
			busyTimer += duration;
		}

		public void SetState(State syncedState)
		{
			// Walks the 14 flag bits from 1 upward, adding bits present only in syncedState and
			// removing bits present only in state, so each change runs the AddState or RemoveState
			// side effects. Example: state Busy|Hit synced to Hit|Death removes Busy, adds Death
			// and leaves Hit as it is.
			var stateCounter = 0;
			var stateValue = 1;
			while (stateCounter < StateLength)
			{
				var bit = (State)stateValue;
				if (syncedState.HasFlag(bit))
				{
					if (!state.HasFlag(bit))
					{
						AddState(bit);
					}
				}
				else
				{
					if (state.HasFlag(bit))
					{
						RemoveState(bit);
					}
				}
				stateCounter++;
				stateValue <<= 1;
			}
		}

		public virtual void AddState(State state)
		{
			// Any overlap with the current flags cancels the whole add with a warning, so a mask
			// containing one already-set bit adds none of its bits.
			if (HasState(state))
			{
				Debug.LogWarning("State "+state +" is already set for Actor "+guid);
				return;
			}
			switch (state)
			{
				// The switch matches only single flags, and a 0 argument clears every currently
				// set bit through RemoveState.
				case 0:
					RemoveState(this.state);
					return;
				case State.NoClip:
					collider.enabled = false;
					break;
				case State.Loading:
					if (model != null)
						model.gameObject.SetActive(false);
					break;
				case State.Death:
					if (model != null)
						model.gameObject.SetActive(false);
					collider.enabled = false;
					break;
				// Entering Busy stops both the requested direction and the physical velocity.
				case State.Busy:
					UpdateMovement(Vector2.zero);
					rigidBody.velocity = Vector2.zero;
					break;
				case State.Attacking:
					break;
			}

			this.state |= state;
		}

		public virtual void RemoveState(State state)
		{
			// The guard passes if any requested bit is set, and the clear below then removes all
			// requested bits.
			if (!HasState(state))
			{
				Debug.LogError("Actor with GUID "+guid +" didnt have state "+state +". canceling remove");
				return;
			}
			// Restores model and collider for the states being removed, before the bits are cleared.
			if (HasState(state & State.Loading)) {
				if (model != null)
					model.gameObject.SetActive(true);
				collider.enabled = true;
			}
			
			if (HasState(state & State.Death)) {
				if (model != null)
					model.gameObject.SetActive(true);
				collider.enabled = true;
			}
			
			if (HasState(state & State.NoClip)) {
				collider.enabled = true;
			}
			
			this.state &= ~state;
		}

		public void UpdateMovement(Vector2 move)
		{
			movementDirection = move;
		}

		protected virtual void Kill()
		{
			OnKill?.Invoke(this);
		}

		public virtual void Destroy()
		{
			OnDestroy?.Invoke(this);
			// Listeners run before Unity's Destroy, which removes the object at the end of the
			// frame.
			Destroy(gameObject);
		}

		public virtual void SetPausedState(State p_pausedState){
			// Overwrites all flags at once, without the model and collider side effects of
			// AddState and RemoveState.
			state = p_pausedState;
		}

		public virtual void SetAnimationTrigger(int AnimationTriggerID, bool reset){
		}

		public virtual void SetRotation(float angle, float turnRate){
		}
		
		public short getHealthMax(){
			return HealthMax;
		}
    }

}
