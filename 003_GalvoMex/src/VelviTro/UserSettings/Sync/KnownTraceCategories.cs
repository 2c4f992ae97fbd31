namespace VelviTro.UserSettings.Sync
{
    /// <summary>
    /// The trace categories the synchronisers associate with their types.
    /// </summary>
    public static class KnownTraceCategories
    {
        public const string Manifestsyncer = "ManifestSyncer";
    }
}

// Namespaces the sync files name in a using directive, and nothing else from them.
namespace VelviTro.Manifests { }
namespace VelviTro.Services.FileService { }
namespace VelviTro.UserSettings.Files { }
namespace VelviTro.Agents { }
namespace VelviTro.Common { }
namespace VelviTro.UserSettings.Sync.Scanners { }
namespace GalvoMex.Extensions { }
