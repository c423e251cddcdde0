/*
 * Gives integration calls a result code; Ok is 0 and Error is 1.
 */
using System.Runtime.Serialization;

namespace Integration
{
    [DataContract(Name = "APIReturnCode")]
    public enum IntegrationReturnCode
    {
        [EnumMember]
        Ok = 0,

        [EnumMember]
        Error = 1,

        /// <summary>
        /// Success is another name for Ok's value 0, so the two compare equal.
        /// </summary>
        Success = Ok
    };
}
