/*
 * Static helpers that wrap file-system and process calls so that a failure comes back as a return
 * value (false, 0, null or an empty string) instead of an exception. Read-style helpers send
 * errors to ExceptionHandler.HandleException, while delete, copy, move and rename trace them
 * through ELROVANDiagnostics.TraceError. Some helpers build on each other: FileLength uses
 * TryGetFileInfo, SetFileAttributes filters through GetSettableAttributes, and MoveFile relies on
 * DeleteFile. The Execute overloads all funnel into one that starts the process and then
 * optionally waits for it. No state is shared between calls.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace GalvoMex
{
    public static partial class FileOperations
    {

        /// <summary>
        /// Resolves paths that start with a "$SPECIAL" segment through Environment.SpecialFolder;
        /// any other path goes through ordinary %VAR% expansion. For example,
        /// "$SPECIAL\ApplicationData\Foo\a.txt" splits into four parts. "ApplicationData" parses as
        /// the folder, and the remaining "Foo\a.txt" is combined onto that folder's path.
        /// </summary>
        public static string ExpandEnvironmentVariablesSpecial(string path)
        {
            // Null, empty or whitespace input is returned exactly as given.
            if (string.IsNullOrWhiteSpace(path))
            {
                return path;
            }

            string[] split = path.Split(new char[] { Path.DirectorySeparatorChar });
            string expandedPath = "";
            try
            {
                // The prefix match ignores case. The folder name given to Enum.TryParse must still
                // match the enum member's case.
                if (split[0].ToUpper().Equals("$SPECIAL"))
                {
                    System.Environment.SpecialFolder folder;
                    if (Enum.TryParse(split[1], out folder))
                    {
                        // With only two segments, the bare folder path is returned. The join
                        // starts at index 2 so that the prefix and the folder name are skipped.
                        expandedPath = split.Length <= 2 ? Environment.GetFolderPath(folder) : Path.Combine(Environment.GetFolderPath(folder), string.Join(Path.DirectorySeparatorChar.ToString(), split, 2, split.Length - 2));
                    }
                    else
                    {
                        // When the folder name does not parse, the whole path falls back to normal
                        // expansion, so the "$SPECIAL" text stays in the result.
                        return Environment.ExpandEnvironmentVariables(path);
                    }
                }
                else
                {
                    return Environment.ExpandEnvironmentVariables(path);
                }
            }

            catch (Exception ex)
            {
                // This catch is reached, for example, when the path is just "$SPECIAL" and
                // split[1] is out of range. The input is then returned unchanged after logging.
                ExceptionHandler.HandleException(ex, "FileOperations.ExpandEnvironmentVariablesSpecial - failed for path:" + path);
                expandedPath = path;
            }
            return expandedPath;
        }

        /// <summary>
        /// This routine is a wrapper around the FileInfo class in the BCL which handles exceptions 
        /// in accessing the file like - Path Too Long, Unauthorized Access, File Not Found  etc.
        /// </summary>
        public static bool TryGetFileInfo(string filePath, out FileInfo fileInfo)
        {
            bool retVal = false;
            fileInfo = null;
            try
            {
                // Constructing a FileInfo does not require the file to exist. A true result only
                // means the path was accepted, not that the file is present.
                fileInfo = new FileInfo(filePath);
                if (fileInfo != null)
                {
                    retVal = true;
                }
            }
            catch
            {
            }

            return retVal;
        }



        /// <summary>
        /// Returns false both for a missing file and when the check throws.
        /// </summary>
        public static bool FileExists(string filePath)
        {
            bool exists = false;
            try
            {
                exists = File.Exists(filePath);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return exists;
        }

        /// <summary>
        /// Returns 0 both for an empty file and on any failure. A missing file makes
        /// fileInfo.Length throw, and the catch below handles that.
        /// </summary>
        public static long FileLength(string filePath)
        {
            long retVal = 0;
            try
            {
                FileInfo fileInfo;
                if (TryGetFileInfo(filePath, out fileInfo))
                {
                    retVal = fileInfo.Length;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return retVal;
        }

        /// <summary>
        /// On failure the result is 0, which is not a named FileAttributes flag, so callers can
        /// test for it.
        /// </summary>
        public static FileAttributes GetFileAttributes(string filePath)
        {
            FileAttributes attributes = 0;
            try
            {
                attributes = File.GetAttributes(filePath);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return attributes;
        }

        /// <summary>
        /// Only the flags kept by GetSettableAttributes are applied. Any other bits in the argument
        /// are silently dropped rather than passed to File.SetAttributes.
        /// </summary>
        public static bool SetFileAttributes(string filePath, FileAttributes attributes)
        {
            bool success = false;
            try
            {
                FileAttributes newAttributes = GetSettableAttributes(attributes);
                File.SetAttributes(filePath, newAttributes);
                success = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return success;
        }

        /// <summary>
        /// Copies eight specific flags into a fresh value and ignores the rest. For example,
        /// ReadOnly|Compressed|Directory yields just ReadOnly, and an input of 0 yields 0.
        /// </summary>
        private static FileAttributes GetSettableAttributes(FileAttributes attributes)
        {
            FileAttributes settableAttributes = 0;
            if (attributes.HasFlag(FileAttributes.Archive))
            {
                settableAttributes |= FileAttributes.Archive;
            }
            if (attributes.HasFlag(FileAttributes.Hidden))
            {
                settableAttributes |= FileAttributes.Hidden;
            }
            if (attributes.HasFlag(FileAttributes.Normal))
            {
                settableAttributes |= FileAttributes.Normal;
            }
            if (attributes.HasFlag(FileAttributes.NotContentIndexed))
            {
                settableAttributes |= FileAttributes.NotContentIndexed;
            }
            if (attributes.HasFlag(FileAttributes.Offline))
            {
                settableAttributes |= FileAttributes.Offline;
            }
            if (attributes.HasFlag(FileAttributes.ReadOnly))
            {
                settableAttributes |= FileAttributes.ReadOnly;
            }
            if (attributes.HasFlag(FileAttributes.System))
            {
                settableAttributes |= FileAttributes.System;
            }
            if (attributes.HasFlag(FileAttributes.Temporary))
            {
                settableAttributes |= FileAttributes.Temporary;
            }
            return settableAttributes;
        }


        public static bool DeleteFile(string filePath)
        {
            bool success = false;
            try
            {
                // A file that does not exist counts as deleted, so the method returns true for it;
                // MoveFile depends on this when the destination is new.
                if (File.Exists(filePath))
                {
                    //to remove any read only attributes on the file before deleting
                    File.SetAttributes(filePath, FileAttributes.Normal);
                    File.Delete(filePath);
                }
                success = true;
            }
            catch (Exception ex)
            {
                ELROVANDiagnostics.TraceError("Unable to delete file {0}, reason: {1}", filePath, ex.Message);
            }
            return success;
        }

        /// <summary>
        /// By default an existing destination is overwritten. Passing false makes an existing
        /// destination a failure that is traced and reported as false.
        /// </summary>
        public static bool CopyFile(string sourceFileName, string destinationFileName, bool overwriteDestination = true)
        {
            bool success = false;
            try
            {
                File.Copy(sourceFileName, destinationFileName, overwriteDestination);
                success = true;
            }
            catch (Exception ex)
            {
                ELROVANDiagnostics.TraceError("Unable to copy file {0} to {1}, reason: {2}", sourceFileName, destinationFileName, ex.Message);
            }
            return success;
        }

        public static bool MoveFile(string sourceFileName, string destinationFileName)
        {
            bool success = false;
            try
            {
                // The source is first moved beside the destination, so a missing or locked source
                // fails before anything is deleted. The destination is then cleared because
                // File.Move fails when the target exists.
                string movedFileName = destinationFileName + "." + Guid.NewGuid().ToString("N");
                // The temporary name is the destination plus "." and 32 hex digits from the GUID,
                // so it sits in the destination's directory.
                File.Move(sourceFileName, movedFileName);
                if (DeleteFile(destinationFileName))
                {
                    File.Move(movedFileName, destinationFileName);
                    success = true;
                }
                else
                {
                    // If the destination could not be cleared, the file is moved back to its
                    // original name and the method returns false.
                    File.Move(movedFileName, sourceFileName);
                }
            }
            catch (Exception ex)
            {
                ELROVANDiagnostics.TraceError("Unable to move file {0} to {1}, reason: {2}", sourceFileName, destinationFileName, ex.Message);
            }
            return success;
        }

        /// <summary>
        /// Unlike MoveFile, this does not clear the destination first, so an existing target makes
        /// File.Move throw and the method returns false.
        /// </summary>
        public static bool RenameFile(string sourceFileName, string destinationFileName)
        {
            bool success = false;
            try
            {
                //Retain the existing file attributes, during a rename 
                File.Move(sourceFileName, destinationFileName);
                success = true;
            }
            catch (Exception ex)
            {
                ELROVANDiagnostics.TraceError("Unable to rename file {0} to {1}, reason: {2}", sourceFileName, destinationFileName, ex.Message);
            }
            return success;
        }

        public static string ReadFile(string filePath)
        {
            string fileContent = null;
            try
            {
                // The whole file is read into memory and decoded as UTF-16 little-endian whatever
                // its real encoding. Failure gives null, while an empty file gives an empty
                // string.
                byte[] fileBytes = File.ReadAllBytes(filePath);
                fileContent = Encoding.Unicode.GetString(fileBytes);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return fileContent;
        }

        public static string GetTempFile()
        {
            string tempFile = string.Empty;
            try
            {
                // Path.GetTempFileName creates an empty file on disk. The caller owns that file
                // and is responsible for deleting it.
                tempFile = Path.GetTempFileName();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return tempFile;
        }

        public static string GetTempPath()
        {
            string tempPath = string.Empty;
            try
            {
                tempPath = Path.GetTempPath();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return tempPath;
        }

        /// <summary>
        /// Splits on the last backslash literally, not on Path.DirectorySeparatorChar. For example,
        /// "C:\dir\a.txt" gives "C:\dir". A backslash at index 0, or none at all, gives an empty
        /// string, and a null input is logged and also gives an empty string.
        /// </summary>
        public static string GetPath(string filePath)
        {
            string path = string.Empty;
            try
            {
                int index = filePath.LastIndexOf("\\");
                if (index > 0)
                {
                    path = filePath.Substring(0, index);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return path;
        }

        /// <summary>
        /// Uses the same backslash rule as GetPath. "C:\dir\a.txt" gives "a.txt", while "a.txt" and
        /// "\a.txt" both give an empty string. A trailing backslash, as in "C:\dir\", also gives an
        /// empty string.
        /// </summary>
        public static string GetFile(string filePath)
        {
            string file = string.Empty;
            try
            {
                int index = filePath.LastIndexOf("\\");
                if (index > 0)
                {
                    file = filePath.Substring(index + 1);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return file;
        }

        /// <summary>
        /// Always waits for the process to exit so that its exit code can be returned.
        /// </summary>
        public static bool Execute(string filePath,
                                   string arguments,
                                   string workingDirectory,
                                   ProcessWindowStyle windowStyle,
                                   bool waitForIdleInput,
                                   out int exitCode,
                                   bool forceRunElevated = false)
        {
            return Execute(filePath,
                           arguments,
                           workingDirectory,
                           windowStyle,
                           waitForIdleInput,
                           true,
                           out exitCode,
                           forceRunElevated);
        }

        /// <summary>
        /// Discards the exit code. When waitForExit is false, the call returns as soon as the
        /// process has started.
        /// </summary>
        public static bool Execute(string filePath,
                                   string arguments,
                                   string workingDirectory,
                                   ProcessWindowStyle windowStyle,
                                   bool waitForIdleInput,
                                   bool waitForExit,
                                   bool forceRunElevated = false)
        {
            int exitCode;
            return Execute(filePath,
                           arguments,
                           workingDirectory,
                           windowStyle,
                           waitForIdleInput,
                           waitForExit,
                           out exitCode,
                           forceRunElevated);
        }

        /// <summary>
        /// Passing process by out lets the finally block close the handle whether or not starting
        /// or waiting succeeded.
        /// </summary>
        public static bool Execute(string filePath,
                                   string arguments,
                                   string workingDirectory,
                                   ProcessWindowStyle windowStyle,
                                   bool waitForIdleInput,
                                   bool waitForExit,
                                   out int exitCode,
                                   bool forceRunElevated = false)
        {
            bool executed = false;
            exitCode = 0;
            Process process = null;
            try
            {
                if (Execute(filePath, arguments, workingDirectory, windowStyle, waitForIdleInput, out process, forceRunElevated))
                {
                    if (waitForExit)
                    {
                        // Polls every 100 ms and pumps the Windows Forms message queue in between,
                        // so a UI thread stays responsive while it blocks. The same pumping can
                        // run other event handlers in the middle of this call.
                        while (!process.WaitForExit(100))//100 ms
                        {
                            Application.DoEvents();
                        }
                        // exitCode keeps its default of 0 when waitForExit is false, so 0 alone
                        // does not prove the process succeeded.
                        exitCode = process.ExitCode;
                    }
                    executed = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                if (process != null)
                {
                    // Close releases this side's process handle; it does not stop the child
                    // process if it is still running.
                    process.Close();
                    process = null;
                }
            }
            return executed;
        }

        /// <summary>
        /// A null or empty path returns false without attempting to open anything.
        /// </summary>
        public static bool OpenFileForWrite(string filePath, out FileStream fileStream)
        {
            bool success = false;
            fileStream = null;
            try
            {
                if (!string.IsNullOrEmpty(filePath))
                {
                    try
                    {
                        // Append mode creates the file if it is missing and positions writes at
                        // the end; .NET requires Write-only access for this mode. The caller owns
                        // the returned stream and must dispose it.
                        fileStream = File.Open(filePath, FileMode.Append, FileAccess.Write);
                        success = true;
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return success;
        }
    }
}
