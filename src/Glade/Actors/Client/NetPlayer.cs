/*
 * Client-side view of a networked actor, set up from a spawn packet and then driven by update
 * packets that UpdateFromPacket routes to movement, attack flag, jump, equip, state, speed,
 * health, NPC action and knockback handlers. Visual state such as animator direction, weapon and
 * shield layering, hit flash, anticipation tint, aggro indicator, jump arc and a zoom value comes
 * from shared fields like isAttacking, aimDirection, movementDirection and the base class's state
 * set. Update advances jumps, aggro facing, zoom and time-limited states each frame, while Move
 * picks the walking direction before handing off to the base movement. Awake must run first, since
 * it finds the animator and sprite renderers under the model.
 */
using Glade.Audio;
using Glade.Client;
using Glade.Items;
using Glade.Items.Armor;
using Glade.Map.Client;
using Glade.UI;
using Neo.Packets;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Glade.Actors.Client
{
    public class NetPlayer: Actor
    {
        public GameObject DirectionPointer { get; set; }

        protected Transform weaponObject;
        protected Transform shieldObject;

        protected SpriteRenderer modelSpriteRenderer;
        public SpriteRenderer weaponSpriteRenderer;
        protected SpriteRenderer shieldSpriteRenderer;
        protected Animator animator;

        protected Vector2 aimDirection = Vector2.zero;

        protected bool isAttacking = false;

        [Header("Jumping")]
        protected bool isJumping = false;
        protected float jumpStart = 0;
        protected float jumpDelay = 0.35f;
        protected float jumpDuration = 0.40f;
        public ParticleSystem smokeJump;
        public AudioClip sfxJump;
        public List<AudioClip> sfxFootsteps;
        public float sfxFootstepsVolumeScale = 1f;

        // Footsteps
        public float footstepInterval = 0.33f;
        /// <summary>
        /// Seconds accumulated toward the next footstep sound.
        /// </summary>
        private float footstepTick;

        public Transform nameTag;

        public GameObject deathFX;

        /// <summary>
        /// Kept between 1 and cameraZoomMax by Update: it rises while attacking and falls back to 1
        /// otherwise.
        /// </summary>
        protected float cameraZoom = 1;
        private float cameraZoomSpeed = .75f;
        protected float cameraZoomMax = 2f;

        /// <summary>
        /// Time of the last action. Attacking is removed once it is older than MainHand.delay
        /// scaled by attackStateDurationPercentage; ResetDelay and SetRemainingDelay move it.
        /// </summary>
        protected float lastAction;

        /// <summary>
        /// Set by SetAggro; Update drops Aggro once this is null.
        /// </summary>
        private NetPlayer target;

        /// <summary>
        /// Time.time when Anticipation was added; Update removes the state 0.5 s later.
        /// </summary>
        protected float anticipationTime = 0;

        public float jumpHeightMax = 1f;
        /// <summary>
        /// Evaluated over jump progress 0..1 and scaled by jumpHeightMax to give the model's
        /// vertical offset.
        /// </summary>
        public AnimationCurve jumpHeightCurve;

        protected override void Awake()
        {
            base.Awake();

            animator = model.GetComponentInChildren<Animator>();
            // Starts the idle clip at a random point of its cycle, so actors spawned together do
            // not animate in step.
            animator.Play("IdleDown", -1, Random.Range(0f, 1f));
            // Needs children named Sprite, Main Hand and Off Hand under the model; if one is
            // missing, Find returns null and the next call throws.
            modelSpriteRenderer = model.Find("Sprite").GetComponent<SpriteRenderer>();
            weaponObject = model.Find("Main Hand");
            weaponSpriteRenderer = weaponObject.GetComponentInChildren<SpriteRenderer>();
            shieldObject = model.Find("Off Hand");
            shieldSpriteRenderer = shieldObject.GetComponentInChildren<SpriteRenderer>();

            if (fixedSpriteSheet)
            {
                SetSpriteSheet();
            }
        }

        public void SetEquipmentInventory(InventoryEquipment inventory)
        {
            equipmentInventory = inventory;
            equipmentInventory.IsPrivate = true;
            // Later pickups and removals equip and unequip armor through these listeners. The loop
            // below applies what the inventory already holds, and the sprite sheet is updated once
            // at the end.
            equipmentInventory.OnItemPickedUp.AddListener(EquipArmor);
            equipmentInventory.OnItemRemoved.AddListener(UnEquipArmor);

            foreach (InventorySlot slot in equipmentInventory.inventorySlots)
            {
                if (slot.isEmpty == false)
                {
                    EquipArmor(slot);
                }
            }

            UpdateSpriteSheet();

        }
        public void SetupFromPacket(PlayerSpawn packet)
        {
            guid = packet.guid;
            id = packet.id;
            Health = packet.health;
            displayName = packet.displayName;

            // The spawn point is set before the world position, and the name is set before the
            // weapon.
            SetSpawnPoint(new Vector2(packet.spawnPointX, packet.spawnPointY));
            SetWorldPosition(new Vector2(packet.x, packet.y));
            SetName(displayName);

            EquipItem(packet.equippedItem);

            // NetPlayer3D instances are not registered with the in-game UI.
            if ((this is NetPlayer3D) == false)
            {
                IngameUIManager.Instance.RegisterActor(this);
            }

            PlaySpawnFX();
        }

        protected virtual void SetName(string name)
        {
            if (nameTag == null)
            {
                return;
            }
            
            foreach (TMP_Text label in nameTag.GetComponentsInChildren<TMP_Text>())
            {
                label.SetText(name);
            }
        }

        protected virtual void PlaySpawnFX()
        {
            // When a local player exists, actors spawning more than 12 units away get no sound or
            // effect; without a local player they always get both.
            if (GameManager.Instance.player != null)
            {

                if (this.GetDistanceTo(GameManager.Instance.player) > 12f)
                {
                    return;
                }
            }

            AudioManager.Instance.PlaySoundByName("spawn", transform.position, 8f);
            // The effect is placed at the base position field and removed after one second.
            GameObject effect = GameObject.Instantiate(Resources.Load("FX/Spawn") as GameObject, position, Quaternion.identity);
            GameObject.Destroy(effect, 1f);
        }

        public void UpdateFromPacket(PlayerUpdate packet)
        {

            // ItemUnequip and any type without a case leave the actor unchanged.
            switch (packet.updateType)
            {
                case PlayerUpdate.UpdateType.Movement:
                    UpdateMovement(new Vector2(packet.mx, packet.my));
                    // The update flags let a packet correct only one axis of the position.
                    UpdatePosition(packet.updateX, packet.updateY, new Vector2(packet.x, packet.y));
                    break;
                case PlayerUpdate.UpdateType.Attack:
                    isAttacking = packet.isAttacking;
                    break;
                case PlayerUpdate.UpdateType.Jump:
                    Jump();
                    break;
                case PlayerUpdate.UpdateType.ItemEquip:
                    EquipItem(packet.itemAssetId);
                    break;
                case PlayerUpdate.UpdateType.State:
                    SetState(packet.state);
                    break;
                case PlayerUpdate.UpdateType.Speed:
                    SetMovementSpeed(packet.speed);
                    break;
                case PlayerUpdate.UpdateType.Health:
                    SetHealth(packet.health);
                    break;
                case PlayerUpdate.UpdateType.NPCAction:
                    NPCAction(packet);
                    break;
                case PlayerUpdate.UpdateType.KnockBack:
                    // A first KnockBack packet starts a knockback toward (mx, my). One that
                    // arrives while knockback is active treats (mx, my) as the final position,
                    // snaps to it and ends the knockback.
                    if (!HasState(State.KnockBack))
                    {
                        KnockBack(new Vector2(packet.mx, packet.my));
                    }
                    else
                    {
                        UpdatePosition(true, true, new Vector2(packet.mx, packet.my));
                        EndKnockBack();
                    }
                    break;
                case PlayerUpdate.UpdateType.ItemUnequip:
                    break;
            }
        }


        public override void KnockBack(Vector2 target)
        {
            // Keeps a running knockback from being restarted.
            if (HasState(State.KnockBack))
            {
                return;
            }
            base.KnockBack(target);
        }

        public override void EndKnockBack()
        {
            base.EndKnockBack();
        }

        public virtual void NPCAction(PlayerUpdate playerUpdate)
        {

        }

        /// <summary>
        /// Only a drop in health shows damage: Health 10 and packet 7 calls DamageApply(3, null).
        /// base.SetHealth then sets the packet value whatever DamageApply returned, so the server's
        /// value always wins.
        /// </summary>
        public override void SetHealth(short health)
        {
            if (health < Health)
            {
                short delta = (short)(Health - health);
                DamageApply(delta, null);
            }

            base.SetHealth(health);
        }

        public void SetAggro(NetPlayer target)
        {
            // The target is stored before the state is added, so Update does not see Aggro with a
            // null target and clear it.
            this.target = target;
            AddState(State.Aggro);
        }
        public override void AddState(State state)
        {
            base.AddState(state);

            switch (state)
            {
                case State.Attacking:
                    // The weapon stays hidden until RemoveState(Attacking) shows it again.
                    weaponObject.gameObject.SetActive(false);
                    break;
                case State.Aggro:
                    SetAggroIndicator();
                    break;
                case State.Death:
                    {
                        // Death stops movement and clears both the Attacking state and the
                        // isAttacking flag, so Update stops attack facing and zoom.
                        PlayDeathFX();
                        UpdateMovement(Vector2.zero);

                        if (HasState(State.Attacking))
                        {
                            RemoveState(State.Attacking);
                        }

                        if (isAttacking)
                        {
                            isAttacking = false;
                        }

                        break;
                    }
                case State.Anticipation:
                    SetAnticipation();
                    break;
                case State.Loading:

                    // A loading actor is drawn with the facing-down layering of weapon and shield.
                    RenderFacingDown();

                    break;
            }
        }

        private void SetAnticipation()
        {
            anticipationTime = Time.time;

            // The red tint stays until RemoveAnticipation sets white again after 0.5 s.
            modelSpriteRenderer.material.color = Color.red;
        }

        private void RemoveAnticipation()
        {
            RemoveState(State.Anticipation);
            modelSpriteRenderer.material.color = Color.white;
        }

        private void SetAggroIndicator()
        {
            Vector3 position = transform.position;
            Vector3 offset = new Vector3(-0.5f, 0.75f, -0.25f);

            GameObject indicator = GameObject.Instantiate(
                PrefabManager.GetPrefabByType(PrefabManager.PrefabType.AggroIndicator),
                position + offset,
                Quaternion.identity);

            // Parenting with world position kept lets the indicator follow the actor until it is
            // destroyed one second later.
            indicator.transform.SetParent(transform, true);

            AudioManager.Instance.PlaySoundByNameQueue("aggro", this.Position, 25f);

            GameObject.Destroy(indicator, 1f);
        }

        public override void RemoveState(State state)
        {
            // The state is checked before base.RemoveState clears it, and the weapon is shown only
            // when Attacking was really set.
            if (state == State.Attacking && HasState(State.Attacking))
            {
                weaponObject.gameObject.SetActive(true);
            }

            base.RemoveState(state);
        }

        public override short DamageApply(int damage, Actor damagingActor)
        {
            //if already being hit, apply no damage
            if (isHit)
            {
                // While a hit is still showing, later hits reach the base with zero damage and get
                // no indicator or sound. isHit is cleared through HandleHitState.
                return base.DamageApply(0, damagingActor);
            }

            isHit = true;
            animator.SetBool("Hit", true);


            //DamageIndicator

            Vector2 position = transform.position;
            position.y += 0.25f;

            // One random value is used for both axes, so the offset lies on the diagonal: 0.1
            // gives (0.1, 0.1).
            Vector2 randomOffset = Vector2.one * Random.Range(-0.25f, 0.25f);

            GameObject indicator = GameObject.Instantiate(
                PrefabManager.GetPrefabByType(PrefabManager.PrefabType.DamageIndicator),
                position + randomOffset,
                Quaternion.identity);

            indicator.GetComponent<DamageIndicator>().SetValue(damage);

            //SFX

            AudioManager.Instance.PlaySoundByNameQueue("hit", position, 25f);

            return base.DamageApply(damage, damagingActor);
        }

        public void SetAimDirection(Vector2 direction)
        {
            aimDirection = direction;
        }

        /// <summary>
        /// Handle visuals for when the actor is attacking
        /// </summary>
        protected virtual void HandleAttack()
        {
            // During an attack the actor faces its aim, not its movement.
            LookAt(aimDirection);
        }

        /// <summary>
        /// Uses the dominant axis, and ties go to the horizontal side. Direction 1 is up, 2 right,
        /// 3 down and 4 left. Only up uses the facing-up layering, and a zero vector changes
        /// nothing.
        /// </summary>
        public void LookAt(Vector2 direction)
        {
            direction = direction.normalized;
            if (Mathf.Abs(direction.x) >= Mathf.Abs(direction.y))
            {
                if (direction.x > 0)
                {
                    animator.SetInteger("Direction", 2);
                    RenderFacingDown();
                }
                else if (direction.x < 0)
                {
                    animator.SetInteger("Direction", 4);
                    RenderFacingDown();
                }
            }
            else
            {
                if (direction.y > 0)
                {
                    animator.SetInteger("Direction", 1);
                    RenderFacingUp();
                }
                else if (direction.y < 0)
                {
                    animator.SetInteger("Direction", 3);
                    RenderFacingDown();
                }
            }
        }

        protected virtual void Jump()
        {
            // JumpProgress, called from Update while isJumping is set, measures elapsed time from
            // jumpStart.
            isJumping = true;
            jumpStart = Time.time;

            if (sfxJump != null)
            {
                JumpSFX();
            }

            AddState(State.Jumping);
        }

        protected virtual void JumpSFX()
        {
            AudioManager.Instance.PlayOneShot(sfxJump, 0.3f, Position);
        }

        protected void JumpProgress()
        {
            float elapsed = Time.time - jumpStart;

            // With jumpDuration 0.4 and 0.2 s elapsed, progress is 0.5.
            float progress = (1f / jumpDuration) * elapsed;

            float yOffset = jumpHeightCurve.Evaluate(progress) * jumpHeightMax;

            Vector3 modelOffset = model.transform.localPosition;
            modelOffset.y = yOffset;
            model.transform.localPosition = modelOffset;

            // The frame that reaches or passes 1 ends the jump, plays the smoke and removes
            // Jumping.
            if (progress >= 1f)
            {
                isJumping = false;
                smokeJump.Play();
                RemoveState(State.Jumping);
            }
        }

        protected override void Update()
        {
            base.Update();

            if (isJumping)
            {
                JumpProgress();
            }

            if (HasState(State.Aggro))
            {
                if (target == null)
                {
                    RemoveState(State.Aggro);
                }
                else if (movementDirection == Vector2.zero
                    && !HasState(State.Anticipation)
                    && !HasState(State.Busy))
                {
                    aimDirection = GetDirectionTo(target);
                    LookAt(aimDirection);
                }
            }

            if (isAttacking)
            {
                HandleAttack();

                // At 0.75 per second, zoom goes from 1 to the maximum of 2 in about 1.33 s and
                // returns at the same rate.
                if(cameraZoom < cameraZoomMax)
                {
                    cameraZoom += Time.deltaTime * cameraZoomSpeed;
                }
                if(cameraZoom > cameraZoomMax)
                {
                    cameraZoom = cameraZoomMax;
                }
            }
            else 
            {
                if(cameraZoom > 1f)
                {
                    cameraZoom -= Time.deltaTime * cameraZoomSpeed;
                }
                if(cameraZoom < 1f)
                {
                    cameraZoom = 1f;
                }
            }

            if (HasState(State.Anticipation) && anticipationTime < Time.time - 0.5f)
            {
                RemoveAnticipation();
            }

            // Attacking ends once the time since lastAction exceeds MainHand.delay times
            // attackStateDurationPercentage, so delay 1 and 0.5 give 0.5 s. After ResetDelay it
            // ends on the next frame.
            if (HasState(State.Attacking) && lastAction < Time.time - (MainHand.delay * MainHand.attackStateDurationPercentage))
            {
                RemoveState(State.Attacking);
            }
        }

        protected override bool HandleHitState()
        {
            // The base return value is not used; isHit, as the base left it, decides both the
            // animator flag and the result.
            base.HandleHitState();
            
            if (!isHit)
            {
                animator.SetBool("Hit", false);
            }

            return isHit;
        }

        public void UpdatePosition(bool updateX, bool updateY, Vector2 pos)
        {
            if (updateX)
            {
                SetWorldPositionX(pos.x);
            }
            if (updateY)
            {
                SetWorldPositionY(pos.y);
            }
        }

        /// <summary>
        /// Weapon and shield move to z -0.025, and the shield drops to y -0.06. The early return
        /// compares against the exact value this method writes, so repeated calls do nothing, and
        /// the shield's state follows the weapon's z.
        /// </summary>
        protected virtual void RenderFacingDown()
        {
            Vector3 weaponPosition = weaponSpriteRenderer.transform.localPosition;
            Vector3 shieldPosition = shieldSpriteRenderer.transform.localPosition;

            if (weaponPosition.z == -0.025f)
            {
                return;
            }

            weaponPosition.z = -0.025f;
            weaponSpriteRenderer.transform.localPosition = weaponPosition;
            shieldPosition.z = -0.025f;
            shieldPosition.y = -0.06f;
            shieldSpriteRenderer.transform.localPosition = shieldPosition;
        }

        /// <summary>
        /// Counterpart of RenderFacingDown, using z -0.015 and shield y 0; the two methods switch
        /// between these two layerings.
        /// </summary>
        protected virtual void RenderFacingUp()
        {
            Vector3 weaponPosition = weaponSpriteRenderer.transform.localPosition;
            Vector3 shieldPosition = shieldSpriteRenderer.transform.localPosition;

            if (weaponPosition.z == -0.015f)
            {
                return;
            }

            weaponPosition.z = -0.015f;
            weaponSpriteRenderer.transform.localPosition = weaponPosition;
            shieldPosition.z = -0.015f;
            shieldPosition.y = 0;
            shieldSpriteRenderer.transform.localPosition = shieldPosition;
        }

        private void PlayFootstepsFX()
        {
            footstepTick += Time.deltaTime;

            if (footstepTick < footstepInterval)
            {
                return;
            }

            // Subtracting the interval keeps the remainder: interval 0.33 and tick 0.35 play a
            // step and leave 0.02. The tick keeps advancing even with no clips.
            footstepTick -= footstepInterval;

            if (sfxFootsteps.Count == 0)
            {
                return;
            }

            AudioClip footstep = sfxFootsteps[Random.Range(0, sfxFootsteps.Count)];
            // Each step picks a random clip and a pitch between 1.1 and 1.2.
            AudioManager.Instance.PlaySoundByClipQueue(footstep, Position, 10f, sfxFootstepsVolumeScale, Random.Range(1.1f, 1.2f));
        }

        protected override void Move()
        {
            if (movementDirection == Vector2.zero)
            {
                animator.SetBool("Walking", false);
            }
            else if (movementDirection != Vector2.zero)
            {
                PlayFootstepsFX();

                animator.SetBool("Walking", true);

                // While attacking, facing is left to HandleAttack and the aim direction. Otherwise
                // the dominant axis picks the direction, as in LookAt.
                if (!isAttacking)
                {
                    if (Mathf.Abs(movementDirection.x) >= Mathf.Abs(movementDirection.y))
                    {
                        if (movementDirection.x > 0)
                        {
                            animator.SetInteger("Direction", 2);
                        }
                        else
                        {
                            animator.SetInteger("Direction", 4);
                        }
                        RenderFacingDown();
                    }
                    else
                    {
                        if (movementDirection.y > 0)
                        {
                            animator.SetInteger("Direction", 1);
                            RenderFacingUp();
                        }
                        else
                        {
                            animator.SetInteger("Direction", 3);
                            RenderFacingDown();
                        }
                    }
                }
            }

            base.Move();
        }

        /// <summary>
        /// Runs on the fixed step and moves through the rigidbody. MoveTowards never passes
        /// knockBackTarget, so each step covers at most KnockBackSpeed times fixedDeltaTime.
        /// </summary>
        protected override void KnockBackMove()
        {
            knockBackDuration += Time.fixedDeltaTime;

            positionLast = position;
            Vector2 newPosition = Vector2.MoveTowards(position, knockBackTarget, KnockBackSpeed * Time.fixedDeltaTime);

            rigidBody.MovePosition(newPosition);
            position = rigidBody.position;

            if (position != positionLast)
            {
                OnPositionUpdate();
            }
        }

        public override IEnumerator OnTileOnChanged()
        {
            yield return base.OnTileOnChanged();

            // After the base tile handling finishes, the cached chunk is looked up again for the
            // new position.
            chunk = MapManager.Instance.map.GetChunkFromWorldPosition(position);

            yield return null;
        }

        protected void EquipItem(short itemAssetId)
        {
            // The id -1 means nothing is held, so the default main hand is equipped instead.
            if (itemAssetId != -1)
            {
                ItemAsset asset = CatalogHolder.Instance.itemCatalog.GetAssetOfId(itemAssetId);
                // EquipItem runs before SetMainHand because it reads MainHand as the previous
                // weapon, both to unequip it and to compare two-handedness.
                EquipItem(asset);
                SetMainHand(asset);
            }
            else
            {
                Debug.LogWarning("Unequipping MainHand. Line added to consistency with server. Delete if this may lead to any issues.");
                EquipItem(defaultMainHand);
                SetMainHand(defaultMainHand);
            }
        }

        protected virtual void EquipItem(ItemAsset item)
        {
            // MainHand is still the previous item at this point.
            MainHand.OnUnEquip(this);

            item.OnEquip(this);

            Sprite weaponSprite = null;

            if (item != null)
            {
                weaponSprite = item.sprite;
            }

            weaponSpriteRenderer.sprite = weaponSprite;

            // Going from one hand to two hands: the shield slot is marked disabled and any shield
            // in it is unequipped.
            if (!MainHand.twoHanded && item.twoHanded)
            {
                ArmorItemAsset shield = equipmentInventory.GetSlotOfArmorType(ArmorSlot.Shield).itemAsset as ArmorItemAsset;
                equipmentInventory.SetSlotDisabledByArmorType(ArmorSlot.Shield, true);

                if (shield != null)
                {
                    UnEquipArmor(equipmentInventory.GetSlotOfArmorType(ArmorSlot.Shield));
                }
            }

            // Going from two hands to one hand: the slot is enabled again and a stored shield is
            // put back on.
            if (MainHand.twoHanded && !item.twoHanded)
            {
                equipmentInventory.SetSlotDisabledByArmorType(ArmorSlot.Shield, false);

                if (!equipmentInventory.GetSlotOfArmorType(ArmorSlot.Shield).isEmpty)
                {
                    EquipArmor(equipmentInventory.GetSlotOfArmorType(ArmorSlot.Shield));
                }
            }
        }

        public void ResetDelay()
        {
            // The minimum float makes any earlier action look long past, so Attacking clears on
            // the next Update.
            lastAction = float.MinValue;
        }

        public void SetRemainingDelay(float delay)
        {
            // Sets lastAction so that `delay` seconds of MainHand.delay remain: at time 10 with
            // delay 1 and 0.3 remaining, lastAction is 9.3.
            lastAction = Time.time - MainHand.delay + delay;
        }

        protected override void EquipShield(ArmorItemAsset shield, bool mainHandCheck = true)
        {
            base.EquipShield(shield, mainHandCheck);

            shieldSpriteRenderer.sprite = shield.sprite;
        }

        protected override void UnEquipShield(ArmorItemAsset shield)
        {
            base.UnEquipShield(shield);
            shieldSpriteRenderer.sprite = null;
        }

        /// <summary>
        /// Empty, so the base collision handling does not run on the client.
        /// </summary>
        protected override void OnCollisionEnter2D(Collision2D other)
        {

        }
        protected override void Kill()
        {
            base.Kill();

            PlayDeathFX();
        }

        public virtual void PlayDeathFX()
        {
            // The effect always spawns. The sound plays only within 12 units of the local player,
            // or when there is none, and the effect is removed after one second.
            Vector3 position = transform.position;
            Vector3 offset = new Vector3(0f, 0f, 0f);
            GameObject effect = GameObject.Instantiate(deathFX, position + offset, Quaternion.identity);

            if (GameManager.Instance.player == null || this.GetDistanceTo(GameManager.Instance.player) < 12f)
            {
                AudioManager.Instance.PlaySoundByName("poof", position, 8f);
            }
            
            GameObject.Destroy(effect, 1f);
        }

        public override void Destroy()
        {
            base.Destroy();

            // The direction pointer is destroyed together with the actor when one was assigned.
            if(DirectionPointer != null)
            {
                GameObject.Destroy(DirectionPointer);
            }
        }

        public override void SetAnimationTrigger(int AnimationTriggerID, bool reset)
        {
            base.SetAnimationTrigger(AnimationTriggerID, reset);


            // reset true clears a pending trigger instead of firing it.
            if (!reset)
            {
                animator.SetTrigger(AnimationTriggerID);
            }
            else
            {
                animator.ResetTrigger(AnimationTriggerID);
            }
        }
    }
}
