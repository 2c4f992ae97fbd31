using System;
using System.Collections.Generic;
using System.Linq;
using GalvoMex;
using System.Diagnostics;
using GalvoMex.Extensions;
using VelviTro.UserSettings.Sync.Operations;

namespace VelviTro.UserSettings.Sync.Capturing
{
	public class ManifestSyncer
	{
		private readonly int _numberOfHistoryItemsToKeep = 5;
		private SyncWorkingSet _workingSet;
		private ManifestSyncResult _prepared;
		private ManifestSyncResult _executed;
		private FileGroup _filegroup;

		static ManifestSyncer()
		{
			// Associate Manifestsyncer messages with the ManifestSyncr.
			ELROVANDiagnostics.AddCategoryAssociation(typeof(ManifestSyncer), KnownTraceCategories.Manifestsyncer);
		}

		/// <summary>
		/// Default syncer: CompFiles group, keeping 5 history items.
		/// </summary>
		internal ManifestSyncer()
			: this(FileGroup.CompFiles, 5)
		{ }

		public ManifestSyncer(FileGroup filegroup, int numberOfHistoryItemsToKeep)
		{
			_filegroup = filegroup;
			// Defaults to CompFiles, which turns the age cut-off off until a caller sets another
			// group.
			HistoryDateCutterGroup = FileGroup.CompFiles;
			// Replaces the field's default of 5.
			_numberOfHistoryItemsToKeep = numberOfHistoryItemsToKeep;
		}

		/// <summary>
		/// The group of files that will be used to determine the files to keep and the files that can be deleteted based upon there datetime stamp.
		/// </summary>
		public FileGroup HistoryDateCutterGroup { get; set; }

		/// <summary>
		/// The number of history items to keep
		/// </summary>
		public int NumberOfHistoryItemsToKeep
		{
			get { return _numberOfHistoryItemsToKeep; }
		}

		/// <summary>
		/// The filegroup to sync
		/// </summary>
		public FileGroup FileGroupToSync
		{
			get { return _filegroup; }
		}

		/// <summary>
		/// Contains the working set
		/// </summary>
		internal SyncWorkingSet WorkingSet
		{
			get { return _workingSet; }
		}

		/// <summary>
		/// Contains the prepared sync result, available after calling Prepare
		/// </summary>
		public ManifestSyncResult Prepared
		{
			get { return _prepared; }
		}

		/// <summary>
		/// Contains the executed sync result, available after calling ExecuteSync
		/// </summary>
		internal ManifestSyncResult Executed
		{
			get { return _executed; }
		}

