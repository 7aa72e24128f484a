/*
 * An ObservableCollection that also maps each item's key, taken from the caller's function, to the
 * item's current index, so TryGetItem finds an item without searching. Each override lets the base
 * class change the list and raise its events first, then rewrites the indexes of the items that
 * moved. When keys repeat, the map keeps whichever index was written last.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RenveDex.Helpers
{
	public class KeyedObservableCollection<TKey, TItem> : ObservableCollection<TItem>
	{
		private readonly Dictionary<TKey, int> _indexesDictionary;
		private readonly Func<TItem, TKey> _keyRetriever;

		public KeyedObservableCollection(Func<TItem, TKey> keyRetriever)
		{
			_indexesDictionary = new Dictionary<TKey, int>();
			_keyRetriever = keyRetriever;
		}

		private TKey GetItemKey(TItem item)
		{
			if (item == null)
			{
				return default(TKey);
			}

			return _keyRetriever(item);
		}

		private void UpdateItemIndex(TItem item, int index)
		{
			TKey key = GetItemKey(item);
			// Null keys are never stored. For a value-type key, a null item maps to default(TKey),
			// and that key is stored.
			if (key == null)
			{
				return;
			}

			if (_indexesDictionary.ContainsKey(key))
			{
				_indexesDictionary[key] = index;
			}
			else
			{
				_indexesDictionary.Add(key, index);
			}
		}

		protected override void ClearItems()
		{
			base.ClearItems();
			_indexesDictionary.Clear();
		}

		protected override void InsertItem(int index, TItem item)
		{
			base.InsertItem(index, item);
			// Every item from the insert point onward shifts up by one: inserting at 1 into [a, b,
			// c] sets b to 2 and c to 3.
			for (int i = index; i < this.Count; i++)
			{
				UpdateItemIndex(this[i], i);
			}
		}

		protected override void MoveItem(int oldIndex, int newIndex)
		{
			TItem item = this[oldIndex];
			base.MoveItem(oldIndex, newIndex);
			// Only the span between the two positions changes: moving index 4 to 1 rewrites
			// indexes 1 through 4.
			for (int i = Math.Min(oldIndex, newIndex); i <= Math.Max(oldIndex, newIndex); i++)
			{
				UpdateItemIndex(this[i], i);
			}
		}

		protected override void RemoveItem(int index)
		{
			TItem item = this[index];
			TKey key = GetItemKey(item);

			base.RemoveItem(index);

			// The key is removed before the tail is reindexed, so a later item with the same key
			// is written back at its new index.
			if (key != null && _indexesDictionary.ContainsKey(key))
			{
				_indexesDictionary.Remove(key);
			}

			for (int i = index; i < this.Count; i++)
			{
				UpdateItemIndex(this[i], i);
			}
		}

		protected override void SetItem(int index, TItem item)
		{
			TKey oldKey = GetItemKey(this[index]);
			base.SetItem(index, item);
			int oldIndex;
			// The old key is dropped only if it still points at this slot.
			if (oldKey != null && _indexesDictionary.TryGetValue(oldKey, out oldIndex) && oldIndex == index)
			{
				_indexesDictionary.Remove(oldKey);
			}
			UpdateItemIndex(item, index);
		}

		public bool TryGetItem(TKey key, out TItem item)
		{
			item = default(TItem);

			if (key == null)
			{
				return false;
			}

			int index;
			if (_indexesDictionary.TryGetValue(key, out index))
			{
				if (index < 0 || index >= this.Count)
				{
					return false;
				}

				item = this[index];
				return true;
			}

			return false;
		}

		public bool ContainsKey(TKey key)
		{
			return key != null && _indexesDictionary.ContainsKey(key);
		}

		/// <summary>
		/// Only an existing key is replaced. A null key, a null item or an unknown key is ignored,
		/// and nothing is ever added.
		/// </summary>
		public void UpdateItem(TKey key, TItem newItem)
		{
			if (newItem == null || key == null)
			{
				return;
			}

			int index;
			if (_indexesDictionary.TryGetValue(key, out index))
			{
				SetItem(index, newItem);
			}
		}

		public TItem this[TKey key]
		{
			get
			{
				TItem item = default(TItem);
				TryGetItem(key, out item);
				return item;
			}
			set { UpdateItem(key, value); }
		}
	}
}
