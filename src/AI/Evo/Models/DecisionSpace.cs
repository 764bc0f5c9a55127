/*
 * Defines the option enums and constants for evolved decisions and maps a raw float argument to a
 * wait length in frames.
 */
using UnityEngine;

namespace AI.Evo.Models {
    public class DecisionSpace {
        public enum DecisionOriginType {
            None,
            Wait,
            Spawn,
            InvertAxon,
            UpgradeRange,
            Burst,
            Anchor
        }

        public enum DecisionTargetType {
            SpawnNew,
            SpawnMerge,
            SpawnLeechNode,
            SpawnLeechFood,
            Occupied
        }
        
        public const float SpawnNewDecisionDistance = 5.0f;
        public const float SpawnNewDecisionDistanceSquared = 25.0f; // (SpawnNewDecisionDistance * SpawnNewDecisionDistance);
        
        public const float WaitMaxFrames = 20.0f;

        /// <summary>
        /// The sign is dropped and the result floored, so -0.37 gives floor(7.4) = 7 frames and 1.0
        /// gives 20.
        /// </summary>
        public static int ConvertWaitArgument(float arg) {
            return Mathf.FloorToInt(Mathf.Abs(arg * DecisionSpace.WaitMaxFrames));
        }
    }
}
