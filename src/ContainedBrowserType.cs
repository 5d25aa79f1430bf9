/*
 * Data-contract enum of ways a contained browser can be shown; each EnumMember value sets the text
 * written when it is serialized.
 */
using Evritra.TVT.Core.Logging;
using System.Runtime.Serialization;

namespace Evritra.SimpleTap.AddonInfo
{
    [DataContract]
    public enum ContainedBrowserType
    {
        /// <summary>
        /// Zero value, so it is the default for an unset field.
        /// </summary>
        NotSupported = 0,

        [EnumMember(Value = "Flyout")]
        Flyout = 1,

        [EnumMember(Value = "Buddy")]
        Buddy = 2,

        [EnumMember(Value = "Window")]
        Window = 3,

        [EnumMember(Value = "FullScreen")]
        FullScreen = 4,

        [EnumMember(Value = "FullScreenMinusToolbar")]
        FullScreenMinusToolbar = 5
    }
}
