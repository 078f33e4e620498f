/*
 * Builds a category tree of the catalog's tile assets and feeds it to a VirtualizingTreeView. Each
 * asset's MapEditorCategory is split on '/' into nested CategoryData nodes, which are created on
 * demand and found again by their full path in a flat list. Top-level nodes go into the tree's
 * root list, and assets with an empty category collect in a "No Category" node appended last. The
 * tree view's events are hooked in Awake and unhooked in OnDestroy: binding fills each row's
 * label, icon and toggle listener, expanding hands back a category's children, and drop moves
 * items between the root and child lists.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Battlehub.UIControls;
using Glade.Editor.Map;
using Glade.Map;

namespace Glade.Editor.UI {
    public class TileAssetTreeView : MonoBehaviour {
		private VirtualizingTreeView m_treeView;
        /// <summary>
        /// Flat list of created category nodes that GetCategoryByPath searches linearly; the tree
        /// shape lives only in the nodes' Children lists.
        /// </summary>
        private List<CategoryData> categories = new List<CategoryData>();

        /// <summary>
        /// Root-level rows given to the tree view; dropping an item at root level also edits this
        /// list.
        /// </summary>
        private List<ListData> m_items;

        private void Awake()
		{
			m_treeView = GetComponent<VirtualizingTreeView>();
            m_treeView.ItemDataBinding += OnItemDataBinding;
            m_treeView.ItemExpanding += OnItemExpanding;
            m_treeView.ItemDrop += OnItemDrop;
            
            m_items = new List<ListData>();
		}

        private void Start()
        {
            SetupTiles();
        }

        private void SetupTiles()
        {
            // Never added to categories, so path lookups never return it; it is added to the root
            // after the loop, so it shows as the last row.
            CategoryData defaultCategory = new CategoryData("No Category", "");

            for (int i = 0; i < MapEditor.Instance.tileCatalog.Tiles.Count; i++)
            {
                TileAsset asset = MapEditor.Instance.tileCatalog.Tiles[i];
                if (asset == null) { continue; }

                if (asset.MapEditorCategory != "") {
                    // Nested path such as "Nature/Trees", split into ["Nature", "Trees"].
                    if (asset.MapEditorCategory.Contains("/")) { //tile has path
                        string[] split = asset.MapEditorCategory.Split(new char[] { '/' });
                        CategoryData path = GetCategoryByPath(asset.MapEditorCategory);

                        //split path

                        if (path == null) {
                            string focusedPath = "";
                            CategoryData parent = null; 
                            // Walks the segments, building the path prefix: "Nature" first, then
                            // "Nature/Trees", reusing any node that already exists and creating
                            // the rest.
                            for (int j = 0; j < split.Length; j++) {
                                if (j == 0) {
                                    focusedPath += split[j];
                                }
                                else {
                                    focusedPath += "/" + split[j];
                                }

                                CategoryData currentCategory = GetCategoryByPath(focusedPath);
                                if (currentCategory == null) {                                    
                                    currentCategory = new CategoryData(split[j], focusedPath);
                                    categories.Add(currentCategory);

                                    if (j == 0) { //0 is parent category
                                        m_items.Add(currentCategory);
                                    }
                                    else { //children categories
                                        // For j > 0, parent always holds the node from the
                                        // previous segment.
                                        parent.Children.Add(currentCategory);
                                    }                                    
                                }
                                parent = currentCategory;
                            }

                            // After the loop, parent is the deepest node, here "Nature/Trees",
                            // which receives the tile.
                            path = parent;
                        }

                        categories.Add(path);
                        path.Children.Add(new TileAssetData(asset));
                    }
                    else { //tile doesn't have path, regular category
                        // For a single-segment category the path equals the name, so the name
                        // itself is the lookup key.
                        CategoryData data = GetCategoryByPath(asset.MapEditorCategory);
                        if (data == null) {
                            CategoryData newCategory = new CategoryData(asset.MapEditorCategory, asset.MapEditorCategory);
                            newCategory.Children.Add(new TileAssetData(asset));
                            categories.Add(newCategory);
                            m_items.Add(newCategory);
                        }
                        else {
                            data.Children.Add(new TileAssetData(asset));
                        }
                    }
                }
                else {
                    defaultCategory.Children.Add(new TileAssetData(asset));
                } 
            }

            m_items.Add(defaultCategory);
            // Assigned only after the whole tree is built, so the view gets the finished root
            // list.
            m_treeView.Items = m_items;
        }

        private void OnDestroy()
		{
			if(m_treeView != null)
			{
				m_treeView.ItemDataBinding -= OnItemDataBinding;
                m_treeView.ItemExpanding -= OnItemExpanding;
                m_treeView.ItemDrop -= OnItemDrop;
            }
		}

        private void OnItemDataBinding(object sender, VirtualizingTreeViewItemDataBindingArgs e) {
            // A presenter is reused for other items, so the listener of the item it showed before goes.
            e.ItemPresenter.GetComponent<Toggle>().onValueChanged.RemoveAllListeners();
            if(e.Item is TileAssetData) {
                TileAssetData data = (TileAssetData)e.Item;
                
                Text text = e.ItemPresenter.GetComponentInChildren<Text>(true);
                text.text = data.Name;

                // Relies on the row prefab having at least five Image components; the fifth serves
                // as the icon slot.
                Image img = e.ItemPresenter.GetComponentsInChildren<Image>()[4];
                img.sprite = data.asset.GetSprite();
                img.color = Color.white;

                // Changing the toggle passes its new value to the asset data's SelectItemAsset.
                e.ItemPresenter.GetComponent<Toggle>().onValueChanged.AddListener(data.SelectItemAsset);

                e.HasChildren = data.Children.Count > 0;
            }
            else {
                CategoryData data = (CategoryData)e.Item;

                Text text = e.ItemPresenter.GetComponentInChildren<Text>(true);
                text.text = data.Name;

                Image img = e.ItemPresenter.GetComponentsInChildren<Image>()[4];
                // Category rows hide the icon by making it fully transparent, which leaves any
                // sprite from a reused presenter in place.
                img.color = new Color(0, 0, 0, 0);

                e.HasChildren = data.Children.Count > 0;
            }            
        }
        public CategoryData GetCategoryByPath(string path) {
            foreach(CategoryData data in categories) {
                // Exact, case-sensitive match; the first matching entry wins.
                if(data.Path == path) {
                    return data;
                }
            }
            return null;
        }

        private void OnItemExpanding(object sender, VirtualizingItemExpandingArgs e) {
            // Only CategoryData items may expand; any other item type reporting children would
            // fail this cast.
            CategoryData data = (CategoryData)e.Item;
            e.Children = data.Children;
        }
        private void OnItemDrop(object sender, ItemDropArgs args) {
            // Drops that land outside any target are ignored.
            if(args.DropTarget == null) {
                return;
            }
            // Tells the standard drop handler how to read and set an item's parent and how to
            // find, remove and insert the item in its parent's child list.
            m_treeView.ItemDropStdHandler<CategoryData>(args,
                item => item.Parent,
                (item, parent) => item.Parent = parent,
                (item, parent) => ChildrenOf(parent).IndexOf(item),
                (item, parent) => ChildrenOf(parent).Remove(item),
                (item, parent, i) => ChildrenOf(parent).Insert(i, item));
        }

        private List<ListData> ChildrenOf(CategoryData parent) {
            // A null parent means root level, so root moves act on m_items.
            if (parent == null) {
                return m_items;
            }
            return parent.Children;
        }
    }
}
