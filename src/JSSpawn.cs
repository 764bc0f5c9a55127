/*
 * Name and energy of the node a spawn starts from.
 */
using System;

[Serializable]
public class JSSpawn
{
  public string Name;
  public int Energy;

  public JSSpawn(InputSpawnHandle spawnHandle)
  {
    this.Name = spawnHandle.Origin.Fungi.PlayerName;
    this.Energy = spawnHandle.Origin.Energy;
  }
}
