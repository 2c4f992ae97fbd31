/*
 * Deletes leftover capture and temporary files from the local folder, the remote folder or both,
 * depending on the sync direction. Each file that matches one of the fixed patterns is wrapped in
 * a name-only digest and passed to a DeleteOperation, along with the Simulate flag. Any exception
 * is handed to ExceptionHandler and ends the remaining deletions.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using GalvoMex;
using VelviTro.UserSettings.Sync.Operations;
#endregion

namespace VelviTro.UserSettings.Sync.Capturing {
  internal partial class CaptureFileDeleter {
    /// <summary>
    /// A file can match more than one pattern. For example, Meta.a.tmp matches both "*.*.tmp" and
    /// "Meta.*.tmp", so it is processed twice.
    /// </summary>
    protected string[] FileFilters = new string[] { "RCAPTURE.*.REG",
      "RCAPTURE.*.FOLDERCAPTURE",
      "RCAPTURE.*.MAP.CAPTURE",
      "*.*.tmp",
      "Meta.*.tmp"
    };

    public bool Simulate { get; set; }

    public void Delete(SettingContainer container, DirectionTypes direction, string localfolder, string remotefolder, bool simulate = false) {
      // Stored on the instance, so the value stays in place for later calls.
      Simulate = simulate;
      try {
        switch (direction) {
          // An unknown direction only logs and deletes nothing.
          case DirectionTypes.Unknown:
            ELROVANDiagnostics.TraceError("Direction was unknwon");
            break;
          case DirectionTypes.RemoteToLocal:
            // Delete local files
            Delete(container, localfolder, SyncLocation.Local);
            break;
          case DirectionTypes.LocalToRemote:
            // Delete remote files
            Delete(container, remotefolder, SyncLocation.Remote);
            break;
          case DirectionTypes.BothWays:
            // Delete remote and local
            Delete(container, remotefolder, SyncLocation.Remote);
            Delete(container, localfolder, SyncLocation.Local);
            break;
        }

      } catch (Exception ex) {
        ExceptionHandler.HandleException(ex);
      }
    }

    #region Private Methods

    private void Delete(SettingContainer container, string targetfolder, SyncLocation logicalLocation) {
      foreach (string filter in FileFilters) {
        ELROVANDiagnostics.TraceInfo("Delete file filter '{0}' in folder '{1}' for container '{2}'", filter, targetfolder, container.Setting);
        foreach (FileInfo f in CreateFileInfoLists(container, filter, targetfolder, logicalLocation))
          new DeleteOperation(logicalLocation, targetfolder, new MiniFileDigest(f.Name)).Execute(Simulate);
      }
    }

    #region CreateFileInfoLists
    private List<FileInfo> CreateFileInfoLists(SettingContainer container, string filter, string folder, SyncLocation logicalLocation) {
      List<FileInfo> result = null;
      // A missing folder throws here. With three-character extension patterns, "RCAPTURE.*.REG"
      // also matches RCAPTURE.x.REGSS under .NET wildcard rules.
      result = new List<FileInfo>(Directory.GetFiles(folder, filter).Select(f => new FileInfo(f)));
      // This removes those longer-extension matches, comparing without regard to case.
      result.RemoveAll(f => f.Name.EndsWith(".regss", StringComparison.CurrentCultureIgnoreCase));
      return result;
    }
    #endregion
        
    #region MiniFileDigest
    /// <summary>
    /// Carries only the file name; the folder travels separately in DeleteOperation.
    /// </summary>
    private class MiniFileDigest : IFileDigest {
      public MiniFileDigest(string filename) {
        this.Filename = filename;
      }
      public string Filename { get; set; }
    }

    #endregion
    #endregion
  }
}
