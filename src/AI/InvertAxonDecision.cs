/*
 * Holds an axon key and, when executed, asks the controller to invert that axon, skipping the
 * request if the key is unknown.
 */
using System;
namespace AI {
	public class InvertAxonDecision : Decision {
		public int AxonKey;
		public override DecisionAction Action => DecisionAction.InvertAxon;
		public override void ExecuteRequest(UnitManager unitManager, FungiController controller)
		{
			if (unitManager.AllAxons.ContainsKey(AxonKey))
				controller.RequestInvertAxon(unitManager.AllAxons[AxonKey]);
		}
	}
}