		/// <summary>
		/// Prepares the merging of two filecollections
		/// </summary>
		/// <param name="local"></param>
		/// <param name="remote"></param>
		public void Prepare(Manifest local, Manifest remote)
		{
			ELROVANDiagnostics.TraceInfo("{0} - Syncing {1} to {2}",
				_filegroup,
				local.FilePath,
				remote.FilePath);

			// A second Prepare is refused until PrepareFileOperations has consumed the working set
			// and reset it to null.
			if (_workingSet != null)
				throw new InvalidOperationException("You cannot call another Prepare before you did ExecuteSync");

			// Create clones of local and remote, and only take items from these filegroup(s) into account
			_workingSet = new SyncWorkingSet(_filegroup, local, remote);

			#region Building dates collection from both collections

			// Build a list of all dates from these file collections, for files that
			// are in the given file group
			var groupFiles = new List<FileDigest>();
			groupFiles.AddRange(local.Files.Where(f => (f.Group == _filegroup)));
			groupFiles.AddRange(remote.Files.Where(f => (f.Group == _filegroup)));

			// #######################################################################################
			// NOTE: Clone the FileDigests!!! Clones should be changed, originals should not!
			// #######################################################################################
			List<DateTime> AllDates = groupFiles.Select(f => f.FileDateTimeUtc).Distinct().OrderByDescending(d => d).ToList();

			#endregion

			// For each date in our distinct dates collection, the working set should create a workingset item
			for (int i = 0; i < AllDates.Count; i++)
			{
				DateTime date = AllDates[i];

				SyncWorkingSet.WorkingsetPart p = new SyncWorkingSet.WorkingsetPart();

				// Matches by exact timestamp within the group, and takes the first file with that date.
				// Each side keeps its own clone, so the manifests passed in are never changed.
				p.LocalFile = local.Files.Where(lf => (lf.Group == _filegroup && lf.FileDateTimeUtc.Equals(date))).Select(lf => lf.Clone()).FirstOrDefault();
				p.RemoteFile = remote.Files.Where(rf => (rf.Group == _filegroup && rf.FileDateTimeUtc.Equals(date))).Select(rf => rf.Clone()).FirstOrDefault();

				// A hash mismatch is only traced. The plan below still treats both files as the
				// same part, and the target comes from the local copy.
				if (p.LocalFilePresent && p.RemoteFilePresent && (!p.LocalFile.EqualsByHash(p.RemoteFile)))
				{
					//local and remote are different, we should copy one to the other

					// If the remote has no hash, but matches at date, name and length, do not warn about this
					if ((!p.RemoteFile.HashIsValid) && (p.RemoteFile.Filename.Equals(p.LocalFile.Filename)) && (p.RemoteFile.Length == p.LocalFile.Length))
					{
						//accept remote file as equal file
						ELROVANDiagnostics.TraceInfo("Accepting equal file \n{0} \n with orphan \n{1}", p.LocalFile, p.RemoteFile);
					}
					else
					{
						ELROVANDiagnostics.TraceWarning("Files are mismatched \n{0} \n{1}", p.LocalFile, p.RemoteFile);
					}
				}

				//make a targetfile that applies to both
				p.TargetFile = p.LocalFilePresent ? p.LocalFile.Clone() : p.RemoteFile.Clone();

				// The suffix comes from the position in the date order. For example, the third
				// newest (i = 2) becomes "_lastsync3" or "_restore3".
				p.TargetFile.ChangeHistorySuffix(DetermineHistorySuffix(i, p.TargetFile));

				//insert into the working set
				_workingSet.Parts.Add(p);
			}
		}

		private static string DetermineHistorySuffix(int historyIndex, FileDigest file)
		{
			if (file.IsHistoryFile || file.IsMainFile)
			{
				if (historyIndex == 0)
				{
					//the newest file gets no suffix
					return string.Empty;
				}
				else
				{
					// The index is zero-based, so the second newest (index 1) gets "_lastsync2".
					return String.Format("_lastsync{0}", historyIndex + 1);
				}
			}
			else
			{
				if (file.IsRestoreFile)
				{
					return String.Format("_restore{0}", historyIndex + 1);
				}
				else
				{
					return String.Format("_restore{0}", historyIndex + 1);
				}
			}
		}



