/*
 * Holds the limits that belong to a license or to a parent limit, and keeps each added limit's
 * parent collection and license pointing at their owners. Lookups by type, id or position search
 * the whole tree. Each collection's own members are checked before any child collection is
 * entered, so a direct match wins over a nested one. FindLimitByIndex and FlatIndexOf number
 * limits in pre-order across nesting levels, while AcquireReference and ReleaseReference keep a
 * plain counter.
 */
using System;
using System.Reflection;
using System.ComponentModel;
using System.Collections;

namespace DeployLX.Licensing.v3
{
	[Serializable]
	internal sealed class LimitCollection : DeployLX.Licensing.v3.WithEventsCollection
	{
#region Fields
		private SecureLicense _license;
		[NonSerialized]
		private int _modCount;
		private readonly object _owner;
#endregion

		public LimitCollection(SecureLicense license, object owner)
		{
			_license = license;
			_owner = owner;
		}

		public LimitCollection(){}

#region Properties

		public SecureLicense GetLicense()
		{
			return _license;
		}
		public void SetLicense(SecureLicense value)
		{
			Limit owner = _owner as Limit;
			// A collection owned by a limit must stay with that limit's license; any other license
			// throws.
			if(owner != null && value != owner.License) throw new SecureLicenseException("Limits cannot be moved from one license to another.");
			_license = value;
		}
		public object GetOwner()
		{
			return _owner;
		}
		public Limit this[int index]
		{
			get
			{
				return this.InnerList[index] as Limit;
			}
			set
			{
				this.InnerList[index] = value;
			}
		}
		/// <summary>
		/// A type lookup matches subclasses too and searches nested limits.
		/// </summary>
		public Limit this[System.Type type]
		{
			get
			{
				return FindLimitByType(type, true);
			}
		}
		public Limit this[string name]
		{
			get
			{
				return FindLimitByName(name);
			}
		}
#endregion

#region PublicMethods
		public void AddLimit(Limit value)
		{
			this.InnerList.Add(value);
		}
		public void InsertLimit(int index, Limit value)
		{
			this.InnerList.Insert(index, value);
		}
		public void RemoveLimit(Limit value)
		{
			this.InnerList.Remove(value);
		}

		public void CopyLimitsTo(Limit[] array, int index)
		{
			this.InnerList.CopyTo(array, index);
		}

		public int IndexOfLimit(Limit value)
		{
			return this.InnerList.IndexOf(value);
		}
		public bool ContainsLimit(Limit value)
		{
			return this.InnerList.Contains(value);
		}
#endregion

		protected override void OnChanged(ItemChangedEventArgs e)
		{
			Limit limit = e.Element as Limit;
			if(e.Action == CollectionChangeAction.Add)
			{
				// A limit already parented elsewhere keeps its first parent; only its license is
				// reassigned.
				if(limit._parentCollection == null)
				{
					limit._parentCollection = this;
				}
				if(_license != null && limit.License != _license)
				{
					limit.License = _license;
				}
			}
			else if(e.Action == CollectionChangeAction.Remove)
			{
				// Removal clears the parent link only when it points to this collection.
				if(limit._parentCollection == this)
				{
					limit._parentCollection = null;
				}
			}
			base.OnChanged (e);
		}

		internal void AcquireReference()
		{
			System.Threading.Interlocked.Increment(ref _modCount);
		}

		internal bool ReleaseReference()
		{
			_modCount--;
			// Returns true once the count reaches zero or below, for example after one
			// AcquireReference followed by one release.
			return _modCount <= 0;
		}

		public Limit[] FindLimits(System.Type limitType, bool includeSubclasses)
		{
			System.Collections.ArrayList limitList = new ArrayList();
			// Direct members come first in the result, then matches from each child collection in
			// order.
			addLimitsByType(limitList, this, limitType, includeSubclasses);

			object limitArray = limitList.ToArray(typeof(Limit));

			return limitArray as Limit[];
		}

