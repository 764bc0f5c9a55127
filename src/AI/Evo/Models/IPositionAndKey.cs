/*
 * Declares a contract for objects that expose an integer Key.
 */
namespace AI.Evo.Models
{
    public interface IPositionAndKey
    {
        int Key { get; }
    }
}
