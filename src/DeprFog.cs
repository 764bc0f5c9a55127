/*
 * Abstract fog component whose static field points at the most recently awakened instance and is
 * cleared again in OnDestroy. Start calls the subclass hooks in a fixed order: mesh, then texture,
 * then material, then initial discovery. Subclasses also supply the handlers for node spawn, node
 * destruction and removal from a fungi.
 */
using UnityEngine;

public abstract class DeprFog : MonoBehaviour
{
    protected static DeprFog _instance;
    protected Session session;
    protected Fungi fungi;

    protected MeshRenderer meshRenderer;
    protected MeshFilter meshFilter;

    public virtual float Z => -5.0f;

    private void Awake()
    {
        _instance = this;
    }

    // Use this for initialization
    private void Start()
    {
        createMesh();
        createTexture();
        applyMaterial();

        initialDiscovery();
    }

    protected abstract void applyMaterial();

    protected abstract void createMesh();

    protected abstract void createTexture();

    protected abstract void initialDiscovery();

    private void OnDestroy()
    {
        _instance = null;
    }

    protected abstract void nodeDidSpawn(Node node);

    protected abstract void nodeWillDestroy(Node node);

    protected abstract void nodeWasRemovedFromFungi(Node node);
}
