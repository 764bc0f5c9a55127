/*
 * Creates and caches the Material objects, plus one backdrop texture, that rendering code shares.
 * Each property pairs with a private static field that starts null. The first read builds the
 * material from a shader found by name, stores it, and returns that same instance on every later
 * read. The blob and star variants also switch on GPU instancing before storing.
 * NewLogoBlobMaterial instead hands out a fresh material per read, and SupportCheck reads six
 * properties to force their creation and report whether each came back non-null.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Because the class and its fields are static, every caller gets the same cached objects, so
/// changing a property or texture on a returned material changes it for every other user of that
/// getter.
/// </summary>
public static class Materials
{
    /// <summary>
    /// Null until the first read of UI3DMesh, and only that getter assigns it.
    /// </summary>
    private static Material _ui3dMesh;
    public static Material UI3DMesh
    {
        // The getters call Unity APIs such as Shader.Find and the Material constructor, which
        // Unity only allows on the main thread.
        get
        {
            // Unity overloads == for its objects, so this is also true once the material has been
            // destroyed, and the getter then builds a replacement rather than returning a dead
            // reference.
            if(_ui3dMesh == null)
            {
                // Shader.Find resolves a shader at runtime, so it only succeeds if that shader is
                // part of the built player, for example listed as always included or referenced by
                // an included asset.
                _ui3dMesh = new Material(Shader.Find("UI/UI3DMesh"));
            }
            return _ui3dMesh;
        }
    }

    private static Material _blobSurfaceMaterial;
    public static Material BlobSurfaceMaterial
    {
        get
        {
            if(_blobSurfaceMaterial == null)
            {
                // The argument is the shader's declared name, including the "Fungi/" prefix, not
                // its file name.
                _blobSurfaceMaterial = new Material(Shader.Find("Fungi/BlobSurfaceShader"));
            }
            return _blobSurfaceMaterial;
        }
    }

    private static Material _terrainSurfaceMaterial;
    public static Material TerrainSurfaceMaterial
    {
        get
        {
            if(_terrainSurfaceMaterial == null)
            {
                _terrainSurfaceMaterial = new Material(Shader.Find("Fungi/TerrainSurfaceShader"));
            }
            return _terrainSurfaceMaterial;
        }
    }

    private static Material _radialMaterial;
    public static Material RadialMaterial
    {
        get
        {
            if(_radialMaterial == null)
            {
                _radialMaterial = new Material(Shader.Find("Fungi/RadialShader"));
            }
            return _radialMaterial;
        }
    }

    private static Material nodeCoreMaterial;
    /// <summary>
    /// NodeCoreMaterial and AnchorCoreMaterial are separate instances built from different shaders,
    /// so settings applied to one do not reach the other.
    /// </summary>
    public static Material NodeCoreMaterial
    {
        get
        {
            if(nodeCoreMaterial == null)
            {
                nodeCoreMaterial = new Material(Shader.Find("Fungi/CoreShader"));
            }
            return nodeCoreMaterial;
        }
    }

    private static Material anchorCoreMaterial;
    public static Material AnchorCoreMaterial
    {
        get
        {
            if(anchorCoreMaterial == null)
            {
                anchorCoreMaterial = new Material(Shader.Find("Fungi/AnchorCoreShader"));
            }
            return anchorCoreMaterial;
        }
    }

    /// <summary>
    /// Unlike the other members, this one holds an asset loaded from disk rather than a material
    /// built at runtime.
    /// </summary>
    private static Texture2D _backdropTexture;
    public static Texture2D BackdropTexture
    {
        get
        {
            if(_backdropTexture == null)
            {
                // The path is relative to a Resources folder and has no extension. If no Texture2D
                // is found there, Load returns null, the field stays null, and every later read
                // repeats the load.
                _backdropTexture = Resources.Load<Texture2D>("Textures/Backdrop");
            }
            return _backdropTexture;
        }
    }

    private static Material _backdropMaterial;
    public static Material BackdropMaterial
    {
        get
        {
            if(_backdropMaterial == null)
            {
                // This getter does not assign BackdropTexture or any other texture, so whatever
                // the material samples has to be set by its caller.
                _backdropMaterial = new Material(Shader.Find("Fungi/BackdropShader"));
            }
            return _backdropMaterial;
        }
    }

    private static Material _enemySpawnRangeBlitMaterial;
    public static Material EnemySpawnRangeBlitMaterial
    {
        get
        {
            if(_enemySpawnRangeBlitMaterial == null)
            {
                // This is a different instance, from a different shader, than
                // EnemySpawnRangeMaterial further down.
                _enemySpawnRangeBlitMaterial = new Material(Shader.Find("Fungi/EnemySpawnRangeBlitShader"));
            }
            return _enemySpawnRangeBlitMaterial;
        }
    }

    private static Material _ringMaterial;
    public static Material RingMaterial
    {
        get
        {
            if(_ringMaterial == null)
            {
                _ringMaterial = new Material(Shader.Find("Fungi/RingShader"));
            }
            return _ringMaterial;
        }
    }

    private static Material _blobMaterial32;
    public static Material BlobMaterial32
    {
        get
        {
            if(_blobMaterial32 == null)
            {
                // The object initializer sets enableInstancing before the material is stored, so
                // no reader ever gets this cached instance with instancing off, and Unity's
                // instanced draw calls need that flag on.
                _blobMaterial32 = new Material(Shader.Find("Fungi/BlobShader32"))
                {
                    enableInstancing = true
                };
            }
            return _blobMaterial32;
        }
    }

    private static Material _blobMaterial16;
    public static Material BlobMaterial16
    {
        get
        {
            if(_blobMaterial16 == null)
            {
                // The 16 and 32 variants are separate shaders with separate cached instances, and
                // nothing here picks between them.
                _blobMaterial16 = new Material(Shader.Find("Fungi/BlobShader16"))
                {
                    enableInstancing = true
                };
            }
            return _blobMaterial16;
        }
    }

    private static Material _blobMaterial1;
    public static Material BlobMaterial1
    {
        get
        {
            if (_blobMaterial1 == null)
            {
                // These variants set the flag as a separate statement instead of an initializer,
                // which has the same effect because the assignment still runs before the instance
                // is returned.
                _blobMaterial1 = new Material(Shader.Find("Fungi/BlobShaderOne"));
                _blobMaterial1.enableInstancing = true;
            }
            return _blobMaterial1;
        }
    }

    private static Material _blobMaterial2;
    public static Material BlobMaterial2
    {
        get
        {
            if (_blobMaterial2 == null)
            {
                _blobMaterial2 = new Material(Shader.Find("Fungi/BlobShaderTwo"));
                _blobMaterial2.enableInstancing = true;
            }
            return _blobMaterial2;
        }
    }

    private static Material _blobMaterial3;
    public static Material BlobMaterial3
    {
        get
        {
            if (_blobMaterial3 == null)
            {
                _blobMaterial3 = new Material(Shader.Find("Fungi/BlobShaderThree"));
                _blobMaterial3.enableInstancing = true;
            }
            return _blobMaterial3;
        }
    }

    private static Material _blobMaterial4;
    public static Material BlobMaterial4
    {
        get
        {
            if (_blobMaterial4 == null)
            {
                _blobMaterial4 = new Material(Shader.Find("Fungi/BlobShaderFour"));
                _blobMaterial4.enableInstancing = true;
            }
            return _blobMaterial4;
        }
    }

    /// <summary>
    /// Has no backing field, so each read allocates another Material that nothing here keeps or
    /// destroys. Reading it repeatedly piles up instances, and the caller holds the only reference
    /// to each one.
    /// </summary>
    public static Material NewLogoBlobMaterial
    {
        get
        {
            return new Material(Shader.Find("Fungi/LogoBlobShader"));
        }
    }

    private static Material _starMaterial32;
    public static Material StarMaterial32
    {
        get
        {
            if(_starMaterial32 == null)
            {
                // The star materials follow the same 32, 16, One, Two, Three and Four layout as
                // the blob materials, each with instancing enabled and its own shader.
                _starMaterial32 = new Material(Shader.Find("Fungi/StarShader32"))
                {
                    enableInstancing = true
                };
            }
            return _starMaterial32;
        }
    }

    private static Material _starMaterial16;
    public static Material StarMaterial16
    {
        get
        {
            if(_starMaterial16 == null)
            {
                _starMaterial16 = new Material(Shader.Find("Fungi/StarShader16"))
                {
                    enableInstancing = true
                };
            }
            return _starMaterial16;
        }
    }

    private static Material _starMaterial1;
    public static Material StarMaterial1
    {
        get
        {
            if (_starMaterial1 == null)
            {
                _starMaterial1 = new Material(Shader.Find("Fungi/StarShaderOne"));
                _starMaterial1.enableInstancing = true;
            }
            return _starMaterial1;
        }
    }

    private static Material _starMaterial2;
    public static Material StarMaterial2
    {
        get
        {
            if (_starMaterial2 == null)
            {
                _starMaterial2 = new Material(Shader.Find("Fungi/StarShaderTwo"));
                _starMaterial2.enableInstancing = true;
            }
            return _starMaterial2;
        }
    }

    private static Material _starMaterial3;
    public static Material StarMaterial3
    {
        get
        {
            if (_starMaterial3 == null)
            {
                _starMaterial3 = new Material(Shader.Find("Fungi/StarShaderThree"));
                _starMaterial3.enableInstancing = true;
            }
            return _starMaterial3;
        }
    }

    private static Material _starMaterial4;
    public static Material StarMaterial4
    {
        get
        {
            if (_starMaterial4 == null)
            {
                _starMaterial4 = new Material(Shader.Find("Fungi/StarShaderFour"));
                _starMaterial4.enableInstancing = true;
            }
            return _starMaterial4;
        }
    }

    /// <summary>
    /// The three spawn-range materials here (plain, passive and enemy) each have a Sym counterpart
    /// below, backed by a separate shader and field.
    /// </summary>
    private static Material _spawnRangeMaterial;
    public static Material SpawnRangeMaterial
    {
        get
        {
            if(_spawnRangeMaterial == null)
            {
                _spawnRangeMaterial = new Material(Shader.Find("Fungi/SpawnRangeShader"));
            }
            return _spawnRangeMaterial;
        }
    }

    private static Material _passiveSpawnRangeMaterial;
    /// <summary>
    /// The shader name puts Passive after SpawnRange while the property puts it first, so searching
    /// by one spelling will not find the other.
    /// </summary>
    public static Material PassiveSpawnRangeMaterial
    {
        get
        {
            if(_passiveSpawnRangeMaterial == null)
            {
                _passiveSpawnRangeMaterial = new Material(Shader.Find("Fungi/SpawnRangePassiveShader"));
            }
            return _passiveSpawnRangeMaterial;
        }
    }

    private static Material _spawnRangeEnemyMaterial;
    /// <summary>
    /// The backing field is _spawnRangeEnemyMaterial while the property is EnemySpawnRangeMaterial,
    /// so the two names do not match word for word.
    /// </summary>
    public static Material EnemySpawnRangeMaterial
    {
        get
        {
            if(_spawnRangeEnemyMaterial == null)
            {
                _spawnRangeEnemyMaterial = new Material(Shader.Find("Fungi/SpawnRangeEnemyShader"));
            }
            return _spawnRangeEnemyMaterial;
        }
    }

    private static Material _symSpawnRangeMaterial;
    /// <summary>
    /// The Sym materials are cached independently of their plain counterparts, so creating one
    /// never creates or alters the other.
    /// </summary>
    public static Material SymSpawnRangeMaterial
    {
        get
        {
            if(_symSpawnRangeMaterial == null)
            {
                _symSpawnRangeMaterial = new Material(Shader.Find("Fungi/SymSpawnRangeShader"));
            }
            return _symSpawnRangeMaterial;
        }
    }

    private static Material _symPassiveSpawnRangeMaterial;
    public static Material SymPassiveSpawnRangeMaterial
    {
        get
        {
            if(_symPassiveSpawnRangeMaterial == null)
            {
                _symPassiveSpawnRangeMaterial = new Material(Shader.Find("Fungi/SymSpawnRangePassiveShader"));
            }
            return _symPassiveSpawnRangeMaterial;
        }
    }

    private static Material _symSpawnRangeEnemyMaterial;
    public static Material SymEnemySpawnRangeMaterial
    {
        get
        {
            if(_symSpawnRangeEnemyMaterial == null)
            {
                _symSpawnRangeEnemyMaterial = new Material(Shader.Find("Fungi/SymSpawnRangeEnemyShader"));
            }
            return _symSpawnRangeEnemyMaterial;
        }
    }

    private static Material _petriTerrainMaterial;
    /// <summary>
    /// PetriTerrainMaterial and SymPetriTerrainMaterial come from two distinct shaders and are
    /// stored in two distinct fields.
    /// </summary>
    public static Material PetriTerrainMaterial
    {
        get
        {
            if(_petriTerrainMaterial == null)
            {
                _petriTerrainMaterial = new Material(Shader.Find("Fungi/PetriTerrainShader"));
            }
            return _petriTerrainMaterial;
        }
    }

    private static Material _symPetriTerrainMaterial;
    public static Material SymPetriTerrainMaterial
    {
        get
        {
            if(_symPetriTerrainMaterial == null)
            {
                _symPetriTerrainMaterial = new Material(Shader.Find("Fungi/SymPetriTerrainShader"));
            }
            return _symPetriTerrainMaterial;
        }
    }

    private static Material _fogMaterial;
    /// <summary>
    /// The property is called FogBlitMaterial but its field is _fogMaterial and its shader is
    /// FogShaderV2, so all three names have to be followed when tracing it.
    /// </summary>
    public static Material FogBlitMaterial
    {
        get
        {
            if(_fogMaterial == null)
            {
                _fogMaterial = new Material(Shader.Find("Fungi/FogShaderV2"));
            }
            return _fogMaterial;
        }
    }

    private static Material _magnifierMaterial;
    public static Material MagnifierMaterial
    {
        get
        {
            if(_magnifierMaterial == null)
            {
                _magnifierMaterial = new Material(Shader.Find("Fungi/MagnifierShader"));
            }
            return _magnifierMaterial;
        }
    }

    private static Material _fogBlitMaterial_72;
    /// <summary>
    /// This is its own shader and cached instance, separate from FogBlitMaterial, even though the
    /// names differ only by the _72 suffix.
    /// </summary>
    public static Material FogBlitMaterial_72
    {
        get
        {
            if(_fogBlitMaterial_72 == null)
            {
                _fogBlitMaterial_72 = new Material(Shader.Find("Fungi/FogShaderV2_72"));
            }
            return _fogBlitMaterial_72;
        }
    }

    private static Material _fogTextureMaterial;
    /// <summary>
    /// FogTextureMaterial and FogTextureGlassMaterial each build their own material from their own
    /// shader rather than sharing one.
    /// </summary>
    public static Material FogTextureMaterial
    {
        get {
            if(_fogTextureMaterial == null) {
                _fogTextureMaterial = new Material(Shader.Find("Fungi/FogTextureShader"));
            }
            return _fogTextureMaterial;
        }
    }

    private static Material _fogTextureGlassMaterial;
    public static Material FogTextureGlassMaterial {
        get {
            if(_fogTextureGlassMaterial == null) {
                _fogTextureGlassMaterial = new Material(Shader.Find("Fungi/FogTextureGlassShader"));
            }
            return _fogTextureGlassMaterial;
        }
    }

    private static Material _axonMaterial;
    public static Material AxonMaterial
    {
        get
        {
            if(_axonMaterial == null)
            {
                // The shader name AxonTransportShader differs from the property name AxonMaterial.
                _axonMaterial = new Material(Shader.Find("Fungi/AxonTransportShader"));
            }
            return _axonMaterial;
        }
    }

    private static Material _axonLoaderMaterial;
    /// <summary>
    /// AxonLoaderMaterial is cached separately from AxonMaterial and built from another shader.
    /// </summary>
    public static Material AxonLoaderMaterial {
        get {
            if(_axonLoaderMaterial == null) {
                _axonLoaderMaterial = new Material(Shader.Find("Fungi/AxonLoaderShader"));
            }
            return _axonLoaderMaterial;
        }
    }

    /// <summary>
    /// Each operand reads a property, so calling this creates and caches those six materials if
    /// they do not exist yet, not just tests them.
    /// </summary>
    public static bool SupportCheck()
    {
        // The && operators short-circuit, so evaluation stops at the first null result. With
        // FogBlitMaterial_72 null, none of the other five properties are read and no material is
        // created for them.
        return FogBlitMaterial_72 != null &&
        FogBlitMaterial != null &&
        BlobMaterial32 != null &&
        EnemySpawnRangeMaterial != null &&
        SpawnRangeMaterial != null &&
       PetriTerrainMaterial != null;
    }
}
