/*
 * Drives the locally controlled player on the client: each frame it reads Rewired input, turns it
 * into movement, aim, attacks, interactions and hotbar changes, and reports each change to the
 * server as PlayerUpdate, ItemAction, ITEMDROP or CRAFTITEM packets. Awake creates the crosshair,
 * tile cursor and shovel cursor and subscribes to MapManager placement, shovel and map-change
 * events, which Destroy unsubscribes in the same set. SetInventory must run before the inventory
 * callbacks, hotbar keys or drops are used, because they all read the inventory field. The
 * selected hotbar index (inventoryIndex) is the shared state that decides which slot's item is
 * equipped and which inventory events matter.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;
using Rewired;
using Neo;
using Neo.Tcp;
using Neo.IO;
using Neo.Packets;
using Neo.Networking;
using Glade.Audio;
using Glade.Client;
using Glade.UI;
using Glade.Items;
using Glade.Cameras;
using Glade.Map;
using Glade.Map.Client;
using Glade.Placeables;
using Glade.Crafting;

namespace Glade.Actors.Client
{

    public class Player : NetPlayer
    {

        /// <summary>
        /// Rewired player whose actions are polled in ProcessInput; while null, all input handling
        /// is skipped.
        /// </summary>
        public Rewired.Player input { get; set; }
        /// <summary>
        /// Never assigned here, so SetupInput asks Rewired for player 0.
        /// </summary>
        private int inputId;

        private Vector2 inputMove = Vector2.zero;
        /// <summary>
        /// World-space mouse point on the z = 0.99 plane, refreshed by ProcessInputAim; it doubles
        /// as the cursor position for the tile and shovel cursors.
        /// </summary>
        private Vector2 inputAim = Vector2.zero;
        public Vector2 CursorPos { get { return inputAim; } }
        public Vector2Int TileCursorPos {
            get {
                // Flooring maps the cursor to the tile containing it, including negatives: (-0.3,
                // 2.7) gives (-1, 2).
                return new Vector2Int(Mathf.FloorToInt(CursorPos.x), Mathf.FloorToInt(CursorPos.y));
            }
        }
        /// <summary>
        /// Per-axis threshold applied after the move vector is normalized; smaller components are
        /// zeroed.
        /// </summary>
        private Vector2 deadzone = new Vector2(0.33f, 0.33f);

        private bool noClip = false;
        private bool flashlight = false;

        private GameObject crosshair;
        private Glade.UI.TileCursor tileCursor;
        /// <summary>
        /// Last tile position for which OnTileCursorMoved fired, so the event fires only on a
        /// change of tile.
        /// </summary>
        private Vector2Int tileCursorPosLast;
        public System.Action<Vector2Int> OnTileCursorMoved;

        private Glade.UI.ShovelCursor shovelCursor;
        private Vector2Int shovelCursorPosLast;
        public System.Action<Vector2Int> OnShovelCursorMoved;
        /// <summary>
        /// Maximum distance in world units, per axis, that the shovel cursor may sit from the
        /// player.
        /// </summary>
        private int shovelRange = 1;

        public ItemAsset weaponFists;
        public ItemAsset weaponFlamethrower;

        private Camera cursorCamera;
        private Follow followCamera;

        private GameObject SpawnPointGO;

        /// <summary>
        /// Indexed by recipe uniqueId; UnlockRecipes reads and writes it without a bounds check, so
        /// it must be sized to cover every recipe id.
        /// </summary>
        public bool[] unlockedRecipes { get; set; }
        /// <summary>
        /// Ids unlocked during this session, appended once each by UnlockRecipes.
        /// </summary>
        public List<int> newRecipes { get; set; }

        private bool MapOpen = false;

        /// <summary>
        /// Last movement direction sent to the server; ProcessInput sends a Movement packet only
        /// when the current direction differs from it.
        /// </summary>
        private Vector2 lastMovementDirection = Vector2.zero;

        /// <summary>
        /// True while any UI state other than Closed is open; blocks hotbar scrolling, aim updates
        /// and attacks.
        /// </summary>
        private bool inventoryMode = false;

        public Vector2Int ShovelCursorPos {
            get {
                // Clamps each axis of the cursor separately to the square of half-width
                // shovelRange around the player, then floors. With Position (5.2, 3.0), cursor
                // (8.7, 3.4) and range 1, x clamps to 6.2 and y stays 3.4, giving tile (6, 3).
                Vector2 s = CursorPos;
                if (CursorPos.y > Position.y + shovelRange) {
                    s.y = Position.y + shovelRange;
                }
                if (CursorPos.y < Position.y - shovelRange) {
                    s.y = Position.y - shovelRange;
                }
                if (CursorPos.x > Position.x + shovelRange) {
                    s.x = Position.x + shovelRange;
                }
                if (CursorPos.x < Position.x - shovelRange) {
                    s.x = Position.x - shovelRange;
                }
                return new Vector2Int(Mathf.FloorToInt(s.x), Mathf.FloorToInt(s.y));
            }
        }

        /// <summary>
        /// Interaction that stays open until StopInteract; Update ends it when the target is
        /// destroyed or the player walks beyond its MinDistance.
        /// </summary>
        public IInteractable currentInteractable { get; private set; }

        /// <summary>
        /// Runs base.Awake first, then binds input and takes Camera.main as the camera used to turn
        /// the mouse into world positions. Both cursors start inactive and are only shown by the
        /// MapManager enter-mode events subscribed below.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            AudioManager.Instance.audioListener = transform;
            SetupInput();
            cursorCamera = Camera.main;
            followCamera = cursorCamera.GetComponent<Follow>();
            crosshair = (GameObject)Instantiate(Resources.Load("UI/Crosshair"), transform.position, Quaternion.identity);
            newRecipes = new List<int>();

            GameObject tileCursorGO = (GameObject)Instantiate(Resources.Load("UI/TileCursor"), transform.position, Quaternion.identity);
            tileCursor = tileCursorGO.GetComponent<Glade.UI.TileCursor>();
            tileCursor.Setup(this);
            tileCursorGO.SetActive(false);

            GameObject shovelCursorGO = (GameObject)Instantiate(Resources.Load("UI/ShovelCursor"), transform.position, Quaternion.identity);
            shovelCursor = shovelCursorGO.GetComponent<Glade.UI.ShovelCursor>();
            shovelCursor.SetOwner(this);
            shovelCursorGO.SetActive(false);

            MapManager.Instance.OnEnterPlacementMode += EnterPlacementMode;
            MapManager.Instance.OnExitPlacementMode += ExitPlacementMode;
            MapManager.Instance.OnEnterShovelMode += EnterShovelMode;
            MapManager.Instance.OnExitShovelMode += ExitShovelMode;
            MapManager.Instance.OnMapChanged += RefreshTileCursor;
            MapManager.Instance.OnMapChanged += RefreshShovelCursor;
        }

        /// <summary>
        /// Selects hotbar slot 0 and equips whatever it holds, which also sends the ItemEquip
        /// packet to the server.
        /// </summary>
        protected virtual void Start()
        {
            SetMainHand(0);
            EquipItem(MainHand);
        }

        protected override void SetName(string name)
        {
            base.SetName(name);
            // The local player's own name tag is kept hidden.
            nameTag.gameObject.SetActive(false);
        }

        public override void SetSpawnPoint(Vector2 spawnPoint)
        {
            base.SetSpawnPoint(spawnPoint);
            // A single marker GameObject is reused across calls; only its position moves.
            if (SpawnPointGO == null)
            {
                SpawnPointGO = new GameObject("SpawnPoint");
            }
            SpawnPointGO.transform.position = spawnPoint;
            // The old pointer is destroyed before a new one is requested, so only one direction
            // pointer to the spawn point exists.
            if (DirectionPointer != null)
            {
                Destroy(DirectionPointer);
            }
            DirectionPointer = IngameUIManager.Instance.SetDirectionPointer(SpawnPointGO.transform);
        }

        /// <summary>
        /// Coroutine that recomputes the chunk and floor tile under the player and starts or stops
        /// sliding on ice.
        /// </summary>
        public override IEnumerator OnTileOnChanged()
        {
            // Tile checks are skipped mid-jump; instead a handler is queued on OnJumpFinish that
            // reruns this coroutine once the jump lands.
            if (isJumping)
            {
                OnJumpFinish += () =>
                {
                    StartCoroutine(OnTileOnChanged());
                };
                yield break;
            }
            Chunk chunkTo = MapManager.Instance.map.GetChunkFromWorldPosition(position);
            // Waits one frame at a time until the chunk at the player's position exists, so chunk
            // is never null below.
            while (chunkTo == null)
            {
                chunkTo = MapManager.Instance.map.GetChunkFromWorldPosition(position);
                yield return null;
            }
            // MapManager is told about the chunk change before the chunk field is updated, since
            // it receives both the old and new chunk.
            if (chunk != chunkTo)
            {
                MapManager.Instance.ChangeChunk(chunk, chunkTo);
                chunk = chunkTo;
            }
            // The y coordinate is shifted down half a unit before rounding, so y = 3.7 and y = 3.2
            // both map to row 3, while x is simply floored.
            Vector2Int onTile = new Vector2Int(Mathf.FloorToInt(Position.x), Mathf.RoundToInt(position.y - 0.5f));
            onTile = chunk.WorldPositionToTilePosition(onTile);
            tile = chunk.GetFloorTileAt(onTile);

            // Any of the four ice floor types starts sliding.
            if (tile != null && (tile.type == Map.TileType.ICE_FLOOR_0 || tile.type == Map.TileType.ICE_FLOOR_1 || tile.type == TileType.PAINTED_WOOD_FLOOR_ICE || tile.type == TileType.WOOD_FLOOR_ICE))
            {
                if (slittering == false)
                {
                    // The direction is captured only on the first ice tile, so the slide keeps the
                    // direction held when the player stepped onto ice.
                    slitteringDirection = movementDirection;
                    slittering = true;
                    Debug.LogWarning("Stepped on ice!");
                }
            }
            else
            {
                if (slittering == true)
                {
                    slittering = false;
                    Debug.LogWarning("left ice!");
                }
            }
            yield return null;
        }

        /// <summary>
        /// Marks the inventory private and hooks its slot events plus the UI state listener before
        /// storing it. The four handlers below each act only when the affected slot is the selected
        /// hotbar slot.
        /// </summary>
        public void SetInventory(Inventory inventory) {
            inventory.IsPrivate = true;
            inventory.OnItemPickedUp.AddListener(OnItemPickedUp);
            inventory.OnItemRemoved.AddListener(OnItemRemoved);
            inventory.OnItemIndexWillChange.AddListener(OnItemIndexWillChange);
            inventory.OnItemIndexChanged.AddListener(OnItemIndexChanged);
            IngameUIManager.Instance.OnUIStateChanged.AddListener(SetInventoryMode);
            this.inventory = inventory;
        }

        

        /// <summary>
        /// When the selected slot's content moves or changes, an empty slot falls back to
        /// defaultMainHand and a filled slot equips its item.
        /// </summary>
        private void OnItemIndexChanged(InventorySlot slot) {
            if (slot.index == inventoryIndex) {
                Debug.LogWarning("OnItemIndexChanged");
                if (slot.isEmpty) {
                    EquipItem(defaultMainHand);
                    SetMainHand(defaultMainHand);
                } else {
                    EquipItem(slot.itemAsset);
                    SetMainHand(slot.itemAsset);
                }
            }
        }

        private void OnItemIndexWillChange(InventorySlot slot) {
            if (slot.index == inventoryIndex) {
                Debug.LogWarning("OnItemIndexWillChange");
            }
        }

        /// <summary>
        /// Removing the selected slot's item falls back to defaultMainHand.
        /// </summary>
        private void OnItemRemoved(InventorySlot slot) {
            if (slot.index == inventoryIndex) {
                Debug.LogWarning("OnItemRemoved");
                EquipItem(defaultMainHand);
                SetMainHand(defaultMainHand);
            }
        }

        /// <summary>
        /// The equip check is limited to the selected slot, but the recipe unlock runs for a pickup
        /// into any slot.
        /// </summary>
        private void OnItemPickedUp(InventorySlot slot) {
            if (slot.index == inventoryIndex) {
                EquipItem(slot.itemAsset);
                SetMainHand(slot.itemAsset);
            }
            if (slot.itemAsset.unlocksRecipes) {
                UnlockRecipes(slot.itemAsset.unlockedRecipesOnPickup);
            }
        }

        /// <summary>
        /// After the base equip, the server is told the new item id, cast to short, so other
        /// clients can show it.
        /// </summary>
        protected override void EquipItem(ItemAsset item)
        {
            base.EquipItem(item);
            PlayerUpdate packet = new PlayerUpdate
            {
                updateType = PlayerUpdate.UpdateType.ItemEquip,
                guid = guid,
                itemAssetId = (short)item.uniqueId
            };
            NetworkManager.Instance.Client.Socket.Send(NeoOpCode.SPAWNER, packet);

            // Placeable items have no weapon sprite in hand.
            if (item is PlaceableItemAsset)
            {
                weaponSpriteRenderer.sprite = null;
            }
        }

        /// <summary>
        /// Both armor changes refresh the on-screen stats from the recalculated stats.
        /// </summary>
        public override void EquipArmor(InventorySlot slot) {
            base.EquipArmor(slot);
            IngameUIManager.Instance.statsDisplay.UpdateStats(stats);
        }

        public override void UnEquipArmor(InventorySlot slot) {
            base.UnEquipArmor(slot);
            IngameUIManager.Instance.statsDisplay.UpdateStats(stats);
        }

        /// <summary>
        /// Used when an inventory slot is quick-used. A placeable closes the inventory, enters
        /// placement mode with its tile and selects that slot in the hotbar. A consumable sends the
        /// action to the server and also applies it locally at once. Other item types do nothing.
        /// </summary>
        public void QuickUseInventorySlot(InventorySlot slot) {
            aimDirection = inputAim - new Vector2(transform.position.x, transform.position.y);
            if (slot.itemAsset is PlaceableItemAsset) {
                IngameUIManager.Instance.ToggleInventory();
                MapManager.Instance.EnterPlacementMode((slot.itemAsset as PlaceableItemAsset).tileAsset);
                ChangeHotbarSlot(slot.index);
            } else if (slot.itemAsset is Glade.Items.Consumables.ConsumableItemAsset) {
                SendAction(slot.itemAsset, Vector2.zero, aimDirection, false);
                slot.itemAsset.OnAction(this, aimDirection, new Vector3(ShovelCursorPos.x, ShovelCursorPos.y, 0));
            }
        }

        public void PickupItem(ItemData itemData)
        {
            // Resolves the item asset from the catalog id and applies an AddItem update to the
            // local inventory directly, then logs the pickup in the chat log.
            ItemAsset itemAsset = CatalogHolder.Instance.itemCatalog.GetAssetOfId(itemData.id);
            InventoryUpdate inventoryUpdate = InventoryUpdate.AddItem(inventory, itemAsset, itemData.count);
            inventory.ApplyInventoryUpdate(inventoryUpdate);
            IngameUIManager.Instance.ChatlogUI.Log(this, itemAsset, itemData.count, LogEntry.Type.PICKED_UP);
        }

        public void DropItem(ItemAsset itemAsset, int count)
        {
            // The drop position is given relative to the chunk container, shifted half a unit left
            // on x, and is tagged with the chunk's coordinates.
            Chunk container = MapManager.Instance.map.GetChunkFromWorldPosition(transform.position);
            ItemData i = new ItemData((short)itemAsset.uniqueId, (short)count, transform.position - container.container.position - new Vector3(0.5f, 0, 0), 0, new Vector2Int(container.x, container.y));
            i.state = ItemData.State.WorldAppear;
            // Refreshes the aim first, because ProcessInput stops updating it while the inventory
            // is open, so the throw heads toward the current mouse position.
            ProcessInputAim();
            i.ActorId = id;
            // The throw direction is a unit vector toward the mouse scaled to length 2.
            i.direction = (inputAim - (Vector2)transform.position).normalized * 2;
            NetworkManager.Instance.Client.Socket.Send(NeoOpCode.ITEMDROP, i);
            IngameUIManager.Instance.ChatlogUI.Log(this, itemAsset, i.count, LogEntry.Type.DROPPED);
        }

        /// <summary>
        /// Spawns a crafted item at the player using the same chunk-relative position as DropItem,
        /// but with a small random upward direction (x in -0.2..0.2, y in 0.2..0.3) instead of a
        /// throw toward the mouse.
        /// </summary>
        public void CraftItem(ItemAsset itemAsset, int count)
        {
            Chunk container = MapManager.Instance.map.GetChunkFromWorldPosition(transform.position);
            ItemData i = new ItemData((short)itemAsset.uniqueId, (short)count, transform.position - container.container.position - new Vector3(0.5f, 0, 0), 0, new Vector2Int(container.x, container.y));
            i.state = ItemData.State.WorldAppear;
            i.direction = new Vector3(UnityEngine.Random.Range(-0.2f, 0.2f), UnityEngine.Random.Range(0.2f, 0.3f), 0);
            NetworkManager.Instance.Client.Socket.Send(NeoOpCode.ITEMDROP, i);
        }

        /// <summary>
        /// Unlocks each recipe not yet unlocked, announcing it individually and recording it in
        /// newRecipes. Already-unlocked or duplicate entries are skipped, and an empty list does
        /// nothing. The refresh, effect and sound run at most once per call, and only if something
        /// new was unlocked.
        /// </summary>
        public void UnlockRecipes(List<RecipeAsset> recipeAssets)
        {
            bool announce = false;
            foreach (RecipeAsset recipeAsset in recipeAssets)
            {
                if (!unlockedRecipes[recipeAsset.uniqueId])
                {
                    announce = true;
                    GameManager.Instance.AddToRecipeList(recipeAsset);
                    IngameUIManager.Instance.RecipeAnnouncer.Announce(recipeAsset);
                    unlockedRecipes[recipeAsset.uniqueId] = true;
                    newRecipes.Add(recipeAsset.uniqueId);
                }
            }

            if (announce)
            {
                IngameUIManager.Instance.RefreshRecipes();
                // The recipe effect is parented to the player and destroyed after 4 seconds.
                Destroy(Instantiate(PrefabManager.GetPrefabByType(PrefabManager.PrefabType.NewRecipeFX), transform), 4f);
                AudioManager.Instance.PlaySoundByName("new recipe", 25f, 1f);
            }
        }

        /// <summary>
        /// Only sends a craft request with the recipe id and count as shorts; nothing changes
        /// locally here.
        /// </summary>
        public void CraftItem(RecipeAsset recipeAsset, int count)
        {
            CraftItemPacket packet = new CraftItemPacket();
            packet.ActorId = id;
            packet.RecipeId = (short)recipeAsset.uniqueId;
            packet.Count = (short)count;
            NetworkManager.Instance.Client.Socket.Send(NeoOpCode.CRAFTITEM, packet);
        }

        void Zoom()
        {
            // Forwards the zoom only when cameraZoom is above 1 or below cameraZoomMax.
            if (cameraZoom > 1f || cameraZoom < cameraZoomMax)
            {
                followCamera.Zoom(cameraZoom);
            }
        }

        /// <summary>
        /// Order matters: input is processed first, so the cursors and crosshair use this frame's
        /// aim.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            ProcessInput();
            if (MapManager.Instance.PlacementMode) {
                MoveTileCursor();
                
            }
            if (MapManager.Instance.ShovelMode) {
                MoveShovelCursor();
            }
            Aim();

            if (currentInteractable != null) {
                // An interaction ends when its target is destroyed or the distance exceeds
                // MinDistance; StopInteract is told which of the two happened.
                if (currentInteractable.Destroyed() || Vector2.Distance(currentInteractable.GetPosition(), position) > currentInteractable.MinDistance()) {
                    currentInteractable.StopInteract(this, currentInteractable.Destroyed());
                    currentInteractable = null;
                }
            }
        }

        /// <summary>
        /// Sends movementSpeedCurrent after the base call has set it, so the server gets the value
        /// actually in use.
        /// </summary>
        protected override void SetMovementSpeed(float speed)
        {
            base.SetMovementSpeed(speed);
            PlayerUpdate packet = new PlayerUpdate
            {
                updateType = PlayerUpdate.UpdateType.Speed,
                guid = guid,
                speed = movementSpeedCurrent
            };
            NetworkManager.Instance.Client.Socket.Send(NeoOpCode.SPAWNER, packet);
        }

        public void SetNetworkState()
        {
            PlayerUpdate packet = new PlayerUpdate
            {
                updateType = PlayerUpdate.UpdateType.State,
                guid = guid,
                state = state
            };
            NetworkManager.Instance.Client.Socket.Send(NeoOpCode.SPAWNER, packet);
        }

        public void SetupInput()
        {
            // Called from Awake; the Rewired player is looked up by inputId.
            input = ReInput.players.GetPlayer(inputId);
        }

        public void ClearInput()
        {
            // With input null, ProcessInput returns immediately and the player ignores all
            // controls.
            input = null;
        }

        /// <summary>
        /// Polls every Rewired action once per frame. Movement packets are sent only on a change of
        /// direction, and aim is refreshed only outside inventory mode.
        /// </summary>
        private void ProcessInput()
        {
            if (input == null)
            {
                return;
            }

            if (input.GetButtonDown("NoClip"))
            {
                NoClip();
            }

            if (input.GetButtonDown("ToggleUI"))
            {
                // ToggleUI returns whether the UI is now visible; the crosshair is shown only if
                // it is and neither inventory nor placement mode is active.
                if (IngameUIManager.Instance.ToggleUI()) {
                    crosshair.SetActive(!inventoryMode && !MapManager.Instance.PlacementMode);
                }
                else {
                    crosshair.SetActive(false);
                }
            }

            // These keys only change the fallback weapon used when the selected slot is empty; it
            // is not equipped until the slot is next re-evaluated.
            if (input.GetButtonDown("WeaponFists"))
            {
                defaultMainHand = weaponFists;
            }

            if (input.GetButtonDown("WeaponFlamethrower"))
            {
                defaultMainHand = weaponFlamethrower;
            }
            // Rotation works only in placement mode with the inventory closed, and placeability is
            // rechecked at once for the new rotation.
            if (input.GetButtonDown("RotateClockwise") && MapManager.Instance.PlacementMode && IngameUIManager.Instance.state == IngameUIManager.InventoryState.Closed) {
                tileCursor.Rotate(true);
                tileCursor.CheckPlaceable(TileCursorPos);
            }

            if (input.GetButtonDown("Flashlight"))
            {
                ToggleFlashlight();
            }
            
            if(IsActionAllowed(ActionType.Movement))
            {
                // The deadzone is applied after normalizing and the result is not renormalized:
                // raw (0.9, 0.3) normalizes to about (0.949, 0.316), y falls under 0.33 and
                // becomes 0, leaving (0.949, 0).
                inputMove = new Vector2(input.GetAxis("Move Horizontal"), input.GetAxis("Move Vertical")).normalized;
                if (Mathf.Abs(inputMove.x) < deadzone.x)
                {
                    inputMove.x = 0;
                }
                if (Mathf.Abs(inputMove.y) < deadzone.y)
                {
                    inputMove.y = 0;
                }

                // If movementDirection was changed elsewhere since the last send, the last sent
                // value is reset to zero so the new direction is always sent below.
                if (lastMovementDirection != movementDirection)
                {
                    lastMovementDirection = Vector2.zero;
                }

                movementDirection = inputMove;

                if (movementDirection.x != lastMovementDirection.x || movementDirection.y != lastMovementDirection.y)
                {
                    PlayerUpdate packet = new PlayerUpdate
                    {
                        updateType = PlayerUpdate.UpdateType.Movement,
                        guid = guid,
                        mx = movementDirection.x,
                        my = movementDirection.y,
                    };
                    // When an axis stops, the packet carries the player's position on that axis.
                    // For example, going from (1, 0) to (0, 0) sets updateX and sends
                    // transform.position.x.
                    if (movementDirection.x == 0 && lastMovementDirection.x != 0)
                    {
                        packet.updateX = true;
                        packet.x = transform.position.x;
                    }
                    if (movementDirection.y == 0 && lastMovementDirection.y != 0)
                    {
                        packet.updateY = true;
                        packet.y = transform.position.y;
                    }
                    NetworkManager.Instance.Client.Socket.Send(NeoOpCode.SPAWNER, packet);
                    lastMovementDirection = movementDirection;
                }
            }

            if (input.GetButtonDown("Interact"))
            {
                // Casts from the mouse's world point with a zero direction, so only colliders
                // under the cursor on the Interactable layer are hit.
                int layerMask = 1 << LayerMask.NameToLayer("Interactable");
                RaycastHit2D[] hits = Physics2D.RaycastAll(GetMouseAim(), Vector2.zero, -10000, layerMask);
                foreach(RaycastHit2D hit in hits) {
                    if (hit.collider != null && hit.rigidbody != null)
                    {
                        IInteractable interactable = hit.rigidbody.GetComponent<IInteractable>();
                        if (interactable != null)
                        {
                            ProcessInputAim();
                            if (Vector2.Distance(interactable.GetPosition(), position) < interactable.MinDistance()) {

                                // Clicking the current interaction again skips this hit and keeps
                                // the existing interaction.
                                if (currentInteractable == interactable) {
                                    continue;
                                }
                                else {
                                    // Only one interaction is kept at a time: the previous one is
                                    // stopped, and UI interactions also clear the external
                                    // inventory panel.
                                    if (currentInteractable != null) {
                                        currentInteractable.StopInteract(this, false);
                                        if (currentInteractable.GetInteractionType() == InteractionType.UI) {
                                            IngameUIManager.Instance.ResetExternalInventory();
                                        }
                                        currentInteractable = null;
                                    }
                                }

                                interactable.Interact(this, false);
                                // Interactables that need no StopInteract are fire-and-forget and
                                // are not tracked.
                                if (interactable.NeedsStopInteract()) {
                                    currentInteractable = interactable;
                                }

                                // Only the first in-range hit is used.
                                break;
                            }

                            // Reached for each hit interactable that is out of range, so several
                            // out-of-range hits each log and play the sound.
                            IngameUIManager.Instance.ChatlogUI.Log("Out of range, get closer to interact");
                            AudioManager.Instance.PlaySoundByName("forbidden", position, 25, 1f);

                            
                        }
                    }
                }

            }

            if (input.GetButtonUp("Interact")) {
                
                // Releasing Interact triggers the equipped shield if its slot is filled and
                // enabled; the action is sent to the server with stop set to true, and only when
                // OnAction reports success.
                InventorySlot shieldSlot = equipmentInventory.GetSlotOfArmorType(Items.Armor.ArmorSlot.Shield);
                if (!shieldSlot.isEmpty && !equipmentInventory.IsSlotDisabled(shieldSlot)) {
                    Vector2 position = GetMouseAim(); 
                    if (shieldSlot.itemAsset.OnAction(this, aimDirection, position)) {
                        SendAction(shieldSlot.itemAsset, position, aimDirection, true);
                    }
                }
            }

            if(!inventoryMode)
            {
                if (input.GetButtonDown("NextItem"))
                {
                    int to = inventoryIndex + 1;
                    // Wraps forward: with 10 hotbar slots, index 9 goes to 0.
                    to %= hotbarSlots;
                    ChangeHotbarSlot(to);
                }
                if (input.GetButtonDown("PrevItem"))
                {
                    int to = inventoryIndex - 1;
                    // Wraps backward: index 0 goes to hotbarSlots - 1.
                    if (to < 0)
                    {
                        to = hotbarSlots - 1;
                    }
                    ChangeHotbarSlot(to);
                }
            }

            if(!inventoryMode)
            {
                ProcessInputAim();
            }

            // Attack state is latched: it is set once while the button is held and cleared on
            // release, and each change is sent to the server.
            if (input.GetButton("Attack") && IsActionAllowed(ActionType.Attack) && !inventoryMode && !isAttacking) {
                SetAttackState(true);
            }
            if (input.GetButtonUp("Attack") && isAttacking) {
                SetAttackState(false);
            }

            // A new jump needs jumpDelay seconds since jumpStart, on top of not already jumping.
            if (input.GetButtonDown("Jump") && IsActionAllowed(ActionType.Jump) && !isJumping && jumpStart + jumpDelay < Time.time)
            {
                Jump();
            }

            if (input.GetButtonDown("Inventory"))
            {
                IngameUIManager.Instance.ToggleInventory();
            }

            // Throws the whole stack of the selected slot, only while the inventory is closed.
            if (input.GetButtonDown("ThrowItem") && IngameUIManager.Instance.state == IngameUIManager.InventoryState.Closed) {
                InventorySlot slot = inventory.GetSlotByIndex(inventoryIndex);
                if (!slot.isEmpty) {
                    inventory.DropItemFromInventoryClient(slot, slot.count);
                }
            }

            if (input.GetButtonDown("Hotbar0"))
            {
                ChangeHotbarSlot(0);
            }
            if (input.GetButtonDown("Hotbar1"))
            {
                ChangeHotbarSlot(1);
            }
            if (input.GetButtonDown("Hotbar2"))
            {
                ChangeHotbarSlot(2);
            }
            if (input.GetButtonDown("Hotbar3"))
            {
                ChangeHotbarSlot(3);
            }
            if (input.GetButtonDown("Hotbar4"))
            {
                ChangeHotbarSlot(4);
            }
            if (input.GetButtonDown("Hotbar5"))
            {
                ChangeHotbarSlot(5);
            }
            if (input.GetButtonDown("Hotbar6"))
            {
                ChangeHotbarSlot(6);
            }
            if (input.GetButtonDown("Hotbar7"))
            {
                ChangeHotbarSlot(7);
            }
            if (input.GetButtonDown("Hotbar8"))
            {
                ChangeHotbarSlot(8);
            }
            if (input.GetButtonDown("Hotbar9"))
            {
                ChangeHotbarSlot(9);
            }

            if (input.GetButtonDown("ToggleMiniMap")) {
                ToggleMiniMap();
            }

            if (input.GetButtonDown("ToggleMap")) {
                ToggleMap();
            }
        }

        /// <summary>
        /// Sends the current direction with both axes' positions forced into the packet, then
        /// records the direction as last sent.
        /// </summary>
        private void SyncPositionWithServer() {
            PlayerUpdate packet = new PlayerUpdate
            {
                updateType = PlayerUpdate.UpdateType.Movement,
                guid = guid,
                mx = movementDirection.x,
                my = movementDirection.y,
            };

            packet.updateX = true;
            packet.x = transform.position.x;

            packet.updateY = true;
            packet.y = transform.position.y;
            
            NetworkManager.Instance.Client.Socket.Send(NeoOpCode.SPAWNER, packet);
            lastMovementDirection = movementDirection;
        }

        private void ToggleMiniMap() {
            // Flips the setting between 1 and 0, so any value other than 1 becomes 1, and persists
            // it in PlayerPrefs under MiniMap.
            int val = GameManager.SettingMiniMap == 1 ? 0 : 1;
            GameManager.SettingMiniMap = val;
            PlayerPrefs.SetInt("MiniMap", val);
            if (val == 1) {
                IngameUIManager.Instance.MiniMapUI.Show();
            }
            else if (val == 0) {
                IngameUIManager.Instance.MiniMapUI.Hide();
            }
        }

        private void ToggleMap() {
            // Keeps the open state returned by the UI manager.
            MapOpen = IngameUIManager.Instance.ToggleMap();
        }

        private void ChangeHotbarSlot(int to)
        {
            InventorySlot slot = inventory.GetSlotByIndex(inventoryIndex);
            // Listeners get the old index first, then the new one, before the item is equipped.
            SelectedItemSlotWillChange?.Invoke(inventoryIndex);

            SelectedItemSlotChanged?.Invoke(to);

            slot = inventory.GetSlotByIndex(to);

            if (slot.isEmpty) {
                EquipItem(defaultMainHand);
            }
            else {
                EquipItem(slot.itemAsset);
            }
            // Equipping happens before inventoryIndex is updated, and the tile cursor listeners
            // are re-fired for the new item.
            RefreshTileCursor();

            inventoryIndex = to;

            SetMainHand(slot.itemAsset);

            AudioManager.Instance.PlaySoundByName("hotbar", 25, 1f);
        }

        /// <summary>
        /// Listener for UI state changes: any state other than Closed counts as inventory mode.
        /// Closing also ends a UI-type interaction and clears the external inventory. The mouse
        /// pointer is shown and the crosshair hidden while in inventory mode, and an ongoing attack
        /// is stopped.
        /// </summary>
        public void SetInventoryMode(IngameUIManager.InventoryState state)
        {
            if (state != IngameUIManager.InventoryState.Closed)
            {
                inventoryMode = true;
            }
            else
            {
                Debug.Log("exited InventoryMode");
                inventoryMode = false;

                if (currentInteractable != null)
                {

                    if (currentInteractable.GetInteractionType() == InteractionType.UI)
                    {
                        Debug.Log("ineractable not null");
                        currentInteractable.StopInteract(this, false);
                        currentInteractable = null;
                        IngameUIManager.Instance.ResetExternalInventory();
                    }
                }
            }

            GameManager.Instance.ToggleMousePointer(inventoryMode);
            crosshair.SetActive(!inventoryMode && !MapManager.Instance.PlacementMode);
            if (inventoryMode && isAttacking)
            {
                SetAttackState(false);
            }
        }

        protected override void Jump()
        {
            // After the local jump starts, an analytics event is recorded and the server is told.
            base.Jump();
            Analytics.CustomEvent("jump");

            //Send Jump to server
            PlayerUpdate packet = new PlayerUpdate
            {
                updateType = PlayerUpdate.UpdateType.Jump,
                guid = guid,
            };
            NetworkManager.Instance.Client.Socket.Send(NeoOpCode.SPAWNER, packet);
        }

        protected override void JumpSFX()
        {
            AudioManager.Instance.PlayOneShot(sfxJump, 0.4f, 1f, AudioType.Sfx);
        }

        /// <summary>
        /// Toggles no-clip: on switches to run speed and adds the NoClip state, off restores walk
        /// speed and removes it. Each branch sends the speed packet from SetMovementSpeed and then
        /// the full state.
        /// </summary>
        private void NoClip()
        {
            noClip = !noClip;
            if (noClip)
            {
                SetMovementSpeed(movementSpeedRun);
                AddState(State.NoClip);
                SetNetworkState();
            } else
            {
                SetMovementSpeed(movementSpeedWalk);
                RemoveState(State.NoClip);
                SetNetworkState();
            }
        }

        private void ToggleFlashlight()
        {
            // Looks up the child named Point Light on every toggle and matches its active flag to
            // the new state.
            flashlight = !flashlight;
            if (flashlight)
            {
                transform.Find("Point Light").gameObject.SetActive(true);
            } else
            {
                transform.Find("Point Light").gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Sets the flag locally first, then sends it.
        /// </summary>
        private void SetAttackState(bool state)
        {
            isAttacking = state;
            SendAttackState();
        }

        private void SendAttackState()
        {
            PlayerUpdate packet = new PlayerUpdate
            {
                updateType = PlayerUpdate.UpdateType.Attack,
                guid = guid,
                isAttacking = isAttacking,
            };
            NetworkManager.Instance.Client.Socket.Send(NeoOpCode.SPAWNER, packet);
        }

        private void SendAttackState(ItemAsset item, Vector2 direction)
        {
            PlayerUpdate packet = new PlayerUpdate
            {
                updateType = PlayerUpdate.UpdateType.Attack,
                guid = guid,
            };
            NetworkManager.Instance.Client.Socket.Send(NeoOpCode.SPAWNER, packet);
        }

        /// <summary>
        /// The action packet always uses id 0 and the player's id as owner. For placement, position
        /// is the tile and direction carries the rotation in x.
        /// </summary>
        private void SendAction(ItemAsset item, Vector2 position, Vector2 direction, bool stop)
        {
            ItemAction itemAction = new ItemAction
            {
                id = 0,
                ownerId = id,
                itemId = (short) item.uniqueId,
                x = position.x,
                y = position.y,
                mx = direction.x,
                my = direction.y,
                stop = stop
            };
            NetworkManager.Instance.Client.Socket.Send(NeoOpCode.ITEMACTION, itemAction);
        }

        /// <summary>
        /// Runs the equipped item's action at most once per delay, where delay = max(0.1,
        /// MainHand.delay - Agility / 100). For example, delay 0.5 with Agility 20 gives 0.3 s, and
        /// Agility 60 clamps to 0.1 s. Placeables target the tile cursor, shovels the clamped
        /// shovel tile, and all other items the mouse point. Each sends an ItemAction only when
        /// OnAction returns true.
        /// </summary>
        protected override void HandleAttack()
        {
            if (inventoryMode)
            {
                return;
            }

            float agilityBonus = stats.Agility / 100f;
            float delay = Mathf.Max(0.1f, MainHand.delay - agilityBonus);

            if (lastAction >= Time.time - delay)
            {
                return;
            }
            if (!HasState(State.Attacking))
            {
                AddState(State.Attacking);
            }

            // The timestamp is taken before the action runs, so a failed OnAction still consumes
            // the delay.
            lastAction = Time.time;

            aimDirection = inputAim - new Vector2(transform.position.x, transform.position.y);
            Vector2 position;

            if (MainHand is PlaceableItemAsset) {
                if (tileCursor.placeable) {
                    position = new  Vector2(TileCursorPos.x, TileCursorPos.y);
                    float rot = (int)tileCursor.rotation;
                    // The asset is kept before OnAction, so the sent item id matches the item used
                    // even if MainHand changes during OnAction.
                    ItemAsset asset = MainHand;
                    if (MainHand.OnAction(this, aimDirection, new Vector3(TileCursorPos.x, TileCursorPos.y, 1)))
                    {
                        SendAction(asset, position, new Vector2(rot, 0f), false);
                    }
                    // The place sound plays even when OnAction returns false; only an unplaceable
                    // cursor plays the forbidden sound.
                    AudioManager.Instance.PlaySoundByName("place", (Vector2)tileCursor.transform.position, 25, 1f);
                }
                else {
                    AudioManager.Instance.PlaySoundByName("forbidden", (Vector2)tileCursor.transform.position, 25, 1f);
                }
            }
            else if (MainHand is ShovelItemAsset) {
                position = new Vector2(ShovelCursorPos.x, ShovelCursorPos.y);
                if (MainHand.OnAction(this, aimDirection, new Vector3(ShovelCursorPos.x, ShovelCursorPos.y, 1)))
                {
                    SendAction(MainHand, position, aimDirection, false);
                }
            }
            else {
                position = GetMouseAim();
                if (MainHand.OnAction(this, aimDirection, position)) {
                    SendAction(MainHand, position, aimDirection, false);
                }
            }
            base.HandleAttack();
        }

        private void EnterPlacementMode(TileAsset tileAsset) {
            
            // Shows the tile cursor, gives it the tile to place and checks placeability at the
            // current tile at once instead of waiting for the cursor to move.
            tileCursor.gameObject.SetActive(true);
            tileCursor.SetTileAsset(tileAsset);
            tileCursor.CheckPlaceable(TileCursorPos);
        }

        private void ExitPlacementMode() {
            tileCursor.gameObject.SetActive(false);
            // The crosshair comes back only outside inventory mode.
            if (!inventoryMode) {
                crosshair.SetActive(true);
            }
        }

        private void EnterShovelMode(ShovelItemAsset shovelItemAsset) {

            // Same pattern for the shovel cursor, checked at the clamped shovel position.
            shovelCursor.gameObject.SetActive(true);
            shovelCursor.SetShovelAsset(shovelItemAsset);
            shovelCursor.CheckShovelable(ShovelCursorPos);
        }

        private void ExitShovelMode() {
            shovelCursor.gameObject.SetActive(false);
        }

        private void ProcessInputAim() {
            inputAim = GetMouseAim();
        }

        private Vector3 GetMouseAim() {
            // Mouse screen position with z set to 10 before projecting onto the world plane.
            Vector3 position = Input.mousePosition;
            position.z = 10f;
            return GetWorldPositionOnPlane(position);
        }

        public Vector3 GetWorldPositionOnPlane(Vector3 screenPosition)
        {
            // Intersects the camera ray through the screen point with the plane z = 0.99 (normal
            // +z) and returns the hit point; a red debug line shows the ray for 0.1 s.
            Ray ray = cursorCamera.ScreenPointToRay(screenPosition);
            Plane xy = new Plane(Vector3.forward, new Vector3(0f, 0f, 0.99f));
            float distance;
            xy.Raycast(ray, out distance);
            Debug.DrawLine(ray.origin, ray.origin + distance * ray.direction, Color.red, 0.1f);
            return ray.GetPoint(distance);
        }

        private void Aim()
        {
            // The crosshair sits at z = 0.98, just off the aim plane at 0.99.
            crosshair.transform.position = new Vector3(inputAim.x, inputAim.y, 0.98f);
        }

        private void MoveTileCursor() {

            // Fires only when the floored tile changes. Resetting lastAction lets the next
            // placement happen at once without waiting for the attack delay.
            if (TileCursorPos != tileCursorPosLast) {
                lastAction = 0;
                OnTileCursorMoved?.Invoke(TileCursorPos);
                tileCursorPosLast = TileCursorPos;
            }
        }

        private void MoveShovelCursor() {
            if (ShovelCursorPos != shovelCursorPosLast) {
                // The shovel cursor object is moved here, at z = 0.9, while the tile cursor's
                // position is left to OnTileCursorMoved listeners.
                shovelCursor.transform.position = new Vector3(ShovelCursorPos.x, ShovelCursorPos.y, 0.9f);
                OnShovelCursorMoved?.Invoke(ShovelCursorPos);
                shovelCursorPosLast = ShovelCursorPos;
            }
        }

        private void RefreshTileCursor() {
            // Re-fires the event with an unchanged position so listeners see it again after a map
            // change or hotbar switch.
            OnTileCursorMoved?.Invoke(TileCursorPos);
        }

        private void RefreshShovelCursor() {
            OnShovelCursorMoved?.Invoke(ShovelCursorPos);
        }

        public override void Destroy()
        {
            // Removes exactly the six handlers added in Awake before the base teardown, so
            // MapManager keeps no references to this player.
            MapManager.Instance.OnEnterPlacementMode -= EnterPlacementMode;
            MapManager.Instance.OnExitPlacementMode -= ExitPlacementMode;
            MapManager.Instance.OnEnterShovelMode -= EnterShovelMode;
            MapManager.Instance.OnExitShovelMode -= ExitShovelMode;
            MapManager.Instance.OnMapChanged -= RefreshTileCursor;
            MapManager.Instance.OnMapChanged -= RefreshShovelCursor;
            base.Destroy();
        }

        protected override void Kill()
        {
            // After the base death handling, a death sound plays at the player's position and an
            // analytics event is recorded.
            base.Kill();
            AudioManager.Instance.PlaySoundByName("death", position, 25, 1f);
            Analytics.CustomEvent("Player Death");
        }
    }
}
