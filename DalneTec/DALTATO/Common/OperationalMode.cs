/*
 * Two run modes; Live is 0, so it is the default.
 */
using System.Runtime.CompilerServices;

namespace DalneTec.DALTATO.Common
{
    public enum OperationalMode
    {
        Live = 0,
        Simulation = 1,
    }
}
