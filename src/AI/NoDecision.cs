/*
 * Decision tagged None whose ExecuteRequest does nothing, so choosing it leaves the controller and
 * unit manager unchanged.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

namespace AI
{
    public class NoDecision : Decision
    {
        public override DecisionAction Action => DecisionAction.None;

        public override void ExecuteRequest (UnitManager unitManager, FungiController controller)
        {
            // do not execute
        }
    }
}
