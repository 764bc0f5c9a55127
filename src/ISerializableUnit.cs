/*
 * Unit state written to and read from binary streams, then finalized against the UnitManager.
 */
using UnityEngine;
using System.IO;

public interface ISerializableUnit {
    void Serialize(BinaryWriter writer);
    void Deserialize(BinaryReader reader);
    void FinalizeDeserialization(UnitManager unitManager);
}
