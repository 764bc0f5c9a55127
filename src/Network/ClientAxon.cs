/*
 * A client-side Axon that ignores local destroy, detach, anchor and bounds calls, so only
 * OnServerDestroy and explicit Tick calls affect it.
 */
using UnityEngine;

namespace Network {
    public class ClientAxon : Axon, ISyncable {

        public void OnServerDestroy() {
            base.SmoothDestroy();
        }

        public void Rectify(int energy) {
        }

        public override void OnOutOfBounds() {
        }

        public void Tick() {
            FixedUpdate();
        }

        public override void SmoothDestroy() { }
        public override void Detach() { }

        public override void ValidateAnchors()
        {
        }
    }
}
