/*
 * Client-side unit manager driven by server messages. Create puts it on a new GameObject, units
 * come from the client pools with the session's mods, and RegisterUnit also records each unit by
 * key for syncing. Message handlers spawn units, set powerup state, destroy units and overwrite
 * energy, and Sync advances the synced units by whole ticks.
 */
using System.Collections.Generic;
using static Network.Commands;
using UnityEngine;
namespace Network
{
    public class ClientUnitManager : UnitManager
    {
        /// <summary>
        /// Filled by RegisterUnit and emptied by OnBaseUnitDestroy; the as-cast stores null for a
        /// registered unit that is not ISyncable.
        /// </summary>
        Dictionary<int, ISyncable> allSyncUnits = new Dictionary<int, ISyncable>();
        NetworkClientSession clientSession;
        public static ClientUnitManager Create(NetworkClientSession session, float terrainMaxRadius)
        {
            GameObject g = new GameObject("ClientUnitManager");
            var inst = g.AddComponent<ClientUnitManager>();
            inst.Init(session, terrainMaxRadius);
            return inst;
        }
        protected override void Init(Session session, float terrainMaxRadius)
        {
            base.Init(session, terrainMaxRadius);
            // clientSession is null if the session is not a NetworkClientSession; it is used for
            // the error logging below.
            clientSession = session as NetworkClientSession;
        }
        public override Triangle InstantiateTriangle(int key)
        {
            var triangle = Pool.Pools.ClientTrianglePool.Get(key);
            // Triangles, food and nodes are also added to UnregisteredEnergyUnits, and
            // Dictionary.Add throws if the key is already there. Powerups and axons are not added.
            UnregisteredEnergyUnits.Add(key, triangle);
            triangle.SetMods(session.Mods);
            return triangle;
        }
        public override Food InstantiateFood(int key)
        {
            var food = Pool.Pools.ClientFoodPool.Get(key);
            UnregisteredEnergyUnits.Add(key, food);
            food.SetMods(session.Mods);
            return food;
        }
        public override Powerup InstantiatePowerup(int key)
        {
            var powerup = Pool.Pools.ClientPowerupPool.Get(key);
            powerup.SetMods(session.Mods);
            return powerup;
        }
        public override Node InstantiateNode(int key)
        {
            var node = Pool.Pools.ClientNodePool.Get(key);
            node.SetMods(session.Mods);
            UnregisteredEnergyUnits.Add(key, node);
            return node;
        }
        public override Axon InstantiateAxon(int key)
        {
            var axon = Pool.Pools.ClientAxonPool.Get(key);
            axon.SetMods(session.Mods);
            return axon;
        }
        public override void ReturnAllToPool()
        {
            // A fake client session leaves the client pools untouched.
            if (session is FungiFakeClientSession)
                return;
            Pool.Pools.ClientTrianglePool.ReturnAll();
            Pool.Pools.ClientFoodPool.ReturnAll();
            Pool.Pools.ClientNodePool.ReturnAll();
            Pool.Pools.ClientAxonPool.ReturnAll();
            Pool.Pools.ClientPowerupPool.ReturnAll();
        }
        public override void RegisterUnit(BaseUnit unit)
        {
            base.RegisterUnit(unit);
            ISyncable syncUnit = unit as ISyncable;
            // Add throws on a key that is already registered, after base.RegisterUnit has already
            // run.
            allSyncUnits.Add(unit.Key, syncUnit);
        }
        #region OnMessages
        /// <summary>
        /// Bulk and auto-leech messages have no client-side effect here.
        /// </summary>
        public override void OnBulk(Node node) { }
        public override void OnAutoLeech(Powerup from) { }
        public override void OnSpawnFood(SpawnFoodMsg msg) => SpawnFood(msg.WorldPos, msg.Energy, msg.Key);
        public override void OnSpawnTriangle(SpawnTriangleMsg msg) => SpawnTriangle(msg.WorldPos, msg.Energy, msg.Key);
        public override void OnSpawnPowerup(SpawnPowerupMsg msg) => SpawnPowerup(msg.WorldPos, (Powerups.PowerupTypes)msg.PowerupType, msg.Key);
        public override void OnPowerupStateChange(PowerupStateChangeMsg msg)
        {
            Node node = null;
            Axon axon = null;
            // A negative key means no node or axon: NodeKey -1 leaves node null and carries on,
            // while a non-negative key that is not found aborts the update.
            if (msg.NodeKey >= 0 && !AllNodes.TryGetValue(msg.NodeKey, out node))
            {
                Debug.LogError("OnPowerupStateChange node not found");
                return;
            }
            if (msg.AxonKey >= 0 && !AllAxons.TryGetValue(msg.AxonKey, out axon))
            {
                Debug.LogError("OnPowerupStateChange axon not found");
                return;
            }
            if (AllPowerups.TryGetValue(msg.Key, out Powerup powerup))
                powerup.SetState((Powerup.PowerupState)msg.State, node, axon, msg.Travel, msg.Position);
            else
                clientSession.Client.LogError("Powerup key not found!");
        }
        public override void OnBaseUnitDestroy(BaseUnitDestroyMsg msg)
        {
            // The key is removed after a server destroy, so a repeated destroy message for the
            // same key logs the missing-key error.
            if (allSyncUnits.TryGetValue(msg.Key, out ISyncable unit))
            {
                if (unit == null)
                {
                    clientSession.Client.LogError("onBaseUnitDestroy is not destroyable unit!");
                    return;
                }
                unit.OnServerDestroy();
                allSyncUnits.Remove(msg.Key);
            }
            else
                clientSession.Client.LogError($"OnBaseUnitDestroy: SyncUnits doesn't contain key: {msg.Key}");
        }
        public override void OnRectifyEnergy(RectifyEnergyMsg msg)
        {
            // Corrections for keys that are not in the map are ignored without logging.
            if (allSyncUnits.ContainsKey(msg.Key))
                allSyncUnits[msg.Key].Rectify(msg.Energy);
        }
        public override void OnRectifyMulEnergy(RectifyMulEnergyMsg msg)
        {
            // Key and Energy are parallel arrays, read together for the first Count entries.
            for (int i = 0; i < msg.Count; i++)
            {
                if (allSyncUnits.ContainsKey(msg.Key[i]))
                    allSyncUnits[msg.Key[i]].Rectify(msg.Energy[i]);
            }
        }
        #endregion
        public override void Sync(int ticks)
        {
            // Runs ticks full rounds over all synced units: with ticks = 3, each unit ticks three
            // times, and every unit gets one tick per round before any unit gets its next.
            for (int i = 0; i < ticks; i++)
            {
                foreach (var unit in allSyncUnits.Values)
                {
                    unit.Tick();
                }
            }
        }
    }
}
