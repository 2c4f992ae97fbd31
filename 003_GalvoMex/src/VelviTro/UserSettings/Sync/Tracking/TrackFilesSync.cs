/*
 * Supplies the file-name pattern that TrackSyncBase uses to match "<FilePattern>-*.file.xml"
 * tracks.
 */
using GalvoMex;

namespace VelviTro.UserSettings.Sync.Tracking
{
    public class TrackFilesSync : TrackSyncBase
    {
        public TrackFilesSync()
        {
        }

        protected override string FileFilter
        {
            get { return "{0}-*.file.xml"; }
        }

    }

}
