/*
 * Client copy of a node. Its own SmoothDestroy does nothing, so it is removed only through
 * OnServerDestroy; Rectify sets its energy and Tick runs FixedUpdate.
 */
using static Network.Commands;
using UnityEngine;
namespace Network
{
    public class ClientNode : Node, ISyncable
    {
        public void OnServerDestroy() => base.SmoothDestroy();
        public override void SmoothDestroy() { }
        public void Rectify(int energy) => _pureEnergy = energy;
        public void Tick() => FixedUpdate();
        public override void OnOutOfBounds() { }
        public override void ValidateAnchors() { }
    }
}
