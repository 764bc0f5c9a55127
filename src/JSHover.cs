/*
 * Snapshot of one of the player's own nodes for the hover panel, copied from the node once at
 * construction.
 */
using System;
using UnityEngine;

[Serializable]
public class JSHover
{
  public string Name;
  public int Energy;
  public bool IsLeeching;
  public bool IsLeeched;
  public bool IsBursting;
  public bool IsFull;
  public bool IsAnchor;
  public int LeechingFromEnergy;
  public string LeechingFromName;
  public string LeechedByName;
  public bool CanUpgrade;
  public bool CanBurst;
  public bool CanAnchor;
  public bool RangeIsMaxed;
  public int UpgradeCost;
  public bool ModsHaveAnchor;
  public int HoldingPowerup;
  public bool PowerupTip;

  /// <summary>
  /// Nothing here refreshes later; OnHoverUpdate needs a newly built instance to show changed
  /// values.
  /// </summary>
  public JSHover(Node node, bool puTip = false)
  {
    this.Name = node.Fungi.PlayerName;
    this.Energy = node.Energy;
    // Burst is offered only when the node allows it and is not already bursting.
    this.CanBurst = !node.IsBursting && node.CanBurst;
    this.CanUpgrade = node.CanUpgradeRange;
    this.CanAnchor = node.CanAnchor;
    this.UpgradeCost = node.RangeUpgradeCost;
    this.IsAnchor = node.IsAnchor;
    this.IsBursting = node.IsBursting;
    this.IsLeeched = node.IsLeeched;
    this.IsLeeching = node.IsLeeching;
    this.IsFull = node.IsFull;
    this.RangeIsMaxed = node.RangeIsMaxed;
    this.ModsHaveAnchor = node.ModsHaveAnchor;
    // Without a leech source, LeechingFromName stays null and LeechingFromEnergy stays 0;
    // LeechedByName follows the same rule below.
    if (node.LeechingFrom != null)
    {
      this.LeechingFromName = node.LeechingFrom.UnitName;
      this.LeechingFromEnergy = node.LeechingFrom.Energy;
    }
    if (node.LeechedBy != null)
      this.LeechedByName = node.LeechedBy.UnitName;
    // The powerup enum is cast to int so the JSON holds its numeric value.
    this.HoldingPowerup = (int) node.HoldingPowerupType;
    this.PowerupTip = puTip;
  }
}
