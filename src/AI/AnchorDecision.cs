/*
 * Holds a node key and, when executed, asks the controller to anchor that node, doing nothing if
 * the key is gone.
 */
using System;
namespace AI {
	public class AnchorDecision : Decision {
		public int NodeKey;
		public override DecisionAction Action => DecisionAction.Anchor;

		public override void ExecuteRequest(UnitManager unitManager, FungiController controller)
		{
			if (unitManager.AllNodes.ContainsKey(NodeKey))
				controller.RequestAnchor(unitManager.AllNodes[NodeKey]);
		}
	}
}
