/// <summary>
/// Read-only view of an engaged powerup: its type, Energy and LeechingFromEnergy.
/// </summary>
public interface IEngagedPowerup
{
    Powerups.PowerupTypes EngagedPowerupType { get; }
    int LeechingFromEnergy { get; }
    int Energy { get; }
}
