// Further members of partial model classes: the colours of Fungi and FungiController, the
// spawn position of SpawnOptions and the node list of TerrainGenAlgoritm.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class Fungi
{
    private Color _color;
    public Action<Color> OnChangeColor;
}

public abstract partial class FungiController
{
    public Color ControllerColor { get; protected set; }
    public Action<Color> OnColorChange;
}

public partial class SpawnOptions
{
    public Vector2 WorldPos;
}

public partial class TerrainGenAlgoritm
{
    public List<Vector3> nodes;
}
