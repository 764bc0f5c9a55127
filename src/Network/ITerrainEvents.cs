/*
 * Receives petri radius changes as a terrain event.
 */
using UnityEngine;
using static Network.Commands;

namespace Network {
    public interface ITerrainEvents {
        void OnPetriRadiusChange(PetriRadiusChangeMsg msg);
    }
}
