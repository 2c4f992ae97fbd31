/*
 * Two-value tracing enum; Local defaults to 0 and Global to 1.
 */
namespace GalvoMex.Diagnostics.Tracing {
    internal enum LocalGlobal {
        Local,
        Global
    }
}
