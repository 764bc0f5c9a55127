/*
 * Draws one blob bucket as a single quad, whose shader receives the positions and radii of up to
 * 32 energy units packed into vector arrays. The manager calls UpdateByManager each frame. It
 * scales and places the quad over the bucket and swaps the material when the unit count, star
 * value or category changes. It re-uploads shader uniforms only while the bucket is rapid, while
 * its mass changed in the last five seconds, or when the material was just swapped. The prev
 * fields cache the last bucket's state so a pooled renderer can serve a different bucket, and
 * return to the pool resets them to -1.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BlobRenderer : Pool.PoolEntity
{
    /// <summary>
    /// Each renderer taken from the pool is requested with a fresh key from this counter.
    /// </summary>
    static int BlobRendererKeyCounter = 0;

    public MeshRenderer meshRenderer;
    public MeshFilter meshFilter;


    const float DefaultNodeWarp = 1.5f;
    const float Treshold = 1f;

    public const int MaxComposite = 32;

    /// <summary>
    /// -1 never matches a real count, category or mass, so the first update after creation or
    /// pooling always swaps the material and counts as a mass change.
    /// </summary>
    int prevCount = -1, prevCategory = -1;
    float prevStar = -1f;
    int prevBucketMass = -1;
    float lastMassChangeTime = -1f;

    public float WarpAmount
    {
        get;
        set;
    }

    static readonly Color WhiteClearColor = new Color(1, 1, 1, 0);

    /// <summary>
    /// Holds 24 vectors for large buckets. Each group of four units uses three vectors, two for
    /// positions and one for radii, so 32 units fill 8 groups.
    /// </summary>
    Vector4[] v = new Vector4[MaxComposite * 3 / 4];
	/// <summary>
	/// Packing space for buckets of one to four units, which never need more than three vectors.
	/// </summary>
	Vector4[] vSmall = new Vector4[3];


    void createMesh()
    {
		meshFilter.mesh = Util.MeshCreator.OneOneQuadCached();
    }

    void Awake()
    {
        createMesh();
    }

    public static BlobRenderer GetFromPool()
    {
        var renderer = Pool.Pools.BlobRendererPool.Get(BlobRendererKeyCounter++);
        // Takes the layer from the current option so new renderers match the ones the manager has
        // already switched.
        renderer.gameObject.layer = GameOptions.UseBlobSurface ? GameConstants.BlobSurfaceLayer : 0;
        return renderer;
    }

    /// <summary>
    /// Clearing the cached state makes a renderer reused for another bucket always swap its
    /// material and upload its uniforms.
    /// </summary>
    protected override void OnDidReturnToPool()
    {
        base.OnDidReturnToPool();
        prevCount = -1;
        prevBucketMass = -1;
        prevStar = -1f;
        prevCategory = -1;
        lastMassChangeTime = -1f;
    }

    protected override void OnWillReturnToPool()
    {
        base.OnWillReturnToPool();
    }

    protected Material updateMaterial(BlobBucket bucket)
    {
        // Reading material below gives this renderer its own copy, so the copy made for the
        // earlier material is destroyed first.
        Destroy(meshRenderer.material);
        // Counts 1 to 4 have their own materials. Larger counts use the 16 variant up to 16 units
        // and the 32 variant above that, so 5 units use 16 and 17 use 32. A positive StarValue
        // selects the star family.
        switch (bucket.Count)
        {
            case 1:
                meshRenderer.material = bucket.StarValue > 0 ? Materials.StarMaterial1 : Materials.BlobMaterial1;
                break;

            case 2:
                meshRenderer.material = bucket.StarValue > 0 ? Materials.StarMaterial2 : Materials.BlobMaterial2;
                break;

            case 3:
                meshRenderer.material = bucket.StarValue > 0 ? Materials.StarMaterial3 : Materials.BlobMaterial3;
                break;

            case 4:
                meshRenderer.material = bucket.StarValue > 0 ? Materials.StarMaterial4 : Materials.BlobMaterial4;
                break;

            default:
                if (bucket.StarValue > 0f)
                {
                    meshRenderer.material = bucket.Count > 16 ? Materials.StarMaterial32 : Materials.StarMaterial16;
                }
                else
                {
                    meshRenderer.material = bucket.Count > 16 ? Materials.BlobMaterial32 : Materials.BlobMaterial16;
                }
                break;
        }

        // Returns the renderer's own copy of the assigned material, which is the one the uniforms
        // are written to.
        return meshRenderer.material;
    }

	public void UpdateByManager(BlobBucket bucket, BlobBucketManager bucketManager)
	{
        // Empty buckets are left as they are, which also keeps the units[0] read below from
        // failing.
        if (bucket.Count == 0) return;

        // Category keys above zero use the node radius conversion; all others use the food
        // conversion.
        var radiusFunction = bucket.CategoryKey > 0 ? (Func<float, float>)bucketManager.NodeEnergyToRadiusSquared
                            : (Func<float, float>)bucketManager.FoodEnergyToRadiusSquared;


        // Update the mesh trasform


        transform.localScale = (Vector3)(2f * bucket.enlargedHalfSize);


        // Buckets with a positive category key sit below food's z of 10, and lowest when light:
        // total mass 1 gives 5, mass 5 gives 9, mass 50 gives 9.9.
        transform.position = new Vector3(
            bucket.center.x,
            bucket.center.y,
            bucket.CategoryKey > 0 ? 10f - 5f / Mathf.Max(bucket.totalMass, 1) : 10
        );


        // Detect mass changes to start rapid update shaders

        int bucketMass = bucket.CalculateMass();
        // A changed mass restarts the five-second window in which uniforms are uploaded every
        // frame.
        if (bucketMass != prevBucketMass)
            lastMassChangeTime = Time.time;

        bool rapid = bucket.ContainsRapid
            || Time.time - lastMassChangeTime < 5f;


        // Set shader material


        Material mat;
        // With the same count, star value and category, the current material still fits and is
        // reused. Otherwise a new material is swapped in, and its uniforms must be filled this
        // frame.
        if (bucket.Count == prevCount && bucket.StarValue == prevStar && bucket.CategoryKey == prevCategory)
        {
            mat = meshRenderer.material;
        }
        else
        {
            mat = updateMaterial(bucket);
            rapid = true;
        }


        // Set shader position uniforms


        prevCount = bucket.Count;
        // These are stored even when nothing is uploaded, so the next frame compares against this
        // one.
        prevStar = bucket.StarValue;
        prevCategory = bucket.CategoryKey;
        prevBucketMass = bucketMass;

        // Outside rapid updates the material keeps the uniforms from its last upload, so a still
        // bucket costs no shader writes.
        if (rapid)
        {
            switch (bucket.Count)
            {
                case 1:
                    pack1(bucket.units, radiusFunction);
                    // A single unit needs only one vector, so it is set as a plain vector rather
                    // than an array.
                    mat.SetVector("v", vSmall[0]);
                    break;

                case 2:
                    pack2(bucket.units, radiusFunction);
                    mat.SetVectorArray("v", vSmall);
                    break;

                case 3:
                    pack3(bucket.units, radiusFunction);
                    mat.SetVectorArray("v", vSmall);
                    break;

                case 4:
                    pack4(bucket.units, radiusFunction);
                    mat.SetVectorArray("v", vSmall);
                    break;

                default:
                    // packALot returns the number of vectors it filled, and the shader receives
                    // that number as c.
                    mat.SetInt("c", packALot(bucket.units, radiusFunction));
                    mat.SetVectorArray("v", v);
                    break;
            }

            mat.SetFloat("warpAmount", WarpAmount);
            mat.SetVector("center", transform.position);
            mat.SetFloat("box", BlobManager.ShowBoxes ? .5f : 0f);
            // The whole bucket takes the tint of its first unit.
            mat.color = bucket.units[0].SharedRenderer.Tint;
            if (bucket.StarValue > 0)
            {
                mat.SetFloat("star", bucket.StarValue);
            }
        }
	}


    #region Bucket packing

    /// <summary>
    /// Packs x and y of the position and, in z, the value radiusFunction returns for the unit's
    /// smoothed size.
    /// </summary>
    void pack1(List<EnergyUnit> composite, Func<float, float> radiusFunction)
    {
        var e1 = composite[0];

        vSmall[0].x = e1.Position.x;
        vSmall[0].y = e1.Position.y;
        vSmall[0].z = radiusFunction(e1.SharedRenderer.GetSmoothSizeOncePerFrame());
    }

    /// <summary>
    /// Both positions share vSmall[0]; the two radii go into vSmall[1].x and y, and the unused
    /// lanes are zeroed.
    /// </summary>
    void pack2(List<EnergyUnit> composite, Func<float, float> radiusFunction)
    {
        var e1 = composite[0];
        var e2 = composite[1];

        vSmall[0].x = e1.Position.x;
        vSmall[0].y = e1.Position.y;
        vSmall[0].z = e2.Position.x;
        vSmall[0].w = e2.Position.y;
        vSmall[1].x = radiusFunction(e1.SharedRenderer.GetSmoothSizeOncePerFrame());
        vSmall[1].y = radiusFunction(e2.SharedRenderer.GetSmoothSizeOncePerFrame());
        vSmall[1].z = 0f;
        vSmall[1].w = 0f;
    }

    /// <summary>
    /// Reads positions from each unit's transform. Three positions fill vSmall[0] and the first
    /// half of vSmall[1], and the radii fill vSmall[2] with w zeroed.
    /// </summary>
    void pack3(List<EnergyUnit> composite, Func<float, float> radiusFunction)
    {
        var e1 = composite[0];
        var e2 = composite[1];
        var e3 = composite[2];

        vSmall[0].x = e1.transform.position.x;
        vSmall[0].y = e1.transform.position.y;
        vSmall[0].z = e2.transform.position.x;
        vSmall[0].w = e2.transform.position.y;
        vSmall[1].x = e3.transform.position.x;
        vSmall[1].y = e3.transform.position.y;
        vSmall[2].x = radiusFunction(e1.SharedRenderer.GetSmoothSizeOncePerFrame());
        vSmall[2].y = radiusFunction(e2.SharedRenderer.GetSmoothSizeOncePerFrame());
        vSmall[2].z = radiusFunction(e3.SharedRenderer.GetSmoothSizeOncePerFrame());
        vSmall[2].w = 0f;
    }

    /// <summary>
    /// Four positions fill vSmall[0] and vSmall[1], and the four radii fill all of vSmall[2].
    /// </summary>
    void pack4(List<EnergyUnit> composite, Func<float, float> radiusFunction)
    {
        var e1 = composite[0];
        var e2 = composite[1];
        var e3 = composite[2];
        var e4 = composite[3];

        vSmall[0].x = e1.Position.x;
        vSmall[0].y = e1.Position.y;
        vSmall[0].z = e2.Position.x;
        vSmall[0].w = e2.Position.y;
        vSmall[1].x = e3.Position.x;
        vSmall[1].y = e3.Position.y;
        vSmall[1].z = e4.Position.x;
        vSmall[1].w = e4.Position.y;
        vSmall[2].x = radiusFunction(e1.SharedRenderer.GetSmoothSizeOncePerFrame());
        vSmall[2].y = radiusFunction(e2.SharedRenderer.GetSmoothSizeOncePerFrame());
        vSmall[2].z = radiusFunction(e3.SharedRenderer.GetSmoothSizeOncePerFrame());
        vSmall[2].w = radiusFunction(e4.SharedRenderer.GetSmoothSizeOncePerFrame());
    }

    /// <summary>
    /// Writes units in groups of four into three consecutive vectors: positions go into q1 and q2
    /// and radii into t. With 6 units, units 0 to 3 fill v[0] to v[2] and move a to 1. Units 4 and
    /// 5 then go into v[3] and into v[5].x and y. The loop ends at slot 1, v[5].z and w are zeroed,
    /// and 6 is returned.
    /// </summary>
    int packALot(List<EnergyUnit> composite, Func<float, float> radiusFunction)
    {
        int n = composite.Count;

        // this holds the index into the vector registry
        int i = 0;

        // this holds the index into the array
        int a = 0;

        int t = 0;

        while (i < n)
        {
            int q1 = a * 3;
            int q2 = a * 3 + 1;
            t = a * 3 + 2;

            int slot;
            do
            {
                var unit = composite[i];
                // Slot is the unit's place within its group of four. Slot 3 completes the group
                // and advances a, which also ends the inner loop; reaching the last unit ends it
                // too.
                slot = i % 4;

                switch (slot)
                {
                    case 0:
                        v[q1].x = unit.Position.x;
                        v[q1].y = unit.Position.y;
                        v[t].x = radiusFunction(unit.SharedRenderer.GetSmoothSizeOncePerFrame());
                        break;

                    case 1:
                        v[q1].z = unit.Position.x;
                        v[q1].w = unit.Position.y;
                        v[t].y = radiusFunction(unit.SharedRenderer.GetSmoothSizeOncePerFrame());
                        break;

                    case 2:
                        v[q2].x = unit.Position.x;
                        v[q2].y = unit.Position.y;
                        v[t].z = radiusFunction(unit.SharedRenderer.GetSmoothSizeOncePerFrame());
                        break;

                    default:
                        v[q2].z = unit.Position.x;
                        v[q2].w = unit.Position.y;
                        v[t].w = radiusFunction(unit.SharedRenderer.GetSmoothSizeOncePerFrame());
                        a++;
                        break;
                }

                ++i;
            } while (slot < 3 && i < composite.Count);

            // Zeros the radius lanes a partial group leaves empty, so values from an earlier
            // bucket are not read. A full group needs no zeroing.
            switch (slot)
            {
                case 0:
                    v[t].y = 0f;
                    v[t].z = 0f;
                    v[t].w = 0f;
                    break;

                case 1:
                    v[t].z = 0f;
                    v[t].w = 0f;
                    break;

                case 2:
                    v[t].w = 0f;
                    break;
            }
        }

        // t is the radius vector of the last group, so t + 1 is the number of vectors used; 32
        // units give 24.
        return t + 1;
    }

    #endregion
}
