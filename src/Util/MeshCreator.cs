using UnityEngine;

namespace Util
{
    /// <summary>
    /// Builds the quads the renderers draw on
    /// </summary>
    public static class MeshCreator
    {
        private static Mesh oneOneQuad;

        /// <summary>
        /// Adds a MeshFilter holding a quad of the given size, centred on the object at depth z.
        /// </summary>
        public static MeshFilter QuadScaled(GameObject go, float width = 1, float height = 1, float z = 0)
        {
            MeshFilter filter = go.AddComponent<MeshFilter>();
            filter.mesh = Quad(width, height, z);
            return filter;
        }

        /// <summary>
        /// One shared 1x1 quad.
        /// </summary>
        public static Mesh OneOneQuadCached()
        {
            if (oneOneQuad == null)
                oneOneQuad = Quad(1, 1, 0);
            return oneOneQuad;
        }

        private static Mesh Quad(float width, float height, float z)
        {
            float w = width / 2, h = height / 2;
            Mesh mesh = new Mesh();
            mesh.vertices = new[] { new Vector3(-w, -h, z), new Vector3(w, -h, z), new Vector3(-w, h, z), new Vector3(w, h, z) };
            mesh.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
            mesh.triangles = new[] { 0, 2, 1, 2, 3, 1 };
            return mesh;
        }
    }
}
