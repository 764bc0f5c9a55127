using UnityEngine;

namespace Network
{
    /// <summary>
    /// The fields of the partial message classes that their Serialize and Deserialize write and read.
    /// </summary>
    public static partial class Commands
    {
        public partial class TerrainOptionsMsg { public Vector3[] Nodes; }
        public partial class NewRemoteControllerMsg { public Color ControllerColor; }
        public partial class EligableForHallOfFameMessage { public Color ControllerColor; }
        public partial class SpawnFoodMsg { public Vector2 WorldPos; }
        public partial class SpawnTriangleMsg { public Vector2 WorldPos; }
        public partial class SpawnPowerupMsg { public Vector2 WorldPos; }
        public partial class PowerupStateChangeMsg { public Vector2 Position; }
    }

    public static partial class Bidirectional
    {
        public partial class SpawnFungiMsg { public Vector2 WorldPos; public Color Color; }
        public partial class SpawnOptionsMsg { public Vector2 WorldPos; }
    }
}
