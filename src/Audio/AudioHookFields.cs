using UnityEngine;

namespace Audio
{
    // The half of AudioHook that holds the drag being followed by the drag sound.
    public partial class AudioHook
    {
        private InputSpawnHandle spawnHandle;
        private Vector2 prevDragPosition;
    }
}
