/*
 * A decision whose execution issues no request; it only carries a fixed-update frame count given
 * at construction.
 */
using System;
namespace AI {
	public class WaitDecision : Decision {
		public int FixedUpdateFrames;
		public override DecisionAction Action => DecisionAction.Wait;

		public override void ExecuteRequest(UnitManager unitManager, FungiController controller) {}
		public WaitDecision(int fixedUpdateFrames) {
			FixedUpdateFrames = fixedUpdateFrames;
		}
	}
}
