namespace VelviTro.UserSettings.Sync
{
	/// <summary>
	/// Defines the various phases of the synchronization operation.
	/// </summary>
	public enum SyncPhase
	{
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
		DeleteCaptureFiles	    = 25
	}
}
