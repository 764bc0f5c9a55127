/*
 * Pooled expanding ring drawn around a bursting node. Activate places it at the node, resets its
 * size and tints its material. Update grows and fades it, and returns it to the pool when time
 * runs out, the node stops bursting or is pooled, or it grows past its maximum.
 */
using UnityEngine;
using Pool;

namespace Ripple
{
    public class RippleUnit : PoolEntity
    {
        public const float RippleMaxDuration = 3f;
        public const float RippleMinSize = 6;
        public const float RippleMaxSize = 200f;

        public SpriteRenderer spriteRenderer;
        private Node node;

        private float startTime;
        private float size;

        protected virtual float Z
        {
            get { return 9f; }
        }

        void Awake()
        {
            spriteRenderer.material = Materials.RadialMaterial;
        }

        protected override void OnWillReturnToPool()
        {
            base.OnWillReturnToPool();
        }

        protected override void OnDidReturnToPool()
        {
            base.OnDidReturnToPool();
        }

        public void Activate(Node node)
        {
            spriteRenderer.enabled = true;

            this.node = node;
            startTime = Time.time;
            // Z sets the ring's depth, separate from the node's 2D position.
            transform.position = new Vector3(node.Position.x, node.Position.y, Z);
            transform.localScale = Vector2.zero;
            size = 1f;
            spriteRenderer.material.SetColor("color", node.Fungi.Color);
        }

        void Update()
        {
            float elapsedTime = Time.time - startTime;
            
            // Size starts at 1 and gains 50 a second, so it reaches about 151 at 3 seconds; this
            // time limit ends the ripple before the 200 size cap does.
            if (elapsedTime > RippleMaxDuration)
            {
                ReturnToPool();
                return;
            }
            // Node is pooled, so its flag also catches a node that was returned or destroyed while
            // the ripple ran.
            if (node.IsReturningToPoolOrInPool || !node.IsBursting || size > RippleMaxSize)
            {
                ReturnToPool();
                return;
            }
            
            size += Time.deltaTime * 50f;
            // Magnitude is min(1, 2t) divided by 0.2 times size, clamped to 0..1. At t = 1, size
            // is about 51, giving 1 / 10.2, or about 0.1.
            spriteRenderer.material.SetFloat("magnitude", Mathf.Clamp01(Mathf.Clamp01(1f * elapsedTime *2) * 1f / (.2f * size)));
            transform.localScale = new Vector3(size, size, 1f);
        }
    }
}