		/// <summary>
		/// Once a merge is prepared, this method is responsible for analysing the workingset and produce the exact
		/// mergeresult that contains the steps required to be made to the local and remote filecollection.
		/// 
		/// This method does not perform the merge
		/// </summary>
		public void PrepareFileOperations()
		{
			if (_workingSet == null)
				throw new InvalidOperationException("Not prepared");

			ELROVANDiagnostics.TraceInfo("{0} - Prepare file operations for {1} and {2}",
				_filegroup,
				_workingSet.LocalManifest.FilePath,
				_workingSet.RemoteManifest.FilePath);

			List<FileOperationBase> localOperations = new List<FileOperationBase>();
			List<FileOperationBase> remoteOperations = new List<FileOperationBase>();
			List<SyncWorkingSet.WorkingsetPart> deletingParts = new List<SyncWorkingSet.WorkingsetPart>();

			#region find how far we should go.
			// With the default CompFiles group, no age cut-off is applied and only the history
			// count limits what is kept.
			if (HistoryDateCutterGroup != FileGroup.CompFiles)
			{

				var local = _workingSet.LocalManifest.Files.Where(f => f.Group == HistoryDateCutterGroup);
				var remote = _workingSet.RemoteManifest.Files.Where(f => f.Group == HistoryDateCutterGroup);
				var query = local.Union(remote);
				// The cast to DateTime? makes Min return null on an empty sequence instead of
				// throwing.
				var deletingDate = query.Min(f => (DateTime?)f.FileDateTimeUtc);

				// MinValue means no part is older than the limit, so nothing is removed for age.
				if (!deletingDate.HasValue)
					deletingDate = DateTime.MinValue;

				// We have found a limit date, so all files on both sides older that it will be deleted.
				deletingParts = _workingSet.Parts.Where(p => p.TargetFile.FileDateTimeUtc < deletingDate).ToList();
				// Too-old parts are taken out of Parts before the count below. They neither use up
				// history slots nor get the ordinary delete; they are handled at the end with
				// DeleteTooOldOperation.
				deletingParts.ForEach(old => _workingSet.Parts.Remove(old));
			#endregion
			}

			// Find the file that should we save of the rest and forget the rest.
			var partsToSave = Math.Min(_numberOfHistoryItemsToKeep, _workingSet.Parts.Count);

			#region perform each file operation for the parts to save

			for (var i = 0; i < partsToSave; i++)
			{
				SyncWorkingSet.WorkingsetPart p = _workingSet.Parts[i];
				// Local side: a file already present is kept or renamed; a missing one is copied
				// from remote. CopyAndHash is used when the remote hash is unknown, so the copy
				// gets a hash.
				if (p.LocalFilePresent) {

					//Rename
					if (p.TargetFile.Filename != p.LocalFile.Filename)
					{
						localOperations.Add(new RenameOperation(SyncLocation.Local, _workingSet.LocalManifest.FolderName, p.LocalFile, p.TargetFile));
					}
					else
					{
						//no rename
						localOperations.Add(new DoNothingOperation(SyncLocation.Local, _workingSet.LocalManifest.FolderName, p.LocalFile));
					}
				}
				else
				{
					//The file was not present locally
					if (p.RemoteFile.HashIsValid)
					{
						//File was present on remote, so copy and rename
						localOperations.Add(new CopyOperation(SyncLocation.Remote, _workingSet.RemoteManifest.FolderName, p.RemoteFile, SyncLocation.Local, _workingSet.LocalManifest.FolderName, p.TargetFile));
					}
					else
					{
						//The file was not present locally, and hash could not be calculated remotely
						localOperations.Add(new CopyAndHashOperation(SyncLocation.Remote, _workingSet.RemoteManifest.FolderName, p.RemoteFile, SyncLocation.Local, _workingSet.LocalManifest.FolderName, p.TargetFile));
					}
				}
			}

			for (var i = 0; i < partsToSave; i++)
			{
				SyncWorkingSet.WorkingsetPart p = _workingSet.Parts[i];

				// Mirror of the local loop. Here a missing file is copied from local to remote.
				if (p.RemoteFilePresent)
				{
					if (p.TargetFile.Filename != p.RemoteFile.Filename)
					{
						//rename
						remoteOperations.Add(new RenameOperation(SyncLocation.Remote, _workingSet.RemoteManifest.FolderName, p.RemoteFile, p.TargetFile));
					}
					else
					{
						//no renaming, but ensure hash is calculated and known to remote
						remoteOperations.Add(new DoNothingOperation(SyncLocation.Remote, _workingSet.RemoteManifest.FolderName, p.RemoteFile));
					}
				}
				else
				{
					//File was not present remote
					if (p.LocalFile.HashIsValid)
					{
						//file was present local, so copy and rename
						remoteOperations.Add(new CopyOperation(SyncLocation.Local, _workingSet.LocalManifest.FolderName, p.LocalFile, SyncLocation.Remote, _workingSet.RemoteManifest.FolderName, p.TargetFile));
					}
					else
					{
						//The file was not present remotely, and hash could not be calculated locally
						ELROVANDiagnostics.TraceWarning("cannot create hash for file {0}", p.LocalFile.Filename);
						remoteOperations.Add(new CopyAndHashOperation(SyncLocation.Local, _workingSet.LocalManifest.FolderName, p.LocalFile, SyncLocation.Remote, _workingSet.RemoteManifest.FolderName, p.TargetFile));
					}
				}
			}

			#endregion

			#region perform each operation for parts to delete

			// Parts beyond the history limit are deleted on each side where they exist. They are
			// left out of the new manifests.
			for (var i = partsToSave; i < _workingSet.Parts.Count; i++)
			{
				SyncWorkingSet.WorkingsetPart p = _workingSet.Parts[i];
				if (p.LocalFilePresent)
				{
					localOperations.Add(new DeleteOperation(SyncLocation.Local, _workingSet.LocalManifest.FolderName, p.LocalFile));
				}
				if (p.RemoteFilePresent)
				{
					remoteOperations.Add(new DeleteOperation(SyncLocation.Remote, _workingSet.RemoteManifest.FolderName, p.RemoteFile));
				}
			}

			// Delete explicit files that are too old for this sync group.
			if (deletingParts.Count > 0)
			{
				ELROVANDiagnostics.TraceInfo("Found {0} files older than {1} in the explicit {2} group to delete for {3} and {4}",
						deletingParts.Count,
						HistoryDateCutterGroup,
						_filegroup,
						_workingSet.LocalManifest.FilePath,
						_workingSet.RemoteManifest.FilePath);

				foreach (var part in deletingParts)
				{
					// File was explictly too old
					if (part.LocalFilePresent)
					{
						localOperations.Add(new DeleteTooOldOperation(SyncLocation.Local, _workingSet.LocalManifest.FolderName, part.LocalFile));
					}
					if (part.RemoteFilePresent)
					{
						remoteOperations.Add(new DeleteTooOldOperation(SyncLocation.Remote, _workingSet.RemoteManifest.FolderName, part.RemoteFile));
					}
				}
			}
			#endregion

			//the syncoperations should be done from oldest to newest, to preserve history in the case of an i/o break
			localOperations.Reverse();
			remoteOperations.Reverse();

			ELROVANDiagnostics.TraceInfo("{0} local sync operations planned", localOperations.Count);

			foreach (var item in localOperations)
				ELROVANDiagnostics.TraceDebug("Local: {0}", item);

			ELROVANDiagnostics.TraceInfo("{0} remote sync operations planned", remoteOperations.Count);

			foreach (var item in remoteOperations)
				ELROVANDiagnostics.TraceDebug("Remote: {0}", item);

			// Merge result are complete
			var prepared = new ManifestSyncResult();

			#region Add new local manifest

			// The shallow clone is filled with the kept target files plus the untouched files of
			// other groups, so those other groups survive the save.
			prepared.NewLocalManifest = _workingSet.LocalManifest.CreateShallowClone();

			// update local resulting collection by cloning
			prepared.NewLocalManifest.Files.AddRange(
								_workingSet.Parts
									.Take(partsToSave)
									.Select(f => f.TargetFile.Clone())
									.ToList()
				);

			// Add local manifest files, that do not belong to the FileGroup this merge operation is working on
			prepared.NewLocalManifest.Files.AddRange(_workingSet.LocalManifest.Files.Where(f => f.Group != _workingSet.FileGroup));
			#endregion

			#region Add new remote manifest

			// Same build for the remote manifest. Both get their own clones of the same target
			// files.
			prepared.NewRemoteManifest = _workingSet.RemoteManifest.CreateShallowClone();
			// update remote resulting collection by cloning
			prepared.NewRemoteManifest.Files.AddRange(
								_workingSet.Parts
									.Take(partsToSave)
									.Select(f => f.TargetFile.Clone())
									.ToList()
				);

			// Add remote maniphest files, that do not belong to the FileGroup this merge operation is working on
			prepared.NewRemoteManifest.Files.AddRange(_workingSet.RemoteManifest.Files.Where(f => f.Group != _workingSet.FileGroup));
			#endregion

			// Clearing the working set lets the next Prepare run. From here on only _prepared
			// holds the plan.
			_workingSet = null;

			#region Add operations

			prepared.LocalOperations = localOperations;
			prepared.RemoteOperations = remoteOperations;
			#endregion
			_prepared = prepared;
		}

