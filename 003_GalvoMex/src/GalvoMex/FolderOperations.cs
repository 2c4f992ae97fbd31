/*
 * Wraps System.IO folder work in calls that return a bool instead of throwing. DeleteFolder clears
 * attributes and removes files through FileOperations before the recursive delete, and CopyFolder
 * walks the tree recursively. The attribute helpers pass folder paths straight to FileOperations.
 * Failures are either traced or handed to ExceptionHandler.
 */
using System;
using System.IO;

namespace GalvoMex
{
  public static class FolderOperations
  {
    public static bool DeleteFolder(string folderPath)
    {
      bool outcome = false;

      try
      {
        if (Directory.Exists(folderPath))
        {
          // Attributes are reset to Normal on every nested folder first, so that no folder still
          // carries read-only or other attributes when the recursive delete runs; the files are
          // then removed one by one through FileOperations.
          string[] directories = Directory.GetDirectories(folderPath, "*", SearchOption.AllDirectories);
          directories.ForEach((directory) => SetFolderAttributes(directory, FileAttributes.Normal));

          string[] files = Directory.GetFiles(folderPath, "*", SearchOption.AllDirectories);
          files.ForEach((file) => FileOperations.DeleteFile(file));

          SetFolderAttributes(folderPath, FileAttributes.Normal);

          Directory.Delete(folderPath, true);
        }

        // A folder that does not exist counts as already deleted and also yields true.
        outcome = true;
      }
      catch (Exception ex)
      {
        ELROVANDiagnostics.TraceError("DeleteFolder - folderPath = {0}, exception = {1}", folderPath, ex.Message);
      }

      return outcome;
    }

    public static bool CopyFolder(string sourceFolder, string destFolder)
    {
      bool outcome = false;

      try
      {
        if (!Directory.Exists(destFolder))
        {
          Directory.CreateDirectory(destFolder);
        }

        // Copy the files and overwrite existing files.
        string[] files = Directory.GetFiles(sourceFolder);

        // Only top-level files are copied here, overwriting any file with the same name; deeper
        // levels come from the recursive call below.
        for (int i = 0; i < files.Length; i++)
        {
          string file = files[i];
          string name = Path.GetFileName(file);
          if (name != null)
          {
            string destFile = Path.Combine(destFolder, name);
            File.Copy(file, destFile, true);
          }
        }

        // Copy directories.
        string[] folders = Directory.GetDirectories(sourceFolder);

        for (int i = 0; i < folders.Length; i++)
        {
          string folder = folders[i];
          // For a directory path GetFileName returns its last segment, so source\a is copied to
          // destFolder\a before recursing.
          string name = Path.GetFileName(folder);
          if (name != null)
          {
            string destFolderLocal = Path.Combine(destFolder, name);
            CopyFolder(folder, destFolderLocal);
          }
        }

        outcome = true;
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex);
      }

      return outcome;
    }

    public static bool CreateFolder(string path)
    {
      bool outcome = false;

      try
      {
        if (!Directory.Exists(path))
        {
          Directory.CreateDirectory(path);
        }
        // An already existing folder is treated as success.
        outcome = true;
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex);
      }

      return outcome;
    }

    public static bool FolderExists(string path)
    {
      return Directory.Exists(path);
    }

    public static FileAttributes GetFolderAttributes(string folderPath)
    {
      return FileOperations.GetFileAttributes(folderPath);
    }

    public static bool SetFolderAttributes(string folderPath, FileAttributes attributes)
    {
      return FileOperations.SetFileAttributes(folderPath, attributes);
    }
  }
}
