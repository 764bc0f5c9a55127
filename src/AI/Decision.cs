/*
 * Base for AI decisions: a subclass names its action through Action, which defaults to None, and
 * ExecuteRequest resolves its stored keys through the unit manager into controller requests.
 */
using System;
using UnityEngine;

namespace AI {
	public abstract class Decision {
		public interface IDecisionCallback {
			void Hook(AIDecisionCallback callback);
		}

		public enum DecisionAction {
			None = 0,
			Wait = 1,
			SpawnFungi = 2,
			SpawnOptions = 3,
			InvertAxon = 4,
			UpgradeRange = 5,
			Detach = 6,
			Kill = 7,
			Burst = 8,
			Anchor = 9,
		}

		public virtual DecisionAction Action => DecisionAction.None;

		public delegate void AIDecisionCallback(bool success, int newNodeKey, int newAxonKey);
		public abstract void ExecuteRequest(UnitManager unitManager, FungiController controller);

	}
}
