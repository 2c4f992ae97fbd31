/*
 * Names a two-way choice, Local or Global, for tracing code.
 */
using GalvoMex.Diagnostics;

namespace GalvoMex.Diagnostics.Tracing
{
    enum LocalGlobal
    {
        Local,
        Global
    }
}
