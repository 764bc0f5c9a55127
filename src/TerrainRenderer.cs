/*
 * Abstract base for terrain-drawing components: subclasses implement Init and ReInit, and may
 * override Z, which defaults to 9.
 */
using UnityEngine;

public abstract class TerrainRenderer : MonoBehaviour
{
    public abstract void Init(FungiTerrain boundary);

    public abstract void ReInit();

    public virtual float Z { get { return 9f; } }
    
    protected FungiTerrain terrain;
    public MeshRenderer meshRenderer;
    protected MeshFilter meshFilter;
}
