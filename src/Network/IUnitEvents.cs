/*
 * Unit message callbacks: single and multiple energy rectification, unit destruction, triangle,
 * food and powerup spawns, and powerup state changes. ICanHandleQueuedMessage has a Q-prefixed
 * counterpart for each.
 */
using UnityEngine;
using static Network.Commands;

namespace Network {
    public interface IUnitEvents {
        void OnRectifyEnergy (RectifyEnergyMsg msg);
        void OnRectifyMulEnergy(RectifyMulEnergyMsg msg);
        void OnBaseUnitDestroy (BaseUnitDestroyMsg msg);
        void OnSpawnTriangle (SpawnTriangleMsg msg);
        void OnSpawnFood (SpawnFoodMsg msg);
        void OnSpawnPowerup (SpawnPowerupMsg msg);
        void OnPowerupStateChange(PowerupStateChangeMsg msg);
    }
}
