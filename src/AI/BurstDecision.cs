/*
 * Holds a node key and, when executed, asks the controller to burst that node, doing nothing if no
 * node has that key.
 */
using System;
namespace AI {
	public class BurstDecision : Decision {
		public int NodeKey;
		public override DecisionAction Action => DecisionAction.Burst;

		public override void ExecuteRequest(UnitManager unitManager, FungiController controller)
		{
			if (unitManager.AllNodes.ContainsKey(NodeKey))
				controller.RequestBurst(unitManager.AllNodes[NodeKey]);
		}
	}
}
