/*
 * Plain serializable data with no behavior: an Alias record with its ARN, id, name, description
 * and two timestamps, plus a nested RoutingStrategy holding a fleet id, message and type.
 */
using System;

namespace Monolith
{
    [System.Serializable]
    public class Alias
    {
        public string AliasArn;
        public string AliasId;
        public long CreationTime;
        public string Description;
        public long LastUpdatedTime;
        public string Name;
        public RoutingStrategy RoutingStrategy;
    }

    [System.Serializable]
    public class RoutingStrategy
    {
        public string FleetId;
        public string Message;
        public string Type;
    }
}