		private static void addLimitsByType(System.Collections.ArrayList limitList, LimitCollection limits, System.Type limitType, bool useAssignableFrom)
		{
			foreach (Limit limit in limits)
			{
				if(useAssignableFrom)
				{
					if(limitType.IsAssignableFrom(limit.GetType()))
					{
						limitList.Add(limit);
					}
				}
				else if(limit.GetType() == limitType)
				{
					limitList.Add(limit);
				}
			}

			foreach (Limit limit in limits)
			{
				if(limit.HasChildLimits)
				{
					addLimitsByType(limitList, limit.ChildLimits, limitType, useAssignableFrom);
				}
			}
		}

		public Limit FindLimitByType(System.Type limitType, bool useAssignableFrom)
		{
			return findLimitByType(limitType, useAssignableFrom, this);
		}

		private static Limit findLimitByType(System.Type limitType, bool useAssignableFrom, LimitCollection collection)
		{
			foreach (Limit limit in collection)
			{
				if(useAssignableFrom)
				{
					if(limitType.IsAssignableFrom(limit.GetType()))
					{
						return limit;
					}
				}
				else if(limitType == limit.GetType())
				{
					return limit;
				}
			}

			foreach (Limit limit in collection)
			{
				if(limit.HasChildLimits)
				{
					Limit lim = findLimitByType(limitType, useAssignableFrom, limit.ChildLimits);
					if(lim != null)
						return lim;
				}
			}
			return null;
		}

		public Limit FindLimitByName(string idOrName)
		{
			// A leading '#' names a kind of limit rather than an id: the rest goes to
			// Limit.GetLimit, and the first limit of that type or a subclass is returned, or null
			// when GetLimit finds nothing.
			if(idOrName != null && idOrName.Length > 0 && idOrName[0] == '#')
			{
				Limit limit = Limit.GetLimit(idOrName.Substring(1));
				if(limit == null) return null;
				return this.FindLimitByType(limit.GetType(), true);
			}
			else
			{
				return findLimitByName(idOrName, this);
			}
		}

		private static Limit findLimitByName(string idOrName, LimitCollection collection)
		{
			foreach (Limit limit in collection)
			{
				// Ids are compared case-insensitively.
				if(string.Compare(idOrName, limit.Id, true) == 0)
				{
					return limit;
				}
			}

			foreach (Limit limit in collection)
			{
				if(limit.HasChildLimits)
				{
					Limit lim = findLimitByName(idOrName, limit.ChildLimits);
					if(lim != null)
						return lim;
				}
			}
			return null;
		}

		public Limit FindLimitByIndex(int index)
		{
			// Pre-order numbering: for [A with children B and C, D], A is 0, B is 1, C is 2 and D
			// is 3.
			int curIndex = 0;
			return findLimitByIndex(index, this, ref curIndex);
		}

		private static Limit findLimitByIndex(int index, LimitCollection collection, ref int curIndex)
		{
			foreach (Limit limit in collection)
			{
				if(curIndex == index)
				{
					return limit;
				}
				curIndex++;
				if(limit.HasChildLimits)
				{
					Limit lim = findLimitByIndex(index, limit.ChildLimits, ref curIndex);
					if(lim != null)
						return lim;
				}
			}
			return null;
		}

		public int FlatIndexOf(Limit value)
		{
			SecurityChecks.ThrowIfNull(value, "value");

			int curIndex = 0;
			return indexOfLimit(value, this, ref curIndex);
		}

		private static int indexOfLimit(Limit value, LimitCollection collection, ref int curIndex)
		{
			foreach (Limit limit in collection)
			{
				if(limit == value)
				{
					return curIndex;
				}
				curIndex++;
				if(limit.HasChildLimits)
				{
					int ci = indexOfLimit(value, limit.ChildLimits, ref curIndex);
					if(ci > -1) return ci;
				}
			}
			// -1 when the limit is nowhere in the tree.
			return -1;
		}

		public ExtendableLimit2[] GetValidatableLimits()
		{
			// Always returns an array, empty rather than null, and includes nested
			// ExtendableLimit2 limits.
			if(this.Count == 0)
			{
				return new ExtendableLimit2[0];
			}
			else
			{
				System.Collections.ArrayList limitList = new ArrayList();
				addLimitsByType(limitList, this, typeof(ExtendableLimit2), true);
				
				if(limitList.Count == 0)
				{
					return new ExtendableLimit2[0];
				}
				else
				{
					return limitList.ToArray(typeof(ExtendableLimit2)) as ExtendableLimit2[];
				}
			}
		}
	}
}
