/*
 * Decision tagged SpawnOptions that carries a SpawnOptions value and hands it unchanged to the
 * controller's RequestSpawnOptions when executed.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

namespace AI
{
    public class SpawnOptionsDecision : Decision
    {
        public SpawnOptions SpawnOptions;

        public override DecisionAction Action => DecisionAction.SpawnOptions;

        public override void ExecuteRequest (UnitManager unitManager, FungiController controller)
        {
            controller.RequestSpawnOptions (SpawnOptions);
        }
    }
}
