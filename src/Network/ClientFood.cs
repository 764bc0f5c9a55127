/*
 * A client-side Food that ignores local destroy and bounds calls, so only OnServerDestroy and the
 * server's Rectify energy value affect it.
 */
using UnityEngine;

namespace Network {
    public class ClientFood : Food, ISyncable {

        public void OnServerDestroy() {
            base.SmoothDestroy();
        }

        public override void SmoothDestroy() { }

        public void Rectify(int energy) {
            _pureEnergy = energy;
        }

        public void Tick() {
        }

        public override void OnOutOfBounds() {
        }


    }
}
