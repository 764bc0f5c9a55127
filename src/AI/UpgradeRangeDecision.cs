/*
 * Holds a node key and, when executed, requests a range upgrade for that node, doing nothing if
 * the key is not in AllNodes.
 */
namespace AI {
	public class UpgradeRangeDecision : Decision {
		public int NodeKey;
		public override DecisionAction Action => DecisionAction.UpgradeRange;
		public override void ExecuteRequest(UnitManager unitManager, FungiController controller)
		{
			if (unitManager.AllNodes.ContainsKey(NodeKey))
				controller.RequestUpgradeNodeRange(unitManager.AllNodes[NodeKey]);
		}
	}
}
