/*
 * Smaller hover snapshot for a node that belongs to another player, holding only energy, leech and
 * anchor state.
 */
using System;

[Serializable]
public class JSHoverOther
{
  public string Name;
  public int Energy;
  public bool IsLeeched;
  public string LeechedByName;
  public bool IsLeeching;
  public string LeechingFromName;
  public int LeechingFromEnergy;
  public bool IsAnchor;

  public JSHoverOther(Node node)
  {
    this.Name = node.Fungi.PlayerName;
    this.Energy = node.Energy;
    this.IsLeeched = node.IsLeeched;
    this.IsAnchor = node.IsAnchor;
    if (node.LeechedBy != null)
      this.LeechedByName = node.LeechedBy.UnitName;
    this.IsLeeching = node.IsLeeching;
    // Returning early leaves LeechingFromName null and LeechingFromEnergy 0 when the node draws
    // from nothing.
    if (node.LeechingFrom == null)
      return;
    this.LeechingFromName = node.LeechingFrom.UnitName;
    this.LeechingFromEnergy = node.LeechingFrom.Energy;
  }
}
