/*
 * Pool of one PoolEntity type, kept in two collections: all, which only grows, and free, a linked
 * list of idle entities. Get takes from the front of free, and PoolBack, which the entity calls on
 * return, appends to the back. Idle entities are therefore reused in the order they came back.
 * When free is empty, Get first grows the pool by AutoExpandValue.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Pool
{
    public class UnitPool<T> : IUnitPool where T : PoolEntity
    {
        private Transform parentTransform;
        private Func<Transform, T> InstantiateFunction;
        private int inUseCount;

        private LinkedList<T> free;

        private List<T> all;

        public static UnitPool<T> LoadNew(Func<Transform, T> instantiateFunction, int size)
        {
            UnitPool<T> pool = new UnitPool<T>();
            pool.Init(instantiateFunction, size);
            return pool;
        }

        private void Init(Func<Transform, T> instantiateFunction, int size)
        {
            InstantiateFunction = instantiateFunction;
            // The growth step starts equal to the initial size, and Pools overrides it after
            // LoadNew.
            AutoExpandValue = size;
            free = new LinkedList<T>();

            this.all = new List<T>(size);

            // One new GameObject parents every entity this pool creates.
            GameObject go = new GameObject("UnitPool");
            parentTransform = go.transform;
            Expand(size);
        }

        public int AutoExpandValue { get; set; }

        public int TotalCount
        {
            get { return free.Count + inUseCount; }
        }

        public int FreeCount
        {
            get { return free.Count; }
        }

        public int InUseCount
        {
            get { return inUseCount; }
        }

        public void Expand(int amount)
        {
            for (int i = 0; i < amount; i++)
            {
                T entity = InstantiateFunction(parentTransform);
                entity.BindToPoolAndSetInactive(this);

                free.AddLast(entity);
                all.Add(entity);
            }
        }

        public void ReturnAll()
        {
            foreach (T entity in all)
            {
                entity.ReturnToPool();
            }
        }

        public T Get(int key)
        {
            if (free.Count > 0)
            {
                T entity = free.First.Value;
                free.RemoveFirst();
                inUseCount++;
                entity.Use(key);

                return entity;
            }
            else if (AutoExpandValue > 0)
            {
                // After expanding, free holds new entities, so the retry takes the first branch.
                // For example, a full 100-unit pool with step 50 grows to 150 and returns one.
                Expand(AutoExpandValue);
                return Get(key);
            }
            // Reached only with an empty free list and a step of zero or less; the caller gets
            // null.
            return default(T);
        }

        public void PoolBack(PoolEntity poolEntity)
        {
            free.AddLast((T)poolEntity);
            inUseCount--;

        }

        public IEnumerable<T> EnumerateAll
        {
            get { return all; }
        }
    }
}
