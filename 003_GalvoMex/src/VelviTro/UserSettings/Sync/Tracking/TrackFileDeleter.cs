/*
 * Deletes the tracking files of one settings container from the local folder, the remote folder or
 * both, chosen by the sync direction. The public Delete sets simulation mode, maps the direction
 * to one or two target folders and calls the private Delete for each. The private Delete builds
 * the file list through the base class and runs one DeleteOperation per listed file.
 */
using System;
using System.IO;

using GalvoMex;
using VelviTro.UserSettings.Sync.Operations;

namespace VelviTro.UserSettings.Sync.Tracking
{
    public class TrackFileDeleter : TrackBase
    {
        public TrackFileDeleter()
        {
        }

        protected override string FileFilter
        {
            // The container's FilePattern fills the placeholder, so a pattern of "Office" gives
            // "Office-*.track.xml".
            get { return "{0}-*.track.xml"; }
        }

        public void Delete(SettingContainer container, DirectionTypes direction, string localfolder, string remotefolder, bool simulate = false)
        {
            Simulate = simulate;
            try
            {
                switch (direction)
                {
                    case DirectionTypes.LocalToRemote:
                        Delete(container, remotefolder, SyncLocation.Remote);
                        break;
                    case DirectionTypes.RemoteToLocal:
                        Delete(container, localfolder, SyncLocation.Local);
                        break;
                    // The remote folder is handled before the local one, and both calls share the
                    // catch below, so an exception that escapes the remote pass skips the local
                    // one.
                    case DirectionTypes.BothWays:
                        Delete(container, remotefolder, SyncLocation.Remote);
                        Delete(container, localfolder, SyncLocation.Local);
                        break;
                    case DirectionTypes.Unknown:
                        ELROVANDiagnostics.TraceError("Unknown direction type for sync operation - ignoring");
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors are handled here and not rethrown, so the caller returns normally whether
                // or not anything was deleted.
                ExceptionHandler.HandleException(ex);
            }
        }

        private void Delete(SettingContainer container, string targetfolder, SyncLocation logicalLocation)
        {
            var filefilter = string.Format(FileFilter, container.FilePattern);

            ELROVANDiagnostics.TraceInfo("Delete file filter '{0}' in folder '{1}' for container '{2}'", filefilter, targetfolder, container.Setting);
            ExtendedFileInfoList filelist = CreateFileInfoLists(container, filefilter, targetfolder, logicalLocation, true);

            try
            {
                // Each listed file is deleted by name inside the list's base folder. An exception
                // stops the rest of this folder's files but is handled below.
                foreach (var f in filelist)
                    new DeleteOperation(filelist.LogicalLocation, filelist.BaseFolder, new MiniFileDigest(f.FileInfo.Name)).Execute(Simulate);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

    }

}
