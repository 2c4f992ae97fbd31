/*
 * Names the steps of a sync run on one numeric scale; the capture, other-files and tracking names
 * below are aliases that reuse the base values rather than adding new ones.
 */
namespace VelviTro.UserSettings.Sync
{
	/// <summary>
	/// Defines the various phases of the synchronization operation.
	/// </summary>
	public enum SyncPhase
	{
		/// <summary>
		/// Zero, so a phase field that was never set reads as None.
		/// </summary>
		None                    = 0,
		VerifyLocalFolder	    = 1,
		VerifyRemoteFolder	    = 2,
		AcquireLocks		    = 3,
		VerifyLocal			    = 4,
		VerifyRemote		    = 5,
		SyncUPF_H			    = 6,
		SyncUPF_R			    = 7,
		SyncUPR_H			    = 8,
		SyncUPR_R			    = 9,
		VerifyLocalAfterSync    = 10,
		VerifyRemoteAfterSync   = 11,
		Save				    = 12,
		ReleaseLocks		    = 13,
		Finished			    = 14,
		Restarting			    = 15,
		Aborting			    = 16,
		SyncTrackingFiles       = 17,
		SyncTrackingRegistry    = 18,
		GettingLocalFiles	    = 19,
		GettingRemoteFiles	    = 20,
		SyncLocalToRemote	    = 21,	// Upload
		SyncRemoteToLocal	    = 22,	// Download
		DetectChanges		    = 23,
		DeleteTrackingFiles	    = 24,
		DeleteCaptureFiles	    = 25,

		// Capture: each phase names the step that runs next
		LocalFolderUnavailable              = VerifyLocalFolder,
		/// <summary>
		/// Because aliases share values with base members, a switch cannot have case labels for
		/// both an alias and its base, and turning a value into text may give either name.
		/// </summary>
		RemoteFolderUnavailable             = VerifyRemoteFolder,
		Preparing                           = AcquireLocks,
		ManifestsLoaded                     = VerifyLocal,
		LocalManifestChecked                = VerifyRemote,
		RemoteManifestChecked               = SyncUPR_H,
		FileGroup1Synchronised              = SyncUPR_R,
		/// <summary>
		/// Capture order is not numeric order: FileGroup1Synchronised is 9 but the next step,
		/// FileGroup2Synchronised, is 6, because UPR groups sync before UPF, so comparing values
		/// with &lt; or &gt; does not follow capture progress.
		/// </summary>
		FileGroup2Synchronised              = SyncUPF_H,
		FileGroup3Synchronised              = SyncUPF_R,
		FileGroup4Synchronised              = VerifyLocalAfterSync,
		LocalManifestVerified               = VerifyRemoteAfterSync,
		RemoteManifestVerified              = Save,
		SynchronisedAndAligned              = ReleaseLocks,
		ManifestsWritten                    = Finished,
		PreparingDelete                     = DeleteCaptureFiles,

		// Other files
		FailedStartingSourceFolderNotExists = VerifyLocalFolder,
		FailedStartingTargetFolderNotExists = VerifyRemoteFolder,
		LaunchingSynchronizationProcess     = AcquireLocks,
		CompletingSynchronizationProcess    = ReleaseLocks,
		SynchronizationProcessCompleted     = Finished,
		RetrievingCurrentSettings           = GettingLocalFiles,
		RetrievingTargetSettings            = GettingRemoteFiles,
		DetectingDifferences                = DetectChanges,
		/// <summary>
		/// Cleanup names cross over: CleanupLocalFolder shares 22 with SyncRemoteToLocal, and
		/// CleanupRemoteFolder shares 21 with SyncLocalToRemote.
		/// </summary>
		CleanupLocalFolder                  = SyncRemoteToLocal,
		CleanupRemoteFolder                 = SyncLocalToRemote,

		// Tracking
		UNKNOWN_EMPTY                       = VerifyLocalFolder,
		OUT_FAILEDFOLDERREMOTE              = VerifyRemoteFolder,
		UNKNOWN_LOCK                        = AcquireLocks,
		IN_SYNCHRONIZE_FILES                = SyncTrackingFiles,
		IN_SYNCHRONIZE_REGISTRY             = SyncTrackingRegistry,
		UNKNOWN_UNLOCK                      = ReleaseLocks,
		IN_END                              = Finished,
		IN_DELETE                           = DeleteTrackingFiles
	}
}
