/*
 * Sync hooks: OnServerDestroy, Rectify with an energy value, and Tick.
 */
using UnityEngine;


public interface ISyncable {
    void OnServerDestroy();
    void Rectify(int energy);
    void Tick();
}