		/// <summary>
		/// Execute both steps on local and remote. The execution is halted at the
		/// first operation that fails, and the remaining steps are not executed,
		/// and the result is returned
		/// </summary>
		public bool ExecuteSync(bool fakeOperations = false)
		{
			// PrepareFileOperations must have run. Prepare alone leaves _prepared unset.
			if (_prepared == null)
				throw new InvalidOperationException("Syncer is not prepared. call Prepare(local, remote) before calling this method");

			return ExecuteSyncImpl(fakeOperations);
		}

		/// <summary>
		/// This method persistes the new prepared manifests locally and remote.
		/// This is the last step of three to complete the sync process, you need 
		/// to to call 'Prepare', 'ExecuteSync' and 'SaveManifests'. 
		/// 
		/// ExecuteSync shall not fail before calling this method is supposed
		/// to be called, because the methods are not transactional. 
		/// 
		/// If the persisting of the new local or remote manifest fails an exception 
		/// is thrown.
		/// </summary>
		public void SaveManifests()
		{
			// _executed is set even when ExecuteSync returned false, so this check only proves
			// that ExecuteSync was called.
			if (_executed == null)
				throw new InvalidOperationException("You must execute the ExecuteSync method before saving the manifests.");

			ELROVANDiagnostics.TraceInfo("{0} - Save manifests {1} and {2}", _filegroup, _executed.NewLocalManifest.FilePath, _executed.NewRemoteManifest.FilePath);

			// This may throw an exception.
			_executed.NewLocalManifest.Save(true, true);

			// This may throw an exception.
			_executed.NewRemoteManifest.Save(true, true);
		}

