/*
 * Single scene object that spawns a pooled ripple for each burst a UnitManager reports. Create
 * builds it and subscribes it to the manager's OnBurst and WillDestroy events, and the manager's
 * destruction destroys it. OnDestroy unsubscribes, returns all ripples and clears Instance so that
 * Create can run again.
 */
using UnityEngine;
using Pool;

namespace Ripple
{
    public class RippleManager : MonoBehaviour
    {
        public static RippleManager Instance { get; private set; }

        public static RippleManager Create(UnitManager unitManager)
        {
            if (Instance != null)
            {
                Debug.LogWarning("Only ONE ripplemanager can be present");
                return null;
            }
            GameObject rippleManagerGO = new GameObject("RippleManager");
            RippleManager rippleManager = rippleManagerGO.AddComponent<RippleManager>();
            rippleManager.Init(unitManager);
            Instance = rippleManager;
            return rippleManager;
        }

        private UnitManager unitManager;
        private bool isDestroyed;

        private void Init(UnitManager unitManager)
        {
            this.unitManager = unitManager;
            unitManager.WillDestroy += OnUnitManagerWillDestroy;
            // Removing the handler first leaves one subscription even if it was already attached.
            unitManager.OnBurst -= OnBurst;
            unitManager.OnBurst += OnBurst;
        }

        private void OnUnitManagerWillDestroy(UnitManager unitManager)
        {
            if (!isDestroyed)
            {
                Destroy(gameObject);
            }
        }

        void OnDestroy()
        {
            isDestroyed = true;
            if (unitManager != null)
            {
                unitManager.OnBurst -= OnBurst;
                unitManager.WillDestroy -= OnUnitManagerWillDestroy;
            }
            Debug.Log("Ripplepool dstroy");

            // Reading RipplePool here builds the pool if no burst has done so yet.
            Pools.RipplePool.ReturnAll();
            Instance = null;
        }

        private int rippleKey;

        private void OnBurst(Node node)
        {
            // Keys count up from 1, one per burst.
            rippleKey++;
            Pools.RipplePool.Get(rippleKey).Activate(node);
        }
    }
}
