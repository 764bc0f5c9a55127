/*
 * Decision tagged Kill; executing it only calls RequestKill on the passed controller and leaves
 * the unit manager untouched.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

namespace AI
{
    public class KillFungiDecision : Decision
    {
        public override DecisionAction Action => DecisionAction.Kill;

        public override void ExecuteRequest (UnitManager unitManager, FungiController controller)
        {
            controller.RequestKill ();
        }
    }
}
