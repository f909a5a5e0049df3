/*
 * Keeps an index of poolable components by pool type and hands them out, falling back to
 * instantiating a configured prototype when no entry is marked Pooled. Components register through
 * RegisterComponent; GetPooledComponent then activates whichever instance it returns.
 */
using System.Collections.Generic;
using Galbetro.Components.Pooling;
using Galbetro.Data;
using Galbetro.Helpers;
using static Galbetro.Helpers.Enums;
using UnityEngine;

namespace Galbetro.Components
{
	public class ComponentManager : MonoBehaviour
	{
		public List<PoolableTypeMapping> PoolableTypeMappings;

		private IDictionary<int, IList<Poolable>> _poolableIndex = new Dictionary<int, IList<Poolable>>(30);

		public static ComponentManager Instance { get; set; }

		private void Awake()
		{
			// The first instance to wake keeps the singleton; later ones leave it unchanged.
			if (Instance == null)
			{
				Instance = this;
			}
		}
		
		public void RegisterComponent<T>(T component) where T : MonoBehaviour
		{
			if (component is Poolable)
			{
				Poolable poolable = component as Poolable;
				IList<Poolable> poolables;
				if (_poolableIndex.ContainsKey((int)poolable.PoolableType))
				{
					poolables = _poolableIndex[(int)poolable.PoolableType];
				}
				else
				{
					poolables = new List<Poolable>(5);
					_poolableIndex.Add((int)poolable.PoolableType, poolables);
				}

				// A component that is already registered is not added a second time.
				if (!poolables.QContains(poolable))
					poolables.Add(poolable);
			}
		}

		private PoolableTypeMapping GetPoolableMapping(PoolableType poolableType)
		{
			for (int i=0; i<PoolableTypeMappings.Count; i++)
			{
				if (PoolableTypeMappings[i].PoolableType == poolableType)
				{
					return PoolableTypeMappings[i];
				}
			}
			return null;
		}
		
		public T GetPooledComponent<T>(PoolableType poolableType) where T : Poolable
		{
			T pooled = default(T);
			if (_poolableIndex.ContainsKey((int)poolableType))
			{
				IList<Poolable> pooledList = _poolableIndex[(int)poolableType];
				// The loop does not stop at a match, so the last Pooled entry in the list is the
				// one returned.
				for (int i=0; i<pooledList.Count; i++)
				{
					if (pooledList[i].Pooled)
					{
						// A component of the wrong type gives null here, which sends the call on
						// to the prototype path.
						pooled = pooledList[i] as T;
					}
				}
			}

			if (pooled == null)
			{
				PoolableTypeMapping mapping = GetPoolableMapping(poolableType);
				if (mapping != null)
				{
					GameObject instance = Instantiate(mapping.Prototype);
					pooled = instance.GetComponent<T>();
				}
			}

			if (pooled != null)
			{
				pooled.Activate();
			}
			else
			{
				// Reached when the type has no mapping or its prototype has no T component.
				throw new UnityException("No object available in pool and prototype not available " + poolableType);
			}
			return pooled;
		}
	}
}
