/// <summary>
/// Receives a BaseUnit through OnDiscover.
/// </summary>
public interface IDiscoverer {
    void OnDiscover (BaseUnit unit);
}
