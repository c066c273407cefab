/*
 * Log severity levels. Verbose, VerboseWarning and VerboseError are Note, Warning and Error plus
 * three.
 */
using UnityEngine;

namespace GM_TOOL
{
    public enum LOG_TYPE
    {
        None = 0,
        Note,
        Warning = 2,
        Error = 3,
        Verbose = 4,
        VerboseWarning = 5,
        VerboseError = 6
    };
}
