/*
 * Pool that takes back a PoolEntity through PoolBack.
 */
using UnityEngine;

namespace Pool {
    public interface IUnitPool {
        void PoolBack (PoolEntity poolEntity);
    }
}
