/*
 * Small list-backed name/value collections for data binding and lookup. Every lookup is a linear
 * scan that returns the first match, so duplicate names or values are allowed but only the
 * earliest is ever found. A miss gives null or the type's default.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;

using Quest.MaintenancePlan.Interfaces;

namespace Quest.MaintenancePlan.PL.Utils.Objects
{
	public class NamedKeyValueList : List<NamedDescription>
	{
		public NamedKeyValueList()
		{
		}

		public NamedKeyValueList(System.Collections.IList list)
		{
			Assing(list);
		}

		/// <summary>
		/// Replaces the contents: each item's ToString becomes both the name and the value, so a
		/// null item throws.
		/// </summary>
		public void Assing(System.Collections.IList list)
		{
			Clear();
			foreach (object lItem in list)
			{
				Add(lItem.ToString(), lItem.ToString());
			}
		}

		public bool ContainsKey(String value)
		{
			foreach (NamedDescription lItem in this)
			{
				if (lItem.Name.Equals(value))
					return true;
			}
			return false;
		}

		public String Key(Object value)
		{
			foreach (NamedDescription lItem in this)
			{
				if (lItem.Value.Equals(value))
					return lItem.Name;
			}
			return null;
		}

		public Object Value(String key)
		{
			foreach (NamedDescription lItem in this)
			{
				if (lItem.Name.Equals(key))
					return lItem.Value;
			}
			return null;
		}

		public void Add(String name, Object value)
		{
			Add(new NamedDescription(name, value));
		}

		/// <summary>
		/// The binding list wraps a read-only view of this list rather than a copy, so items cannot
		/// be added or removed through it.
		/// </summary>
		public System.Collections.IList ToBindingList()
		{
			return new BindingList<NamedDescription>(new ReadOnlyCollection<NamedDescription>(this));
		}
	}

	[Serializable]
	public class KeyValue<K, V>
	{
		public KeyValue()
			: this(default(K), default(V))
		{
		}

		public KeyValue(K key, V value)
		{
			Name = key;
			Value = value;
		}

		public K Name { get; set; }
		public V Value { get; set; }
	}

	[Serializable]
	public class KeyValueListDescription<K, V> : List<KeyValue<K, V>>
	{
		/// <summary>
		/// Compares against each item's Value, the same test that Key uses.
		/// </summary>
		public bool ContainsKey(V value)
		{
			foreach (KeyValue<K, V> lItem in this)
			{
				if (lItem.Value.Equals(value))
					return true;
			}
			return false;
		}

		/// <summary>
		/// A miss returns default(K), which looks the same as a found item whose Name is
		/// default(K).
		/// </summary>
		public K Key(V value)
		{
			foreach (KeyValue<K, V> lItem in this)
			{
				if (lItem.Value.Equals(value))
					return lItem.Name;
			}
			return default(K);
		}

		public V Value(K key)
		{
			foreach (KeyValue<K, V> lItem in this)
			{
				if (lItem.Name.Equals(key))
					return lItem.Value;
			}
			return default(V);
		}

		public void Add(K key, V value)
		{
			Add(new KeyValue<K, V>(key, value));
		}

		/// <summary>
		/// Appends the same item objects to the target without clearing it, so both lists then
		/// share them.
		/// </summary>
		public void CopyTo(KeyValueListDescription<K, V> to)
		{
			foreach (KeyValue<K, V> lItem in this)
			{
				to.Add(lItem);
			}
		}
	}

	[Serializable]
	public class NamedDescription<V> : KeyValue<String, V>
	{
		public NamedDescription()
			: this(string.Empty, default(V))
		{
		}

		/// <summary>
		/// A null key is stored as an empty string.
		/// </summary>
		public NamedDescription(String key, V value)
			: base(key ?? string.Empty, value)
		{
		}
	}

	[Serializable]
	public class NamedKeyValueList<V> : KeyValueListDescription<String, V>
	{
		public NamedKeyValueList()
		{
		}
	}
}
