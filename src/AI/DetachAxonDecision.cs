/*
 * Holds an axon key and, when executed, asks the controller to detach that axon, skipping the
 * request if the key is unknown.
 */
using System;
namespace AI {
	public class DetachAxonDecision : Decision {
		public int AxonKey;
		public override DecisionAction Action => DecisionAction.Detach;

		public override void ExecuteRequest(UnitManager unitManager, FungiController controller)
		{
			if (unitManager.AllAxons.ContainsKey(AxonKey))
				controller.RequestDetachAxon(unitManager.AllAxons[AxonKey]);
		}
	}
}
