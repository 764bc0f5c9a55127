/*
 * HofType values None, Weekly and AllTime, each an EnumMember of the data contract.
 */
using System.Runtime.Serialization;

[DataContract]
public enum HofType
{
    [EnumMember]
    None,
    [EnumMember]
    Weekly,
    [EnumMember]
    AllTime
};
