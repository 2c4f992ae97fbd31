/*
 * Reads an XML sync document, takes the attributes of its "session" element to pick two folders, a
 * direction, recycle options and name and attribute filters, and then runs a Microsoft Sync
 * Framework file synchronization between the folders. Control flows from ProcessSyncDocument
 * through ProcessSyncTask and StartSyncronize, which reads or creates the replica ids, into
 * StartFileSyncProvider, which builds two FileSyncProvider instances and a SyncOrchestrator. The
 * synchronization runs twice: a preview pass in which ApplyingChange counts the pending changes
 * into _changeCount, and then the real pass, in which the AppliedChange handlers count them back
 * down. That countdown drives the progress text written to a memory-mapped file and the log items
 * added to the document's Result element, which is saved at the end. Every failure is routed to
 * HandleException, which logs it, saves the document and ends the process with a per-step exit
 * code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using GalvoMex;
using Microsoft.Synchronization;
using Microsoft.Synchronization.Files;

namespace ELROVAN.TelneZo.Sync
{
    class SyncOperations
    {
        /// <summary>
        /// Loaded sync document; results are written into its Result element, and it is saved by
        /// ProcessSyncDocument and again by HandleException. AddResultLogItem throws while it is
        /// null.
        /// </summary>
        private XmlDocument _syncDocument;
        /// <summary>
        /// Path the document was loaded from and is saved back to, including on failure.
        /// </summary>
        private string _filePath;

        /// <summary>
        /// Folder joined with relative paths by AppliedChangeLocal, so that log items show full
        /// paths.
        /// </summary>
        private string _localPath;
        /// <summary>
        /// Counterpart of _localPath, used by AppliedChangeRemote.
        /// </summary>
        private string _remotePath;

        /// <summary>
        /// Per-type change counts: raised during the preview pass and lowered as changes are
        /// applied, so its total is the number of changes still outstanding.
        /// </summary>
        private ChangeCount _changeCount;
        /// <summary>
        /// Total from the preview pass, kept fixed while _changeCount counts down; progress is
        /// shown as this minus the outstanding count.
        /// </summary>
        private int _totalChanges;
        /// <summary>
        /// Last text written to the mapped file; an identical message is not written a second time.
        /// </summary>
        private string _previousCopyMessage;
        /// <summary>
        /// Opened on the first progress message and closed in the finally block of
        /// StartFileSyncProvider.
        /// </summary>
        private MemoryMappedFile _memoryMappedFile;

        /// <summary>
        /// Set once a delete finds the remote root missing; after that every delete is skipped, and
        /// if it happens in the preview pass the real pass is not started.
        /// </summary>
        private bool _abortedSync;
        /// <summary>
        /// Remote root folder that the delete handlers check before letting a delete go ahead.
        /// </summary>
        private string _rootRemotePath;

        /// <summary>
        /// Loads the document, clears its old results, runs the one session task and saves the
        /// document to the same path. A missing file or a document that fails to load is turned
        /// into an exception and handed to HandleException, which ends the process.
        /// </summary>
        public void ProcessSyncDocument(string filePath)
        {
            try
            {
                if (!File.Exists(filePath))
                    throw new ApplicationException("Sync document not found");
                _filePath = filePath;
                _syncDocument = XmlOperations.CreateDocumentFromFile(_filePath);
                if (_syncDocument == null)
                    throw new ApplicationException(ResourceStrings.GetString(1316));
                // Removes any previous Result element, so AddResultLogItem builds a new one that
                // holds only this run's items.
                XmlOperations.RemoveNode(_syncDocument.DocumentElement, "Result");
                ProcessSyncTask(_syncDocument.DocumentElement);
                // Saved after the sync so that the log items added by the event handlers during
                // both passes are kept.
                _syncDocument.Save(filePath);
            }
            catch (Exception ex)
            {
                HandleException(ex, ExceptionOperations.EXITCODE_FAILEDPROCESSSYNCDOCUMENT);
            }
        }

        /// <summary>
        /// Turns the "session" element into sync settings: the paths and the preview flag, a
        /// direction from the mode attribute, recycle options, and a scope filter built from
        /// attribute flags and three child lists. It then hands everything to StartSyncronize.
        /// Attribute and element names come from resource strings. A document without a session
        /// element fails with "Session not found".
        /// </summary>
        private void ProcessSyncTask(XmlNode task)
        {
	        string localPath = string.Empty;
	        string remotePath = string.Empty;
	        // Defaults used when an attribute is absent: two-way DownloadAndUpload, no preview, no
	        // options and no filter.
	        var direction = SyncDirectionOrder.DownloadAndUpload;
	        bool previewMode = false;
	        string pfguid;
	        var options = FileSyncOptions.None;
	        FileSyncScopeFilter filter = null;

	        try
	        {
                var sessionNode = task.SelectSingleNode("session");
		        if (sessionNode != null)
		        {
			        // Used later as the prefix of the id file names and metadata file names, so
			        // several sessions can share one folder.
			        pfguid = XmlOperations.GetAttributeValue(sessionNode, "pfguid");
                    localPath = XmlOperations.GetAttributeValue(sessionNode, ResourceStrings.GetString(1413));
                    remotePath = XmlOperations.GetAttributeValue(sessionNode, ResourceStrings.GetString(1425));
                    previewMode = XmlOperations.GetBoolAttributeValue(sessionNode, ResourceStrings.GetString(1438), false);
                    // Copied into fields because the AppliedChange handlers receive only event
                    // arguments and need the roots to build full paths.
                    _localPath = localPath;
                    _remotePath = remotePath;

                    // The mode is lowercased and matched against five resource values. Two of
                    // those values both give Download, and a null or unmatched mode gives
                    // DownloadAndUpload.
                    string modeType = XmlOperations.GetAttributeValue(sessionNode, ResourceStrings.GetString(1450));
                    if (modeType != null)
                    {
                        modeType = modeType.ToLower();
                        if (modeType == ResourceStrings.GetString(1460))
                            direction = SyncDirectionOrder.DownloadAndUpload;
                        else if (modeType == ResourceStrings.GetString(1469))
                            direction = SyncDirectionOrder.Download;
                        else if (modeType == ResourceStrings.GetString(1474))
                            direction = SyncDirectionOrder.UploadAndDownload;
                        else if (modeType == ResourceStrings.GetString(1481))
                            direction = SyncDirectionOrder.Download;
                        else if (modeType == ResourceStrings.GetString(1499))
                            direction = SyncDirectionOrder.Upload;
                        else
                            direction = SyncDirectionOrder.DownloadAndUpload;
                    }
                    else
                    {
                        direction = SyncDirectionOrder.DownloadAndUpload;
                    }

                    // Makes sure the needed folders exist, creating them and checking again.
                    // DownloadAndUpload ensures only the local folder; the other three directions
                    // ensure both folders.
                    switch (direction)
                    {
                        case SyncDirectionOrder.DownloadAndUpload:
                            if (!Directory.Exists(localPath))
                            {
                                Directory.CreateDirectory(localPath);
                                // A check made after CreateDirectory; if the folder still does not
                                // exist the session fails before any provider is built.
                                if (!Directory.Exists(localPath))
                                    throw new ApplicationException("Error retrieving remote local path (" + localPath + ") registered");
                            }
                            break;
                        case SyncDirectionOrder.UploadAndDownload:
                            if (!Directory.Exists(localPath))
                            {
                                Directory.CreateDirectory(localPath);
                                if (!Directory.Exists(localPath))
                                    throw new ApplicationException("Error retrieving remote local path (" + localPath + ") registered");
                            }
                            if (!Directory.Exists(remotePath))
                            {
                                Directory.CreateDirectory(remotePath);
                                if (!Directory.Exists(remotePath))
                                    throw new ApplicationException("Error retrieving remote local path (" + remotePath + ") registered");
                            }
                            break;
                        case SyncDirectionOrder.Upload:
                        case SyncDirectionOrder.Download:
                            // For the one-way directions the remote folder is ensured first, then
                            // the local one.
                            if (!Directory.Exists(remotePath))
                            {
                                Directory.CreateDirectory(remotePath);
                                if (!Directory.Exists(remotePath))
                                    throw new ApplicationException("Error retrieving remote local path (" + remotePath + ") registered");
                            }
                            if (!Directory.Exists(localPath))
                            {
                                Directory.CreateDirectory(localPath);
                                if (!Directory.Exists(localPath))
                                    throw new ApplicationException("Error retrieving remote local path (" + localPath + ") registered");
                            }
                            break;
                    }

                    // Reset explicitly, so a false or missing recycle attribute leaves no option
                    // set.
                    options = FileSyncOptions.None;
			        if (XmlOperations.GetBoolAttributeValue(sessionNode, ResourceStrings.GetString(1545), false))
			        {
				        // Deleted files, files replaced by updates and files that lose a conflict
				        // are sent to the recycle bin instead of being removed.
				        options = FileSyncOptions.RecycleDeletedFiles | FileSyncOptions.RecyclePreviousFileOnUpdates | FileSyncOptions.RecycleConflictLoserFiles;
			        }

			        // The filter is always created here, even when no exclusion attribute is set.
			        // Each true flag below adds one attribute to AttributeExcludeMask, so files
			        // that carry that attribute are left out.
			        filter = new FileSyncScopeFilter();
                    if (XmlOperations.GetBoolAttributeValue(sessionNode, ResourceStrings.GetString(1562), false))
                    {
                        filter.AttributeExcludeMask |= FileAttributes.Hidden;
                    }
                    if (XmlOperations.GetBoolAttributeValue(sessionNode, ResourceStrings.GetString(1576), false))
                    {
                        filter.AttributeExcludeMask |= FileAttributes.ReadOnly;
                    }
                    if (XmlOperations.GetBoolAttributeValue(sessionNode, ResourceStrings.GetString(1592), false))
                    {
                        filter.AttributeExcludeMask |= FileAttributes.System;
                    }

                    //Procecss exclude folders
			        var node = sessionNode.SelectSingleNode(ResourceStrings.GetString(1606));
			        // Each child of the folder-exclude element adds its own text as one excluded
			        // subdirectory; if the element is missing the list stays empty.
			        if (node != null)
			        {
				        foreach (XmlNode folderNode in node.ChildNodes)
					        filter.SubdirectoryExcludes.Add(XmlOperations.GetNodeValue(folderNode, "."));
			        }

			        node = sessionNode.SelectSingleNode(ResourceStrings.GetString(1615));
			        // The same pattern for file names that are excluded from the scope.
			        if (node != null)
			        {
				        foreach (XmlNode fileNode in node.ChildNodes)
					        filter.FileNameExcludes.Add(XmlOperations.GetNodeValue(fileNode, "."));
			        }

			        node = sessionNode.SelectSingleNode(ResourceStrings.GetString(1624));
			        // Include names: once this list is non-empty, only files matching it take part
			        // in the sync.
			        if (node != null)
			        {
				        foreach (XmlNode includeNode in node.ChildNodes)
					        filter.FileNameIncludes.Add(XmlOperations.GetNodeValue(includeNode, "."));
			        }

			        //Perform file synchronization
			        StartSyncronize(pfguid, localPath, remotePath, direction, options, filter, previewMode);
		        }
		        else
		        {
			        // Raised inside the try block, so it also ends in HandleException with the
			        // sync-task exit code.
			        throw new ApplicationException("Session not found");
		        }
	        }
	        catch (Exception ex)
	        {
		        HandleException(ex, ExceptionOperations.EXITCODE_FAILEDPROCESSSYNCTASK);
	        }
        }

        /// <summary>
        /// Gets the two replica ids and passes them on. For the two-way directions both ids come
        /// from id files in localPath that differ only by a location suffix. For Upload and
        /// Download each id comes from an unsuffixed file in its own folder. Every id file name is
        /// collected in excludeFiles so that the sync does not copy it.
        /// </summary>
        private void StartSyncronize(string pfguid, string localPath, string remotePath, 
            SyncDirectionOrder direction, FileSyncOptions options, FileSyncScopeFilter filter, bool previewMode)
        {
            SyncId localSyncId = null;
            SyncId remoteSyncId = null;
            List<string> excludeFiles = new List<string>();
            try
            {
                //Get sync ids of both replicas
                switch (direction)
                {
                    case SyncDirectionOrder.DownloadAndUpload:
                    case SyncDirectionOrder.UploadAndDownload:
                        // Both calls use localPath; the two location resource strings keep the two
                        // id files apart within that one folder.
                        localSyncId = GetSyncId(localPath, pfguid, ResourceStrings.GetString(1694), ref excludeFiles);
                        remoteSyncId = GetSyncId(localPath, pfguid, ResourceStrings.GetString(1700), ref excludeFiles);
                        break;
                    case SyncDirectionOrder.Upload:
                    case SyncDirectionOrder.Download:
                        localSyncId = GetSyncId(localPath, pfguid, string.Empty, ref excludeFiles);
                        remoteSyncId = GetSyncId(remotePath, pfguid, string.Empty, ref excludeFiles);
                        break;
                }

                // excludeFiles now holds two bare file names, which StartFileSyncProvider adds to
                // the filter.
                StartFileSyncProvider(pfguid, localSyncId, remoteSyncId, localPath, remotePath, direction, options, filter, excludeFiles, previewMode);
            }
            catch (Exception ex)
            {
                HandleException(ex, ExceptionOperations.EXITCODE_FAILEDSTARTSYNCRONIZE);
            }
        }

        /// <summary>
        /// Chooses the metadata files, builds both providers and runs the two passes: a forced
        /// preview pass that counts changes, then a pass using the session's preview flag that
        /// applies them and logs each applied change. In every direction both metadata files live
        /// in localPath and are named pfguid plus one of two suffixes, so the remote folder
        /// receives no metadata store.
        /// </summary>
        private void StartFileSyncProvider(string pfguid, SyncId localSyncId, SyncId remoteSyncId, 
            string localPath, string remotePath, SyncDirectionOrder direction, FileSyncOptions options, 
            FileSyncScopeFilter filter, List<string> excludeFiles, bool previewMode)
        {
            FileSyncProvider localProvider = null, remoteProvider = null;
            string localMetadataFileName = string.Empty;
            string localMetadataDirectory = string.Empty;
            string remoteMetadataFileName = string.Empty;
            string remoteMetadataDirectory = string.Empty;
            string metadataFile = string.Empty;
            string remoteMetadataFile = string.Empty;

            DateTime stTime;
            TimeSpan runTime;

            try
            {
                try
                {
                    // A caller may pass null, so a filter is made here before the id file names
                    // are added.
                    if (filter == null)
                    {
                        filter = new FileSyncScopeFilter();
                    }

                    // The id file names from GetSyncId are excluded, so the replica id files never
                    // travel between the folders.
                    foreach (string excludeItem in excludeFiles)
                        filter.FileNameExcludes.Add(excludeItem);

                    switch (direction)
                    {
                        case SyncDirectionOrder.DownloadAndUpload:
                            localMetadataDirectory = localPath;
                            localMetadataFileName = pfguid + ResourceStrings.GetString(1707);
                            remoteMetadataDirectory = localPath;
                            remoteMetadataFileName = pfguid + ResourceStrings.GetString(1719);
                            break;
                        case SyncDirectionOrder.Upload:
                        case SyncDirectionOrder.Download:
                            // One-way directions first remove stale stores. A metadata file with
                            // this suffix found in the remote folder is deleted, along with the
                            // same-named file in the local folder. A local file with this suffix
                            // is deleted together with the remote provider's store.
                            metadataFile = remotePath + ResourceStrings.GetString(581) + pfguid + ResourceStrings.GetString(1732);
                            if (File.Exists(metadataFile))
                            {
                                File.Delete(metadataFile);
                                // The paths are built by joining the folder, resource string 581
                                // and the file name, not by Path.Combine as elsewhere.
                                if (File.Exists(localPath + ResourceStrings.GetString(581) + pfguid + ResourceStrings.GetString(1732)))
                                {
                                    File.Delete(localPath + ResourceStrings.GetString(581) + pfguid + ResourceStrings.GetString(1732));
                                }
                            }
                            metadataFile = localPath + ResourceStrings.GetString(581) + pfguid + ResourceStrings.GetString(1732);
                            if (File.Exists(metadataFile))
                            {
                                File.Delete(metadataFile);
                                if (File.Exists(localPath + ResourceStrings.GetString(581) + pfguid + ResourceStrings.GetString(1719)))
                                {
                                    File.Delete(localPath + ResourceStrings.GetString(581) + pfguid + ResourceStrings.GetString(1719));
                                }
                            }
                            localMetadataDirectory = localPath;
                            localMetadataFileName = pfguid + ResourceStrings.GetString(1707);
                            remoteMetadataDirectory = localPath;
                            remoteMetadataFileName = pfguid + ResourceStrings.GetString(1719);

                            // The two stores are kept as a pair: if only one of them exists it is
                            // deleted, so both providers start either from existing metadata or
                            // from none.
                            metadataFile = localMetadataDirectory + ResourceStrings.GetString(581) + localMetadataFileName;
                            remoteMetadataFile = remoteMetadataDirectory + ResourceStrings.GetString(581) + remoteMetadataFileName;
                            if (File.Exists(metadataFile) && !File.Exists(remoteMetadataFile))
                            {
                                File.Delete(metadataFile);
                            }
                            if (File.Exists(remoteMetadataFile) && !File.Exists(metadataFile))
                            {
                                File.Delete(remoteMetadataFile);
                            }
                            break;
                        case SyncDirectionOrder.UploadAndDownload:
                            localMetadataDirectory = localPath;
                            localMetadataFileName = pfguid + ResourceStrings.GetString(1707);
                            remoteMetadataDirectory = localPath;
                            remoteMetadataFileName = pfguid + ResourceStrings.GetString(1719);
                            break;
                    }
                    // Keeps the remote provider's metadata file, which lies in the local folder,
                    // out of the synchronized content.
                    filter.FileNameExcludes.Add(remoteMetadataFileName);
	                // Cleared before each run, because both delete handlers test it first.
	                _abortedSync = false;

                    // The handlers read this field, since the delete events do not carry the
                    // remote root.
                    _rootRemotePath = remotePath;
                    // Added in every direction, so change detection compares file contents rather
                    // than only size and timestamp.
                    options = options | FileSyncOptions.CompareFileStreams;

                    // Constructor arguments, in order: replica id, root folder, filter, options,
                    // metadata folder, metadata file name, a temporary folder (here the root
                    // itself), and no folder for conflict-loser files.
                    localProvider = new FileSyncProvider(localSyncId.GetGuidId(), localPath, filter, options, localMetadataDirectory, localMetadataFileName, localPath, null);
                    remoteProvider = new FileSyncProvider(remoteSyncId.GetGuidId(), remotePath, filter, options, remoteMetadataDirectory, remoteMetadataFileName, remotePath, null);

                    // Both providers share the same handlers: skipped changes are logged, file
                    // copies report progress, and applying changes are counted during the preview
                    // pass.
                    localProvider.SkippedChange += SkippedChange;
                    localProvider.CopyingFile += CopyFile;
                    localProvider.ApplyingChange += ApplyingChange;

                    remoteProvider.SkippedChange += SkippedChange;
                    remoteProvider.CopyingFile += CopyFile;
                    remoteProvider.ApplyingChange += ApplyingChange;

                    SyncOrchestrator agent = new SyncOrchestrator();
                    agent.LocalProvider = localProvider;
                    agent.RemoteProvider = remoteProvider;
                    agent.Direction = direction;

                    // The start time is taken before the preview pass, so the reported run time
                    // covers both passes.
                    stTime = DateTime.Now;
                    SetMemoryMappedMessage(ResourceStrings.GetString(1738));

                    // Both replicas are scanned before the first Synchronize, so the preview and
                    // the real pass see the same detected changes.
                    localProvider.DetectChanges();
                    remoteProvider.DetectChanges();

                    // Fresh counts for this run. In preview mode no file is changed, but
                    // ApplyingChange still fires, so each pending change raises its type's
                    // counter. A delete can also set _abortedSync here.
                    _changeCount = new ChangeCount();
                    localProvider.PreviewMode = true;
                    remoteProvider.PreviewMode = true;
                    agent.Synchronize();

                    // The text is built now, from the preview counts, because the counters are
                    // lowered again during the real pass; it goes into the final log item.
                    string status = string.Format("Analyzing approx. {0} updated, {1} deleted, {2} renamed and {3} added files",
                        _changeCount.Update, _changeCount.Delete, _changeCount.Rename, _changeCount.Create);
                    // Frozen total. For example, a preview that finds 3 creates and 2 deletes
                    // gives 5; after two applied changes the outstanding count is 3 and progress
                    // reads 2 of 5.
                    _totalChanges = _changeCount.TotalChanges();

                    // The counting handler is swapped for ApplyingChangeCheck, so the real pass
                    // does not count the same changes a second time, while deletes are still
                    // guarded. The AppliedChange handlers then count changes back down.
                    localProvider.ApplyingChange -= ApplyingChange;
                    remoteProvider.ApplyingChange -= ApplyingChange;
                    localProvider.ApplyingChange += ApplyingChangeCheck;
                    remoteProvider.ApplyingChange += ApplyingChangeCheck;
                    localProvider.AppliedChange += AppliedChangeLocal;
                    remoteProvider.AppliedChange += AppliedChangeRemote;

                    // SetAttributes makes Hidden the whole attribute set of each metadata file.
                    File.SetAttributes(Path.Combine(localMetadataDirectory, localMetadataFileName), FileAttributes.Hidden);
                    File.SetAttributes(Path.Combine(remoteMetadataDirectory, remoteMetadataFileName), FileAttributes.Hidden);

                    // An abort during the preview pass stops here: no second Synchronize runs and
                    // no summary item is logged.
                    if (!_abortedSync)
                    {
                        // With the session's preview flag set, this second pass again changes
                        // nothing, but the AppliedChange handlers and the summary still run.
                        localProvider.PreviewMode = previewMode;
                        remoteProvider.PreviewMode = previewMode;
                        agent.Synchronize();

                        runTime = DateTime.Now - stTime;

                        // The summary combines the preview status text with the run time formatted
                        // by FormatOperations, with doubled spaces removed.
                        AddResultLogItem(ResourceStrings.GetString(1845), string.Format(ResourceStrings.GetString(1850),
                            status, UtilityString.RemoveDoubleWhitespace(FormatOperations.FormatTime(runTime.TotalSeconds))));
                    }
                }
                catch (Exception ex)
                {
                    HandleException(ex, ExceptionOperations.EXITCODE_FAILEDSTARTSYNCPROVIDER);
                }
            }
            finally
            {
                // Closes the mapped file if a progress message was written during the run.
                if (_memoryMappedFile != null)
                {
                    MemoryMappedFile.CloseFile(_memoryMappedFile);
                }
            }
        }

        /// <summary>
        /// Shows per-file copy progress. The change being copied is counted as the next one, so
        /// done is the applied count plus one: for example, a total of 10 with 7 still outstanding
        /// shows 4 of 10 along with the file path and the percent copied.
        /// </summary>
        private void CopyFile(object sender, CopyingFileEventArgs e)
        {
            string message = string.Empty;
            string status = string.Empty;
            int done = 0;

            try
            {
                done = _totalChanges - _changeCount.TotalChanges();
                done++;
                message = string.Format(ResourceStrings.GetString(1861), done, _totalChanges);
                status = string.Format(ResourceStrings.GetString(1872), message, e.FilePath, e.PercentCopied);
                SetMemoryMappedMessage(status);
            }
            catch (Exception ex)
            {
                HandleException(ex, ExceptionOperations.EXITCODE_FAILEDCOPYFILE);
            }
        }
	
		/// <summary>
		/// Writes a status text to the shared memory-mapped file, found by a resource-string name
		/// on first use. An unchanged message is not written again, but each new PercentCopied
		/// value makes a new message.
		/// </summary>
		private void SetMemoryMappedMessage(string message)
		{
			if (message != _previousCopyMessage)
			{
				if (_memoryMappedFile == null)
				{
					_memoryMappedFile = MemoryMappedFile.FindFile(ResourceStrings.GetString(1889));
				}
				MemoryMappedFile.Write(_memoryMappedFile, message);
				_previousCopyMessage = message;
			}
		}

        /// <summary>
        /// Returns the replica id stored in an id file in path, creating the file with a new Guid
        /// when it is absent. The bare file name is pfguid plus an extension, or pfguid, a
        /// separator, the location and the extension. It is added to excludeFiles before being
        /// joined with path, so the filter receives the name alone. An existing but empty file
        /// yields null. The file is marked Hidden each time. A missing folder raises an exception
        /// that reaches HandleException.
        /// </summary>
        private SyncId GetSyncId(string path, string pfguid, string location, ref List<string> excludeFiles)
        {
            string guidFile = string.Empty;
            string guidString = string.Empty;
            SyncId syncId = null;
            try
            {
                if (string.IsNullOrEmpty(location))
                {
                    guidFile = pfguid + ResourceStrings.GetString(1896);
                }
                else
                {
                    guidFile = pfguid + ResourceStrings.GetString(1900) + location + ResourceStrings.GetString(1896);
                }

                // Added even when the file cannot be read later, so the name is excluded on every
                // run.
                excludeFiles.Add(guidFile);

                guidFile = Path.Combine(path, guidFile);

                if (Directory.Exists(path))
                {
                    if (File.Exists(guidFile))
                    {
                        // An existing id file is read whole and parsed as a Guid, so the same
                        // replica keeps the same id from run to run.
                        StreamReader file = File.OpenText(guidFile);
                        try
                        {
                            guidString = file.ReadToEnd();
                            if (!string.IsNullOrEmpty(guidString))
                                syncId = new SyncId(new Guid(guidString));
                        }
                        finally
                        {
                            if (file != null)
                                file.Close();
                        }
                    }
                    else
                    {
                        // FileMode.Create, used only when the file is absent, writes a new Guid in
                        // the resource-defined format.
                        FileStream file = new FileStream(guidFile, FileMode.Create, FileAccess.Write);
                        try
                        {
                            StreamWriter sw = new StreamWriter(file);
                            try
                            {
                                syncId = new SyncId(Guid.NewGuid());
                                sw.WriteLine(syncId.GetGuidId().ToString(ResourceStrings.GetString(1902)));
                            }
                            finally
                            {
                                if (sw != null)
                                    sw.Close();
                            }
                        }
                        finally
                        {
                            if (file != null)
                                file.Close();
                        }
                    }
                    File.SetAttributes(guidFile, System.IO.FileAttributes.Hidden);
                }
                else
                    throw new ApplicationException();
            }
            catch (DirectoryNotFoundException ex)
            {
                HandleException(ex, ExceptionOperations.EXITCODE_FAILEDDIRECTORYNOTFOUND);
            }
            catch (Exception ex)
            {
                HandleException(ex, ExceptionOperations.EXITCODE_FAILEDGETSYNCID);
            }

            // Null when the id file was empty; the error paths end the process in HandleException.
            return syncId;
        }

        /// <summary>
        /// Appends one item to Result/log under the document root, creating either element when
        /// missing. The description becomes the item text, with attributes for the UTC time and the
        /// type. With no document loaded it throws using the description, so the text still reaches
        /// HandleException, which skips logging for this exit code so that it does not call back
        /// into this method.
        /// </summary>
        private void AddResultLogItem(string type, string description)
        {
            try
            {
                if (_syncDocument == null)
                    throw new ApplicationException(description);

                XmlNode resultRoot = _syncDocument.DocumentElement.SelectSingleNode("Result");
                if (resultRoot == null)
                    resultRoot = XmlOperations.CreateNode(_syncDocument.DocumentElement, "Result");

                XmlNode logNode = resultRoot.SelectSingleNode("log");
                if (logNode == null)
                    logNode = XmlOperations.CreateNode(resultRoot, "log");

                XmlNode itemNode = XmlOperations.CreateNode(logNode, "item", description);
                XmlOperations.SetAttributeValue(itemNode, "time", DateTime.Now.ToUniversalTime().ToString(ResourceStrings.GetString(1922)));
                XmlOperations.SetAttributeValue(itemNode, "type", type);
            }
            catch (Exception ex)
            {
                HandleException(ex, ExceptionOperations.EXITCODE_FAILEDADDRESULTLOGITEM);
            }
        }

        /// <summary>
        /// Last-resort text log, used when HandleException itself fails. It appends a line to a
        /// resource-named file only when a registry DWORD under LocalMachine reads 1; when the
        /// value is absent the default of 0 keeps it off. Its own failures go straight to
        /// ExceptionHandler rather than to HandleException.
        /// </summary>
        private void WriteLogItem(string description)
        {
            try
            {
                int logLogging = RegistryOperations.GetDWord(Microsoft.Win32.RegistryHive.LocalMachine, Common.RegistryHelper.PF_REGISTRY_BASE, ResourceStrings.GetString(1942), 0);
                if (logLogging == 1)
                {
                    StreamWriter logFile = File.AppendText(ResourceStrings.GetString(1956));
                    try
                    {
                        logFile.WriteLine(ResourceStrings.GetString(1972), DateTime.Now.ToUniversalTime().ToString(ResourceStrings.GetString(1980)), description);
                        logFile.Flush();
                    }
                    finally
                    {
                        if (logFile != null)
                            logFile.Close();
                    }                    
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Exception(UtilityException.BuildErrorMessage(ex), System.Diagnostics.Process.GetCurrentProcess().ProcessName);
            }
        }

        /// <summary>
        /// Binds applied changes from the local provider to the local root.
        /// </summary>
        private void AppliedChangeLocal(object sender, AppliedChangeEventArgs e)
        {
            AppliedChange(_localPath, e);
        }

        /// <summary>
        /// Binds applied changes from the remote provider to the remote root.
        /// </summary>
        private void AppliedChangeRemote(object sender, AppliedChangeEventArgs e)
        {
            AppliedChange(_remotePath, e);
        }

        /// <summary>
        /// Records one applied change: it picks a label, builds the full path under the given root
        /// and lowers that type's counter. Deletes use the old path, creates and updates the new
        /// path, and renames format both. An unknown change type still updates progress but adds no
        /// log item.
        /// </summary>
        private void AppliedChange(string path, AppliedChangeEventArgs e)
        {
            string inlinePath = string.Empty;
            try
            {
                string eventMessage;
                switch (e.ChangeType)
                {
                    case ChangeType.Create:
                        eventMessage = ResourceStrings.GetString(1998);
                        inlinePath = Path.Combine(path, e.NewFilePath);
                        _changeCount.Create--;
                        break;
                    case ChangeType.Delete:
                        eventMessage = ResourceStrings.GetString(2006);
                        inlinePath = Path.Combine(path, e.OldFilePath);
                        _changeCount.Delete--;
                        break;
                    case ChangeType.Rename:
                        eventMessage = ResourceStrings.GetString(2014);
                        inlinePath = string.Format(ResourceStrings.GetString(2022), Path.Combine(path, e.OldFilePath), Path.Combine(path, e.NewFilePath));
                        _changeCount.Rename--;
                        break;
                    case ChangeType.Update:
                        eventMessage = ResourceStrings.GetString(2033);
                        inlinePath = Path.Combine(path, e.NewFilePath);
                        _changeCount.Update--;
                        break;
                    default:
                        eventMessage = string.Empty;
                        inlinePath = string.Empty;
                        break;
                }

                // Done is the frozen total minus what is still outstanding: for example, with a
                // total of 5 and 2 left after the third applied change, this shows 3 of 5.
                string status = string.Format(ResourceStrings.GetString(1861), _totalChanges - _changeCount.TotalChanges(), _totalChanges);
                SetMemoryMappedMessage(string.Format(ResourceStrings.GetString(607), status));

                if (!string.IsNullOrEmpty(inlinePath))
                    AddResultLogItem(eventMessage, inlinePath);
            }
            catch (Exception ex)
            {
                HandleException(ex, ExceptionOperations.EXITCODE_FAILEDAPPLIEDCHANGEEVENT);
            }
        }

        /// <summary>
        /// Counting handler for the preview pass: each change raises its type's counter. Before a
        /// delete it checks that the remote root still exists; if not, it sets _abortedSync, skips
        /// the delete, logs one exception item and does not count that delete.
        /// </summary>
        private void ApplyingChange(object sender, ApplyingChangeEventArgs e)
        {
            try
            {
                switch (e.ChangeType)
                {
                    case ChangeType.Create:
                        _changeCount.Create++;
                        break;

                    case ChangeType.Update:
                        _changeCount.Update++;
                        break;

                    case ChangeType.Delete:
                        {
                            if (_abortedSync)
                            {
                                e.SkipChange = true;
                            }
                            else if (!Directory.Exists(_rootRemotePath))
                            {
                                _abortedSync = true;
                                e.SkipChange = true;
                                AddResultLogItem("Exception", ResourceStrings.GetString(2047));
                                break;
                            }
                            _changeCount.Delete++;
                            break;
                        }

                    case ChangeType.Rename:
                        _changeCount.Rename++;
                        break;
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, ExceptionOperations.EXITCODE_FAILEDAPPLYINGCHANGEEVENT);
            }
        }

        /// <summary>
        /// Delete guard for the real pass, with no counting. The log item is written only for the
        /// delete that first finds the remote root missing; every later delete is skipped silently.
        /// </summary>
        private void ApplyingChangeCheck(object sender, ApplyingChangeEventArgs e)
        {
            try
            {
                switch (e.ChangeType)
                {
                    case ChangeType.Delete:
                        {
                            if (_abortedSync)
                            {
                                e.SkipChange = true;
                            }
                            else if (!Directory.Exists(_rootRemotePath))
                            {
                                _abortedSync = true;
                                e.SkipChange = true;
                                AddResultLogItem("Exception", ResourceStrings.GetString(2047));
                            }
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, ExceptionOperations.EXITCODE_FAILEDAPPLYINGCHANGEEVENT);
            }
        }

        /// <summary>
        /// Logs every skipped change. ConflictLoserWriteError gets its own type label and format;
        /// any other reason is logged as "Exception" with the reason name, the file path and the
        /// error message.
        /// </summary>
        private void SkippedChange(object sender, SkippedChangeEventArgs e)
        {
            try
            {
                switch (e.SkipReason)
                {
                    case SkipReason.ConflictLoserWriteError:
                        AddResultLogItem(ResourceStrings.GetString(2111), string.Format(ResourceStrings.GetString(2119), e.CurrentFilePath, UtilityException.BuildErrorMessage(e.Exception)));
                        break;
				
					default:
						AddResultLogItem("Exception", string.Format(ResourceStrings.GetString(2129), e.SkipReason.ToString(), e.CurrentFilePath, UtilityException.BuildErrorMessage(e.Exception)));
                        break;
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, ExceptionOperations.EXITCODE_FAILEDSKIPPEDCHANGEEVENT);
            }
        }
	
		/// <summary>
		/// Common failure path for the whole class: it adds the error to the result log (except for
		/// failures that came from AddResultLogItem), saves the document when one is loaded,
		/// reports through ExceptionHandler and ends the process with exitCode, so no caller
		/// continues after a failure. If one of these steps throws, the exit is not reached, and
		/// the error text and code go to WriteLogItem.
		/// </summary>
		public void HandleException(Exception exception, int exitCode)
		{
			try
            {
                if (exitCode != ExceptionOperations.EXITCODE_FAILEDADDRESULTLOGITEM && _syncDocument != null)
                {
                    AddResultLogItem("Exception", UtilityException.BuildErrorMessage(exception));
                }

                if (_syncDocument != null)
                    _syncDocument.Save(_filePath);
                ExceptionHandler.Exception(UtilityException.BuildErrorMessage(exception), System.Diagnostics.Process.GetCurrentProcess().ProcessName);

                Environment.Exit(exitCode);
			}
			catch (Exception ex)
            {
                WriteLogItem(string.Format(ResourceStrings.GetString(2154),
					UtilityException.BuildErrorMessage(ex),
					exitCode));
			}
		}
	
		/// <summary>
		/// Empty constructor; all state is set by ProcessSyncDocument.
		/// </summary>
		public SyncOperations()
		{
		}
	
		/// <summary>
		/// Counters for the four change types, raised during the preview pass and lowered as
		/// changes are applied.
		/// </summary>
		private class ChangeCount
        {
            public int Create;
			public int Delete;
			public int Rename;
			public int Update;
            public long FileSize; 
	
			public ChangeCount()
			{
				Create = 0;
				Delete = 0;
				Rename = 0;
				Update = 0;
                FileSize = 0;
            }

            /// <summary>
            /// Sum of the four type counters; FileSize is not part of it. For example, Create 2,
            /// Delete 1, Rename 0 and Update 4 give 7.
            /// </summary>
            public int TotalChanges()
            {
                int totalChanges = 0;
                totalChanges += Create;
                totalChanges += Delete;
                totalChanges += Rename;
                totalChanges += Update;
                return totalChanges;
            }
        }
    }
}
