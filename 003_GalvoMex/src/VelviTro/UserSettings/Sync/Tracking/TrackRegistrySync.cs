/*
 * Supplies the file-name pattern that TrackSyncBase uses to match "<FilePattern>-*.reg.xml"
 * tracks.
 */
using GalvoMex;

namespace VelviTro.UserSettings.Sync.Tracking
{
    public class TrackRegistrySync : TrackSyncBase
    {
        public TrackRegistrySync()
        {
        }

        protected override string FileFilter
        {
            get { return "{0}-*.reg.xml"; }
        }
    }
}
