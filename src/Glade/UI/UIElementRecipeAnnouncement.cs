/*
 * Queues crafting recipes and shows them one after another as animated cards, then hides itself.
 * Either Announce overload appends to the queue and, if nothing is showing, makes the object
 * appear and starts ShowAllRecipes. While a run is going, new recipes are only appended, and the
 * same loop picks them up. Two RecipeAnnouncement cards alternate, the outgoing one playing
 * Disappear as the incoming one plays Appear, and the run pauses while the canvas is disabled by
 * inventory state changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Glade.UI;
using Glade.Client;
using Glade.Crafting;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace Glade.UI
{
    public class RecipeAnnounceFactory : MonoBehaviour
    {
        List<RecipeAsset> recipeDisplayQueue;
        public RecipeAnnouncement recipeTop;
        public RecipeAnnouncement recipeBottom;
        Animator _animator;
        /// <summary>
        /// True from Appear until Disappear; decides whether a new announcement starts a run or
        /// only joins the queue.
        /// </summary>
        bool visible;
        /// <summary>
        /// Next queue position to show; reset to zero together with the queue clear when the object
        /// starts disabling.
        /// </summary>
        int currentIndex;
        Canvas canvas;

        void Start()
        {
            canvas = GetComponent<Canvas>();
            recipeDisplayQueue = new List<RecipeAsset>();
            _animator = GetComponent<Animator>();
            IngameUIManager.Instance.OnUIStateChanged.AddListener(SetVisibleState);
            // Starts inactive until Appear reactivates it; Start runs once, so the state listener
            // stays registered across later activations.
            gameObject.SetActive(false);
        }


        public void SetVisibleState(IngameUIManager.InventoryState state)
        {
            // Inventory hides the canvas, Closed or ExternalInventory show it, and any other state
            // leaves it unchanged.
            if (state == IngameUIManager.InventoryState.Inventory)
                canvas.enabled = false;
            if (state == IngameUIManager.InventoryState.Closed || state == IngameUIManager.InventoryState.ExternalInventory)
                canvas.enabled = true;
        }

        void Appear()
        {
            gameObject.SetActive(true);
            // Stops a pending DelayedDisable, so an announcement arriving during the one-second
            // fade-out keeps the object active.
            StopAllCoroutines();
            _animator.Play("Appear");
            visible = true;
        }

        void Disappear()
        {
            _animator.Play("Disappear");
            visible = false;
            StartCoroutine(DelayedDisable(1.0f));
        }

        public void Announce(List<RecipeAsset> recipes)
        {
            recipeDisplayQueue.AddRange(recipes);
            Announce();
        }
        public void Announce(RecipeAsset recipe)
        {
            recipeDisplayQueue.Add(recipe);
            Announce();
        }

        void Announce()
        {
            if(!visible)
            {
                Appear();
                StartCoroutine(ShowAllRecipes());
            }
        }

        IEnumerator ShowAllRecipes()
        {
            // The first queued recipe is shown at once on the top card while the bottom card is
            // shifted out of the way.
            recipeTop.SetRecipe(recipeDisplayQueue[0]);
            recipeBottom.Hide();
            currentIndex++;

            // Holds the timed sequence until the canvas is shown again.
            while(!canvas.enabled)
            {
                yield return null;
            }

            yield return new WaitForSeconds(0.5f);
            // Count is reread on each pass, so recipes queued mid-run are shown in the same run.
            // With three recipes and the canvas enabled, the first shows at 0 s, the second at
            // about 3.0 s, the third at about 5.5 s, and Disappear is called at about 8.0 s.
            while(currentIndex < recipeDisplayQueue.Count)
            {
                while(!canvas.enabled)
                {
                    yield return null;
                }
                yield return new WaitForSeconds(2.5f);
                recipeBottom.SetRecipe(recipeDisplayQueue[currentIndex]);
                // Moves the incoming card to sibling position 1, which changes its draw order
                // among its siblings.
                recipeBottom.transform.SetSiblingIndex(1);
                recipeBottom.Appear();
                recipeTop.Disappear();
                currentIndex++;
                // Swaps the cards so recipeTop refers to the card now showing, and the card that
                // just left is reused as the next incoming one.
                RecipeAnnouncement temp = recipeBottom;
                recipeBottom = recipeTop;
                recipeTop = temp;
            }

            // The last recipe stays for 2.5 s before the whole announcement goes away.
            yield return new WaitForSeconds(2.5f);
            Disappear();
        }

        IEnumerator DelayedDisable(float delay)
        {
            // The queue is cleared at once rather than after the delay, so recipes announced
            // during the fade start a fresh run from index zero.
            currentIndex = 0;
            recipeDisplayQueue.Clear();
            yield return new WaitForSeconds(delay);
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// One card that shows a recipe's output item by name and sprite, animated through its own
    /// Animator states.
    /// </summary>
    public class RecipeAnnouncement: MonoBehaviour
    {
        public UnityEngine.UI.Image ItemSprite;
        public UnityEngine.UI.Image CraftingStationSprite;
        public TMPro.TextMeshProUGUI ItemName;
        public Animator Animator;

        public void SetRecipe(RecipeAsset recipeAsset)
        {
            ItemName.SetText(recipeAsset.drop.item.displayName);
            ItemSprite.sprite = recipeAsset.drop.item.sprite;
        }

        public void Appear()
        {
            Animator.Play("Appear");
        }

        public void Disappear()
        {
            Animator.Play("Disappear");
        }

        public void Hide()
        {
            // Moves the card 100 units down from its current position, and the offset accumulates
            // with each call.
            transform.localPosition = transform.localPosition + new Vector3(0.0f, -100.0f, 0.0f);
        }
    }
}
