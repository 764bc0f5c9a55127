/*
 * Client copy of a triangle. It is removed only through OnServerDestroy, takes its energy from
 * Rectify and does nothing on Tick.
 */
using UnityEngine;
using Network;
namespace Network
{
    public class ClientTriangle : Triangle, ISyncable
    {
        public void OnServerDestroy() => base.SmoothDestroy();
        public override void SmoothDestroy() { }
        public void Rectify(int energy) => _pureEnergy = energy;
        public void Tick() { }
        public override void OnOutOfBounds() { }
    }
}
