/*
 * Decision tagged SpawnFungi; executing it calls RequestSpawnFungi on the controller with a fixed
 * false argument, ignoring the unit manager.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

namespace AI
{
    public class SpawnFungiDecision : Decision
    {
        public override DecisionAction Action => DecisionAction.SpawnFungi;

        public override void ExecuteRequest (UnitManager unitManager, FungiController controller)
        {
            controller.RequestSpawnFungi (false);
        }
    }
}
