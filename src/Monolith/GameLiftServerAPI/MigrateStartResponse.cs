/*
 * Serializable reply holding a migrate id and a queue name.
 */
using System;
using UnityEngine;

namespace Monolith.GameLiftServerAPI
{
    [Serializable]
    public class MigrateStartResponse
    {
        public string MigrateId;
        public string QueueName;
    }
}
