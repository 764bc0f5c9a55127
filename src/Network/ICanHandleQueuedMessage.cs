/*
 * Receives messages replayed from a queue, with one Q-prefixed method per message type: energy
 * rectification, unit destruction, food, triangle and powerup spawns, powerup state, petri radius
 * and remote controller changes. IQueuedMessage.Invoke dispatches to this handler.
 */
using UnityEngine;
using static Network.Bidirectional;
using static Network.Commands;

namespace Network {
    public interface ICanHandleQueuedMessage {
        void QRectifyEnergy (RectifyEnergyMsg msg);
        void QRectifyMulEnergy(RectifyMulEnergyMsg msg);
        void QOnBaseUnitDestroy (BaseUnitDestroyMsg msg);
        void QOnSpawnFood (SpawnFoodMsg msg);
        void QOnSpawnTriangle (SpawnTriangleMsg msg);
        void QOnSpawnPowerup (SpawnPowerupMsg msg);
        void QOnPowerupStateChange(PowerupStateChangeMsg msg);
        void QOnPetriRadiusChange(PetriRadiusChangeMsg msg);
        void QOnNewRemoteController (NewRemoteControllerMsg msg);
        void QOnRemovedRemoteController (RemovedRemoteControllerMsg msg);

        /// <summary>
        /// These nine methods take the same message types as IRemoteClientControllerEvents.
        /// </summary>
        void QOnKillFungi (KillFungiMsg msg);
        void QOnSpawnFungi (SpawnFungiMsg msg);
        void QOnSpawnOptions (SpawnOptionsMsg msg);
        void QOnInvertAxon (InvertAxonMsg msg);
        void QOnDetachAxon (DetachAxonMsg msg);
        void QOnUpgradeNodeRange (UpgradeNodeRangeMsg msg);
        void QOnBurst (BurstMsg msg);
        void QOnAnchor (AnchorMsg msg);
        void QOnChangeColor(ChangeColorMsg msg);
    }
}
