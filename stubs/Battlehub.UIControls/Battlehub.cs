// Stand-in for Battlehub's virtualizing tree view (Battlehub.UIControls): stores its items and raises its events from Bind, Expand and Drop, the calls a user's scrolling, expanding and dragging would make; nothing is drawn.
using System;
using System.Collections;
using UnityEngine;

namespace Battlehub.UIControls
{
    public enum ItemDropAction { None, SetLastChild, SetPrevSibling, SetNextSibling }

    public class VirtualizingTreeViewItemDataBindingArgs : EventArgs
    {
        public object Item { get; set; }
        public GameObject ItemPresenter { get; set; }
        public bool HasChildren { get; set; }
    }

    public class VirtualizingItemExpandingArgs : EventArgs
    {
        public object Item { get; set; }
        public IEnumerable Children { get; set; }
    }

    public class ItemDropArgs : EventArgs
    {
        public object[] DragItems { get; set; }
        public object DropTarget { get; set; }
        public ItemDropAction Action { get; set; }
    }

    public class VirtualizingTreeView : MonoBehaviour
    {
        public event EventHandler<VirtualizingTreeViewItemDataBindingArgs> ItemDataBinding;
        public event EventHandler<VirtualizingItemExpandingArgs> ItemExpanding;
        public event EventHandler<ItemDropArgs> ItemDrop;

        public IEnumerable Items { get; set; }

        /// <summary>Shows an item in a presenter (a row of the tree) and asks the handlers to fill it in.</summary>
        public VirtualizingTreeViewItemDataBindingArgs Bind(object item, GameObject presenter)
        {
            var args = new VirtualizingTreeViewItemDataBindingArgs { Item = item, ItemPresenter = presenter };
            ItemDataBinding?.Invoke(this, args);
            return args;
        }

        /// <summary>Expands an item: the handlers supply its children, which are returned for binding.</summary>
        public IEnumerable Expand(object item)
        {
            var args = new VirtualizingItemExpandingArgs { Item = item };
            ItemExpanding?.Invoke(this, args);
            return args.Children;
        }

        /// <summary>Drops dragged items on a target, as the end of a drag does.</summary>
        public void Drop(object[] dragItems, object dropTarget, ItemDropAction action)
        {
            ItemDrop?.Invoke(this, new ItemDropArgs { DragItems = dragItems, DropTarget = dropTarget, Action = action });
        }

        /// <summary>
        /// Moves the dragged items of type T under the drop target (as its last child, or its first when no addChild is
        /// given) or beside it, in their dragged order. A null parent stands for the root level.
        /// </summary>
        public void ItemDropStdHandler<T>(ItemDropArgs e, Func<T, T> getParent, Action<T, T> setParent, Func<T, T, int> indexOfChild,
            Action<T, T> removeChild, Action<T, T, int> insertChild, Action<T, T> addChild = null) where T : class
        {
            T target = e.DropTarget as T;
            if (target == null || e.DragItems == null || e.Action == ItemDropAction.None)
            {
                return;
            }
            bool after = e.Action == ItemDropAction.SetNextSibling;
            for (int n = 0; n < e.DragItems.Length; n++)
            {
                T item = e.DragItems[after ? e.DragItems.Length - 1 - n : n] as T;
                if (item == null || item == target)
                {
                    continue;
                }
                removeChild(item, getParent(item));
                if (e.Action == ItemDropAction.SetLastChild)
                {
                    setParent(item, target);
                    if (addChild != null) addChild(item, target); else insertChild(item, target, 0);
                }
                else if (e.Action == ItemDropAction.SetPrevSibling || after)
                {
                    T parent = getParent(target);
                    setParent(item, parent);
                    int index = indexOfChild(target, parent);
                    insertChild(item, parent, after ? index + 1 : index);
                }
            }
        }
    }
}
