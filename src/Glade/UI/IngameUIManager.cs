/*
 * The in-game HUD controller is exposed as a static singleton. SetOwner binds it to the local
 * player, wiring the inventory, hotbar, equipment and crafting views, the player health bar and
 * the minimap. An inventory state machine broadcasts each change through OnUIStateChanged. The
 * class also handles chat input sent over the network client, the map overlay, placement-grid
 * fading driven by MapManager events, boss and per-actor health bars, and hiding the whole HUD.
 * Most public methods dereference owner, so SetOwner must run before chat, direction pointers,
 * health updates or external inventories are used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Glade.Actors;
using Glade.Actors.Client;
using Glade.Client;
using Glade.Crafting;
using Glade.Items;
using Glade.Map;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Glade.Audio;
using UnityEngine.Events;
using System.Collections;
using Glade.Map.Client;
using Neo.Networking;
using Neo.Packets;

namespace Glade.UI
{
	public class IngameUIManager : MonoBehaviour
	{
		/// <summary>
		/// Flipped by ToggleUI; starts true to match an active canvas.
		/// </summary>
		bool isVisible = true;
		public TMP_InputField ChatInput;
		public GameObject ChatPlaceholder;
		public GameObject MapOverlay;

		[Serializable]
		public class UIStateChangedEvent : UnityEvent<InventoryState> { }

		public enum InventoryState
		{
			Inventory,
			Closed,
			ExternalInventory
		}
		[Header("Inventory and crafting")]
		public UIStateChangedEvent OnUIStateChanged;
		/// <summary>
		/// Current inventory mode. It decides what ToggleInventory does, which views
		/// TestDropToOtherInventories checks, and whether Update may drop a split stack.
		/// </summary>
		public InventoryState state;
		public CraftingUIFactory uIFactory;
		/// <summary>
		/// Assigned in Awake, so the last awakened manager is the one other code reaches.
		/// </summary>
		public static IngameUIManager Instance;
		public InventoryWorldPlayer InventoryPlayer;
		public InventoryWorldPlayer HotbarPlayer;
		public InventoryWorld EquipmentInventoryPlayer;
		public InventoryWorld ExternalInventory;
		/// <summary>
		/// A single split slot shared by every split; GetSplitInventorySlot resets and reuses it.
		/// </summary>
		public InventorySplitSlotWorld splittedItemSlot;

		[Header("Player Direction/Home Indicator")]
		public GameObject DirectionPointer;

		[Header("Placement Mode")]
		public Material PlacementGridMaterial;

		public AnimationCurve BlendInCurve;
		public AnimationCurve BlendOutCurve;
		Coroutine BlendInCoroutineRef;
		Coroutine BlendOutCoroutineRef;

		/// <summary>
		/// Fade position from 0 to 1, shared by both fade coroutines so a reversed fade resumes
		/// from the current point instead of restarting.
		/// </summary>
		float fadingProgress;
		/// <summary>
		/// Used by the coroutines as the duration in seconds of a full fade.
		/// </summary>
		public float fadingSpeed;

		[Header("Time Display")]
		public Transform ClockPointer;

		[Header("Health/Mana Display")]
		public Image Healthbar;

		public Transform HealthbarText;

		public Image Manabar;

		public Transform ManabarText;

		[Space(10)]
		public StatsDisplay statsDisplay;

		/// <summary>
		/// SmallHealthbars maps each non-owner NetPlayer that has taken an HP change to the
		/// container image created by AddHealthbar.
		/// </summary>
		[Space(10)]
		[Header("Health/Mana Display Enemys")]
		Dictionary<NetPlayer, Image> SmallHealthbars;

		public GameObject SmallHealthbarPrefab;
		public Canvas HpBarCanvas;

		[Header("Health/Mana Display Boss")]
		public GameObject BossHealthbarPrefab;

		/// <summary>
		/// At most one boss bar exists; ShowBossHealthBar reuses it across bosses.
		/// </summary>
		GameObject BossHealthBarInstance;
		Image BossHealthBarFilledImage;

		/// <summary>
		/// The one actor whose OnHpChange drives the boss bar; it is unsubscribed before another
		/// boss replaces it or the bar is hidden.
		/// </summary>
		Actor CurrentBoss;

		public NetPlayer owner { get; private set; }
		public RectTransform UICanvas { get; private set; }
		public Chatlog ChatlogUI { get; private set; }
		public bool ChatInputOpen { get; private set; }

		[Header("New Recipes UI")]
		public RecipeAnnounceFactory RecipeAnnouncer;

		[Header("MiniMap")]
		public MiniMap MiniMapUI;
		bool MapOpen;
		GameObject MapInstance;

		private void Awake()
		{
			Instance = this;
			UICanvas = GetComponent<RectTransform>();
			// A fresh event replaces any serialized one, so listeners must subscribe after Awake.
			OnUIStateChanged = new UIStateChangedEvent();
			SmallHealthbars = new Dictionary<NetPlayer, Image>();
			ChatlogUI = GetComponentInChildren<Chatlog>();

			ChatInput.gameObject.SetActive(false);
			ChatInputOpen = false;
		}

		/// <summary>
		/// Entering placement mode fades the grid in; exiting fades it out.
		/// </summary>
		private void Start()
		{
			MapManager.Instance.OnEnterPlacementMode += FadeIn;
			MapManager.Instance.OnExitPlacementMode += FadeOut;
		}

		public void SetOwner(NetPlayer owner)
		{
			this.owner = owner;
			InventoryPlayer.SetOwner(this.owner);
			// Set before SetOwner, so the flag is already in place when the hotbar view binds to
			// the owner.
			HotbarPlayer.HotbarOnly = true;
			HotbarPlayer.SetOwner(this.owner);
			EquipmentInventoryPlayer.SetInventory(owner.equipmentInventory);
			uIFactory.SetInventory(owner.inventory);
			this.owner.OnHpChange += UpdatePlayerHealthbar;

			//Setup MiniMap
			MiniMapUI.SetOwner(owner);
			// A setting of 1 shows the minimap, 0 hides it, and any other value leaves it as it
			// is.
			if (GameManager.SettingMiniMap == 1)
				MiniMapUI.Show();
			else if (GameManager.SettingMiniMap == 0)
				MiniMapUI.Hide();
		}

		/// <summary>
		/// Gives input back to the player, collapses the log and restores the placeholder; this is
		/// the inverse of ShowChatInput.
		/// </summary>
		void HideChatInput()
		{
			((Player)owner).SetupInput();
			ChatlogUI.HideLogs();
			ChatInput.gameObject.SetActive(false);
			ChatInputOpen = false;
			ChatInput.DeactivateInputField(true);
			ChatPlaceholder.SetActive(true);
		}

		/// <summary>
		/// Clears the player's pending input before focusing the chat field and expanding the log.
		/// </summary>
		void ShowChatInput()
		{
			((Player)owner).ClearInput();
			ChatInput.gameObject.SetActive(true);
			ChatInputOpen = true;
			ChatInput.ActivateInputField();
			ChatInput.Select();
			ChatPlaceholder.SetActive(false);
			ChatlogUI.ShowLogs();
		}

		public void CancelChatInput()
		{
			if (ChatInputOpen)
			{
				HideChatInput();
			}
		}

		/// <summary>
		/// Opening instantiates a new overlay and closing destroys it; returns the new open state.
		/// </summary>
		public bool ToggleMap()
		{
			MapOpen = !MapOpen;
			if (MapOpen)
			{
				MapInstance = Instantiate(MapOverlay);
			}
			else
			{
				Destroy(MapInstance);
			}
			return MapOpen;
		}

		/// <summary>
		/// A closed field opens and returns true. An open field with text sends a ChatMessage
		/// tagged with the owner's guid, then closes. An open empty field just closes. Both close
		/// paths return false.
		/// </summary>
		public bool ToggleChatInput()
		{
			var text = ChatInput.text;

			if (ChatInputOpen)
			{
				if (string.IsNullOrEmpty(text)) HideChatInput();
				else
				{
					var chatMessage = new ChatMessage()
					{
						guid = owner.guid,
							Message = text
					};
					NetworkManager.Instance.Client.Socket.Send(NeoOpCode.ChatMessage, chatMessage);

					// Cleared before hiding so the next open starts empty.
					ChatInput.text = string.Empty;
					HideChatInput();
				}

				return false;
			}

			ShowChatInput();

			return true;
		}

		public void SetCurrentRecipes(List<RecipeAsset> recipes)
		{
			uIFactory.SetRecipeList(recipes);
		}

		public void RefreshRecipes()
		{
			uIFactory.RefreshRecipes();
		}

		/// <summary>
		/// Spawns the pointer at the owner's position, tracking from owner to target; the caller
		/// owns and must destroy the returned instance.
		/// </summary>
		public GameObject SetDirectionPointer(Transform target)
		{
			var instance = Object.Instantiate(DirectionPointer, owner.transform.position, Quaternion.identity);
			instance.GetComponent<DirectionPointer>().Setup(owner.transform, target);
			return instance;
		}

		public void SetMapIcon(Actor player)
		{
			MiniMapUI.AddPlayerIcon(player);
			// The icon is removed automatically when the actor raises OnDestroy.
			player.OnDestroy += RemoveMapIcon;
		}

		public void RemoveMapIcon(Actor player)
		{
			MiniMapUI.RemovePlayerIcon(player);
		}

		/// <summary>
		/// Both open states close; only Closed opens.
		/// </summary>
		public void ToggleInventory()
		{
			switch (state)
			{
				case InventoryState.Inventory:
					CloseInventory();
					break;
				case InventoryState.ExternalInventory:
					CloseInventory();
					break;
				case InventoryState.Closed:
					OpenInventory();
					break;
			}
		}

		public void OpenInventory()
		{
			AudioManager.Instance.PlaySoundByName("inv open", 25.0f, 1f);
			state = InventoryState.Inventory;
			OnUIStateChanged.Invoke(state);
		}

		public void CloseInventory()
		{
			AudioManager.Instance.PlaySoundByName("inv close", 25.0f, 1f);
			state = InventoryState.Closed;
			// Passing null clears the crafting recipe list while the inventory is shut.
			SetCurrentRecipes(null);
			OnUIStateChanged.Invoke(state);
			// An unfinished split is reset so the stack does not stay attached after closing.
			if (splittedItemSlot.IsActive)
			{
				splittedItemSlot.Reset();
			}
		}

		public void ResetExternalInventory()
		{
			Debug.Log("ResettingInventory");
			ExternalInventory.ResetInventory();
		}

		public void OpenExternalInventory(Inventory inventory)
		{
			// The chest sound plays at the owner's position, unlike the inventory sounds.
			AudioManager.Instance.PlaySoundByName("chest open", owner.Position, 25.0f, 1f);
			state = InventoryState.ExternalInventory;
			ExternalInventory.SetInventory(inventory);
			OnUIStateChanged.Invoke(state);
		}

		/// <summary>
		/// Returns to the player inventory rather than to Closed.
		/// </summary>
		public void CloseExternalInventory()
		{
			state = InventoryState.Inventory;
			ResetExternalInventory();
			OnUIStateChanged.Invoke(state);
		}

		/// <summary>
		/// Checks views in priority order: external (only while one is open), then player, then
		/// equipment. The hotbar is not tested, and null means no view contains pos.
		/// </summary>
		public InventoryWorld TestDropToOtherInventories(Vector2 pos)
		{
			if (state == InventoryState.ExternalInventory && ExternalInventory.IsPositionInsideInventory(pos))
			{
				return ExternalInventory;
			}

			if (InventoryPlayer.IsPositionInsideInventory(pos))
			{
				return InventoryPlayer;
			}

			if (EquipmentInventoryPlayer.IsPositionInsideInventory(pos))
			{
				return EquipmentInventoryPlayer;
			}

			return null;
		}

		public InventorySplitSlotWorld GetSplitInventorySlot(InventorySlotWorld originalSlot)
		{
			splittedItemSlot.Reset();
			splittedItemSlot.SetOriginal(originalSlot);
			return splittedItemSlot;
		}

		/// <summary>
		/// Finds the owning view by comparing inventory references, equipment first. A slot
		/// matching no view is ignored. A matching view without that slot throws
		/// KeyNotFoundException from the dictionary indexer.
		/// </summary>
		public void ResetItemslot(InventorySlot slot)
		{
			if (slot.inventory == EquipmentInventoryPlayer.inventory)
			{
				EquipmentInventoryPlayer.itemUiDict[slot].Reparent();
			}
			else if (slot.inventory == ExternalInventory.inventory)
			{
				ExternalInventory.itemUiDict[slot].Reparent();
			}
			else if (slot.inventory == InventoryPlayer.inventory)
			{
				InventoryPlayer.itemUiDict[slot].Reparent();
			}
			else if (slot.inventory == HotbarPlayer.inventory)
			{
				HotbarPlayer.itemUiDict[slot].Reparent();
			}
		}

		public void Update()
		{
			if (state == InventoryState.Inventory || state == InventoryState.ExternalInventory)
			{
				// While a split is active, holding the left button drops it at the cursor on every
				// frame.
				if (Input.GetMouseButton(0) && splittedItemSlot.IsActive)
				{
					splittedItemSlot.DropSplit(Input.mousePosition);
				}
			}

			// Time01 runs 0..1 over a day. For example, 0 gives -180° and 0.25 gives -270°, so the
			// pointer turns clockwise one full circle per day, starting upside down.
			ClockPointer.rotation = Quaternion.Euler(0, 0, (TimeManager.Time01 * -360.0f) - 180);
		}

		/// <summary>
		/// The tile asset is not used. Nothing happens while the HUD canvas is hidden. Both
		/// coroutines are stopped so only one writes fadingProgress.
		/// </summary>
		public void FadeIn(TileAsset tileAsset)
		{
			if (!UICanvas.gameObject.activeSelf)
				return;

			if (BlendOutCoroutineRef != null)
				StopCoroutine(BlendOutCoroutineRef);
			if (BlendInCoroutineRef != null)
				StopCoroutine(BlendInCoroutineRef);

			BlendInCoroutineRef = StartCoroutine(FadeInCoroutine());
		}

		public void FadeOut()
		{
			if (!UICanvas.gameObject.activeSelf)
				return;

			if (BlendOutCoroutineRef != null)
				StopCoroutine(BlendOutCoroutineRef);
			if (BlendInCoroutineRef != null)
				StopCoroutine(BlendInCoroutineRef);

			BlendOutCoroutineRef = StartCoroutine(FadeOutCoroutine());
		}

		IEnumerator FadeInCoroutine()
		{
			// Resumes from the stored progress. With fadingSpeed 2 and progress 0.5, elapsed
			// starts at 1 s, leaving one second of fade.
			for (float elapsedTime = fadingProgress * fadingSpeed;
				elapsedTime < fadingSpeed;
				elapsedTime += Time.deltaTime)
			{
				fadingProgress = elapsedTime / fadingSpeed;
				PlacementGridMaterial.SetFloat("_Transparecny", BlendInCurve.Evaluate(fadingProgress));
				yield return null;
			}

			fadingProgress = 1f;
			PlacementGridMaterial.SetFloat("_Transparecny", 1f);
			yield return null;
		}

		IEnumerator FadeOutCoroutine()
		{
			// Counts down from the stored progress, so a fade-out interrupting a half-finished
			// fade-in takes half the full time.
			for (float remainingTime = fadingProgress * fadingSpeed; remainingTime > 0; remainingTime -= Time.deltaTime)
			{
				fadingProgress = remainingTime / fadingSpeed;
				PlacementGridMaterial.SetFloat("_Transparecny", BlendOutCurve.Evaluate(fadingProgress));
				yield return null;
			}

			fadingProgress = 0.0f;
			PlacementGridMaterial.SetFloat("_Transparecny", 0.0f);
			// Runs only when the fade-out completes; a fade-out stopped by FadeIn leaves the
			// placement objects enabled.
			MapManager.Instance.DisablePlacementModeGameObjects();
			yield return null;
		}

		public void ShowBossHealthBar(Actor boss)
		{
			if (CurrentBoss != null)
				CurrentBoss.OnHpChange -= UpdateBossHealthbar;
			CurrentBoss = boss;
			CurrentBoss.OnHpChange += UpdateBossHealthbar;

			if (BossHealthBarInstance == null)
			{
				BossHealthBarInstance = Instantiate(BossHealthbarPrefab, HpBarCanvas.transform);
			}
			// The 0 argument is unused; the update reads Health from the boss itself to set the
			// initial fill.
			UpdateBossHealthbar(boss, 0);
		}

		public void HideBossHealthBar()
		{
			if (CurrentBoss != null)
				CurrentBoss.OnHpChange -= UpdateBossHealthbar;

			CurrentBoss = null;

			if (BossHealthBarInstance != null)
				Destroy(BossHealthBarInstance);
		}

		void UpdateBossHealthbar(IDamageable damageable, short health)
		{
			// The float cast avoids integer division; e.g. 30 of 120 gives 0.25.
			BossHealthBarInstance.GetComponent<Image>().fillAmount = (float) damageable.Health / damageable.HealthMax;
		}

		public void UpdatePlayerHealthbar(IDamageable actor, short health)
		{
			// Reads the owner's values directly, ignoring both arguments.
			Healthbar.fillAmount = ((float) owner.Health / owner.HealthMax);

			var text = owner.Health + "/" + owner.healthMax;
			foreach (var tmpText in HealthbarText.GetComponentsInChildren<TMP_Text>())
			{
				tmpText.SetText(text);
			}
		}

		/// <summary>
		/// Creates the bar lazily on the actor's first HP change. The bar is hidden when the
		/// reported health equals the maximum, and otherwise shows Health/HealthMax on its child
		/// named Bar.
		/// </summary>
		void UpdateActorHealthbar(IDamageable damageable, short health)
		{
			var actor = damageable as NetPlayer;
			Image healthBarImage;
			if (SmallHealthbars.ContainsKey(actor))
			{
				healthBarImage = SmallHealthbars[actor];
			}
			else
			{
				healthBarImage = AddHealthbar(actor);
			}

			if (health == actor.HealthMax)
			{
				healthBarImage.gameObject.SetActive(false);
			}
			else
			{
				healthBarImage.gameObject.SetActive(true);
				healthBarImage.transform.Find("Bar").GetComponent<Image>().fillAmount = ((float)actor.Health / actor.HealthMax);
			}
		}

		public void RegisterActor(NetPlayer actor)
		{
			// The local player uses the main health bar, so it gets no small bar.
			if (actor == owner) return;

			actor.OnHpChange += UpdateActorHealthbar;
			actor.OnDestroy += RemoveHealthbar;
		}

		public Image AddHealthbar(NetPlayer actor)
		{
			// Parented under the actor's model so it follows it, and placed size.y above the
			// actor's position.
			var healthbar = Instantiate(SmallHealthbarPrefab, actor.model.transform);
			healthbar.transform.position = actor.Position + new Vector2(0, actor.size.y);
			Image barimg = healthbar.transform.Find("Container").GetComponent<Image>();
			// Starts hidden until an HP change below the maximum shows it.
			barimg.gameObject.SetActive(false);
			SmallHealthbars.Add(actor, barimg);
			return barimg;
		}

		/// <summary>
		/// Ignores the owner and actors that never got a bar, so it is safe for OnDestroy to call
		/// it for any registered actor.
		/// </summary>
		public void RemoveHealthbar(IDamageable damageable)
		{
			var actor = damageable as NetPlayer;
			if (actor == owner)
				return;
			if (!SmallHealthbars.ContainsKey(actor))
				return;

			Destroy(SmallHealthbars[actor].gameObject);
			SmallHealthbars.Remove(actor);
		}




		/// <summary>
		/// Hides or shows the canvas, every small health bar, other players' name tags and any NPC
		/// name tags that exist; the local player's tag is left unchanged. Returns the new
		/// visibility.
		/// </summary>
		public bool ToggleUI()
		{
			isVisible = !isVisible;

			UICanvas.gameObject.SetActive(isVisible);

			SmallHealthbars.ToList().ForEach(el => el.Value.gameObject.SetActive(isVisible));

			GameManager.Instance.players.ForEach(el =>
			{
				if (el != GameManager.Instance.player)
					el.nameTag.gameObject.SetActive(isVisible);
			});

			GameManager.Instance.npcs.ForEach(el =>
			{
				if (el.nameTag != null)
					el.nameTag.gameObject.SetActive(isVisible);
			});


			return isVisible;
		}
	}
}
