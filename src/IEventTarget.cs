/*
 * Receives input events on game objects: mouse up and down on nodes, hover start and end on nodes,
 * axons, food and powerups, and left and right axon clicks. A node drag is reported as a start,
 * repeated drag updates and an end, each with a world position. Ownership queries and the Fungi
 * property let the caller check units.
 */
using UnityEngine;

public interface IEventTarget
{
    void OnNodeLeftMouseUp(Node node);
    void OnNodeRightMouseUp(Node node);
    void OnNodeLeftMouseDown(Node node);
    void OnNodeRightMouseDown(Node node);
    void OnNodeHoverStart(Node node);
    void OnNodeHoverEnd(Node node);
    void OnAxonHoverStart(Axon axon);
    void OnAxonHoverEnd(Axon axon);
    void OnAxonClick(Axon axon);
    void OnAxonRightClick(Axon axon);
    void OnFoodHoverStart(Food food);
    void OnFoodHoverEnd(Food food);
    void OnPowerupHoverStart(Powerup powerup);
    void OnPowerupHoverEnd(Powerup powerup);
    void OnEligableForDragChange(bool onCore);
    void OnNodeDragStart(Node node, Vector2 worldPos, bool powerup);
    void OnNodeDrag(Node node, Vector2 worldPos);
    void OnNodeDragEnd(Node node, Vector2 worldPos, bool dragWasLongerThanMinDuration);
    bool IsOwned(BaseUnit unit);
    bool IsOwnedAndCanSpawn(BaseUnit unit);
    Fungi Fungi { get; }
}
