/*
 * Wraps file, path and process operations so that failures come back as return values instead of
 * exceptions. Most methods pass errors to ExceptionHandler and return false, zero, null or an
 * empty string. GuidExtensionMethods adds a validity test against a settable sentinel and an
 * uppercase string form.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace GalvoMex {
	
	internal static class FileOperations {
		
		public static bool TryGetFileInfo(string filePath, out FileInfo fileInfo) {
			bool result = false;
			fileInfo = null;
			try {
				// Creating a FileInfo does not require the file to exist, so this succeeds for any
				// well-formed path; malformed paths throw and are swallowed silently, leaving
				// false.
				fileInfo = new FileInfo(filePath);
				if ((fileInfo != null)) {
					result = true;
				}
			}
			catch {
			}
			return result;
		}
		
		public static bool FileExists(string filePath) {
			bool result = false;
			try {
				result = File.Exists(filePath);
			}
			catch (Exception e) {
				ExceptionHandler.HandleException(e);
			}
			return result;
		}
		
		public static long FileLength(string filePath) {
			long result = 0L;
			FileInfo fileInfo = null;
			try {
				if (FileOperations.TryGetFileInfo(filePath, out fileInfo) == true) {
					// Length throws for a missing file; the handler runs and 0 is returned.
					result = fileInfo.Length;
				}
			}
			catch (Exception e) {
				ExceptionHandler.HandleException(e);
			}
			return result;
		}
		
		public static bool DeleteFile(string filePath) {
			bool result = false;
			try {
				File.Delete(filePath);
				result = true;
			}
			catch (Exception e) {
				ExceptionHandler.HandleException(e);
			}
			return result;
		}
		
		public static string ReadFile(string filePath) {
			string result = null;
			try {
				byte[] data = File.ReadAllBytes(filePath);
				result = Encoding.UTF8.GetString(data);
			}
			catch (Exception e) {
				ExceptionHandler.HandleException(e);
			}
			return result;
		}
		
		public static string GetTempFile() {
			string result = string.Empty;
			try {
				// Path.GetTempFileName creates an empty file and returns its path; on failure an
				// empty string is returned.
				result = Path.GetTempFileName();
			}
			catch (Exception e) {
				ExceptionHandler.HandleException(e);
			}
			return result;
		}
		
		public static string GetPath(string filePath) {
			string result = string.Empty;
			try {
				// Splits on the last backslash only: "C:\dir\a.txt" gives "C:\dir" here and
				// "a.txt" in GetFile. With no backslash, or one at position 0, both return an
				// empty string.
				int pathEndIndex = filePath.LastIndexOf(@"\");
				if ((pathEndIndex > 0)) {
					result = filePath.Substring(0, pathEndIndex);
				}
			}
			catch (Exception e) {
				ExceptionHandler.HandleException(e);
			}
			return result;
		}
		
		public static string GetFile(string filePath) {
			string result = string.Empty;
			try {
				int pathEndIndex = filePath.LastIndexOf(@"\");
				if ((pathEndIndex > 0)) {
					result = filePath.Substring((pathEndIndex + 1));
				}
			}
			catch (Exception e) {
				ExceptionHandler.HandleException(e);
			}
			return result;
		}
		
		public static bool Execute(string filePath, string arguments, string workingDirectory, ProcessWindowStyle windowStyle, bool waitForIdleInput, bool waitForExit, out int exitCode, bool forceRunElevated) {
			bool result = false;
			Process process = null;
			exitCode = 0;
			try {
				process = new Process();
				ProcessStartInfo info = process.StartInfo;
				info.FileName = filePath;
				info.WorkingDirectory = workingDirectory;
				info.Arguments = arguments;
				// Shell execution is required for the "runas" verb, which asks for elevation.
				info.UseShellExecute = true;
				info.WindowStyle = windowStyle;
				if (forceRunElevated) {
					info.Verb = "runas";
				}
				try {
					process.Start();
				}
				catch {
					// A failed start, including a declined elevation prompt, returns false without
					// reaching the exception handler.
					return false;
				}
				if ((waitForIdleInput == true)) {
					process.WaitForInputIdle(10000);
				}
				if ((waitForExit == true)) {
					// Waits in 25 ms slices while pumping Windows Forms messages so the UI keeps
					// responding; ExitCode is read before the finally block disposes the process.
					do  {
						Application.DoEvents();
					}
					while ((process.WaitForExit(25) != true));
					exitCode = process.ExitCode;
				}
				result = true;
			}
			catch (Exception e) {
				ExceptionHandler.HandleException(e);
			}
			finally {
				if ((process != null)) {
					process.Dispose();
				}
			}
			return result;
		}
		
		public static bool OpenFileForWrite(string filePath, out FileStream fileStream) {
			bool result = false;
			fileStream = null;
			try {
				// Only a file that does not exist yet is opened; for an existing path this returns
				// false with a null stream. The caller owns the returned stream and must dispose
				// it.
				if ((FileOperations.FileExists(filePath) == false)) {
					try {
						fileStream = File.Open(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
						if ((fileStream != null)) {
							result = true;
						}
					}
					catch {
					}
				}
			}
			catch (Exception e) {
				ExceptionHandler.HandleException(e);
			}
			return result;
		}
	}
	
	internal static class GuidExtensionMethods {
		
		static GuidExtensionMethods() {
			// Guid.Empty is the default sentinel; IsValid reports any other Guid as valid, and
			// changing InvalidGuid changes that test for all callers.
			GuidExtensionMethods.InvalidGuid = Guid.Empty;
		}
		
		public static Guid InvalidGuid {
			get;
			set;
		}
		
		public static bool IsValid(this Guid guid) {
			return (guid != GuidExtensionMethods.InvalidGuid);
		}
		
		public static string ToELROVANString(this Guid guid) {
			// "D" gives 32 hex digits in hyphen-separated groups, here uppercased.
			return guid.ToString("D").ToUpperInvariant();
		}
	}
}
