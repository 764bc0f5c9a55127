/*
 * Pooled MonoBehaviour whose flags track a cycle: bound and inactive, in use, returning, then back
 * in the pool. UnitPool binds the entity, and Use activates it under a key. ReturnToPool disables
 * it, can wait for a delay, then deactivates it and hands it back through the pool's PoolBack,
 * with overridable hooks before and after the return.
 */
using UnityEngine;
using System.Collections;

namespace Pool
{
    public abstract class PoolEntity : MonoBehaviour
    {
        public bool IsReturningToPoolOrInPool { get; private set; }
        public bool IsInPool { get; private set; }
        public int Key { get; private set; }

        private IUnitPool pool;

        void OnDestroy()
        {
            // A destroyed entity counts as returning, so later ReturnToPool calls skip PoolBack.
            IsReturningToPoolOrInPool = true;
        }

        public void BindToPoolAndSetInactive(IUnitPool pool)
        {
            this.pool = pool;
            gameObject.SetActive(false);
            IsReturningToPoolOrInPool = true;
            IsInPool = true;
        }

        public void Use(int key)
        {
            // The flag is false only while the entity is in use, so calling Use twice without a
            // return throws.
            if (!IsReturningToPoolOrInPool)
            {
                throw new System.Exception("Pool entity is already in use");
            }

            gameObject.SetActive(true);
            enabled = true;

            this.Key = key;
            IsReturningToPoolOrInPool = false;
            IsInPool = false;

        }

        public void ReturnToPool(float returnToPoolDelay = 0f)
        {
            // A second call, even during the delay, is ignored, so the entity never enters the
            // free list twice.
            if (!IsReturningToPoolOrInPool)
            {
                IsReturningToPoolOrInPool = true;
                OnWillReturnToPool();

                // Disabling the component stops Update during the delay but not the coroutine. The
                // GameObject stays active until _returnToPool, because deactivating it would stop
                // the wait.
                enabled = false;
                if (returnToPoolDelay > 0)
                {
                    StartCoroutine(DelayReturnToPool(returnToPoolDelay));
                }
                else
                {
                    _returnToPool();
                }
            }
        }

        private IEnumerator DelayReturnToPool(float t)
        {
            yield return new WaitForSeconds(t);
            _returnToPool();
        }

        private void _returnToPool()
        {
            gameObject.SetActive(false);
            pool.PoolBack(this);
            IsInPool = true;

            OnDidReturnToPool();
        }

        protected virtual void OnWillReturnToPool()
        { }

        protected virtual void OnDidReturnToPool()
        { }
    }
}