		/// <summary>
		/// Local operations run first, then remote. Each list is already ordered oldest first.
		/// </summary>
		private bool ExecuteSyncImpl(bool fakeOperations = false)
		{
			bool success = true;

			List<FileOperationBase> localOperations = _prepared.LocalOperations;
			List<FileOperationBase> remoteOperations = _prepared.RemoteOperations;

			ELROVANDiagnostics.TraceInfo("{0} - Sync process of two manifests file groups {1} and {2} has started.",
				_filegroup,
				_prepared.NewLocalManifest.FilePath,
				_prepared.NewRemoteManifest.FilePath);

			#region Perform local manipulations
			foreach (var op in localOperations)
			{
				// The first failure stops the loop. The rest of the local operations, and all
				// remote operations, are not run.
				success = op.Execute(fakeOperations);
				if (!success)
					break;

				// Keeps the in-memory digest in step with the file's name on disk. For a local
				// source, the source digest is renamed; for a copy from remote, the target digest
				// takes the new name.
				if (op.SourceLocation == SyncLocation.Local)
				{
					//if local, the source filename should change, because the outcome will be at least a rename operation
					op.Source.Filename = op.NewFileName;
				}
				else
				{
					//but if remote, that should be changed in the targetfile
					op.Target.Filename = op.NewFileName;
				}
			}
			#endregion

			#region Perform remote manipulations
			if (success)
			{
				// Runs only when every local operation succeeded.
				foreach (var op in remoteOperations)
				{
					success = op.Execute(fakeOperations);
					if (!success)
						break;

					//if remote, the source filename should change, because the outcome will be at least a rename operation
					op.Source.Filename = op.NewFileName;
				}
			}
			#endregion

			// The plan moves to _executed whatever the outcome, so Prepare can start a new cycle
			// and SaveManifests can proceed.
			_executed = _prepared;
			_prepared = null;
			return success;
		}

		/// <summary>
		/// Calls to this method are removed by the compiler in builds without the DEBUG symbol.
		/// Even in DEBUG builds it breaks only when a debugger is attached.
		/// </summary>
		[Conditional("DEBUG")]
		public static void ConditionalDebuggerBreak()
		{
			if (Debugger.IsAttached)
				Debugger.Break();
		}
	}
}
