/*
 * Answers each request message from the controlling host. WorkspaceManagerMessageReceived matches
 * the message type with TypeSwitch. For each SyncRequest in the message it creates a new
 * synchroniser with the message's simulation flag and runs the operation on a SettingContainer
 * built from that request. Capture, track and status requests get a response with one status per
 * container. The other-files and delete requests fold their statuses into one generic response,
 * and a shutdown request is answered OK. Status codes are mapped across by value, and a null
 * status counts as Unknown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalvoMex;
using VelviTro.UserSettings.Sync;
using VelviTro.UserSettings.Sync.Capturing;
using VelviTro.UserSettings.Sync.Files;
using VelviTro.UserSettings.Sync.Tracking;
using VelviTro.WMSync.WMIntegration.Messages.Base;
using VelviTro.WMSync.WMIntegration.Messages.Request;
using VelviTro.WMSync.WMIntegration.Messages.Response;
using WMSync.WorkspaceManagerIntegration.Messages.Request;
using SyncStatusCode = VelviTro.WMSync.WMIntegration.Messages.Response.SyncStatusCode;

namespace VelviTro.WMSync.WMIntegration
{
    /// <summary>
    /// Runs each request of the controlling host through its synchroniser, a new one per settings
    /// container, and answers with the statuses; the request types with no response class of their
    /// own get the generic response.
    /// </summary>
    public class WorkspaceManagerMessageHandler : IHandleWorkspaceManagerMessages
    {
        public ResponseBaseMessage WorkspaceManagerMessageReceived(RequestBaseMessage message)
        {
            // This response is returned unchanged when none of the cases below runs.
            ResponseBaseMessage response = GenericResponse.FAILEDResponse;
            // A test-purpose message puts every synchroniser created below into simulation mode.
            bool simulate = message.IsTestPurposeMessage;

            // The status case runs no synchroniser: its requests are container Guids, and it
            // reports SynchroniserManager's live or last status keyed by that Guid. The Select
            // calls in the Generic cases are lazy, so their operations run when Generic builds its
            // list.
            TypeSwitch.Do(message,
                TypeSwitch.Case<SyncCaptureMessageRequest>(m => response = Statuses(new SyncCaptureMessageResponse(), m.SyncRequests,
                    r => new CaptureSynchroniser() { SimulationMode = simulate }.SynchronizeForCapture(
                        Container(r), r.Settings.LocalFolder, r.Settings.RemoteFolder, r.MaxHistoryItems, r.WaitForCompletion))),
                TypeSwitch.Case<SyncTrackMessageRequest>(m => response = Statuses(new SyncTrackMessageResponse(), m.SyncRequests,
                    r => new TrackingSynchroniser() { SimulationMode = simulate }.SynchronizeForTracking(
                        Container(r), Direction(r), r.Settings.LocalFolder, r.Settings.RemoteFolder, r.WaitForCompletion))),
                TypeSwitch.Case<SyncStatusMessageRequest>(m => response = Statuses(new SyncStatusMessageResponse(), m.SyncRequests,
                    g => SynchroniserManager.Instance.GetStatus(g), g => g)),
                TypeSwitch.Case<SyncOtherMessageRequest>(m => response = Generic(m.SyncRequests.Select(
                    r => new OtherFilesSynchroniser() { SimulationMode = simulate }.SynchronizeForFiles(
                        Direction(r), r.Settings.LocalFolder, r.Settings.RemoteFolder, r.WaitForCompletion)))),
                TypeSwitch.Case<DeleteCaptureMessageRequest>(m => response = Generic(m.SyncRequests.Select(
                    r => new CaptureSynchroniser() { SimulationMode = simulate }.DeleteCaptureFiles(
                        Container(r), Direction(r), r.Settings.LocalFolder, r.Settings.RemoteFolder, r.WaitForCompletion)))),
                TypeSwitch.Case<DeleteTrackMessageRequest>(m => response = Generic(m.SyncRequests.Select(
                    r => new TrackingSynchroniser() { SimulationMode = simulate }.DeleteTracking(
                        Container(r), Direction(r), r.Settings.LocalFolder, r.Settings.RemoteFolder, r.WaitForCompletion)))),
                TypeSwitch.Case<WMSShutdownMessageRequest>(() => response = GenericResponse.OKResponse));

            return response;
        }

        private static SettingContainer Container(SyncRequest request)
        {
            // A new container is built on each call from the request's Guid and client name.
            return new SettingContainer(request.SettingsContainerGuid, request.ClientName);
        }

        /// <summary>
        /// By value: Down is RemoteToLocal, Up LocalToRemote, Both BothWays.
        /// </summary>
        private static DirectionTypes Direction(SyncRequest request)
        {
            // This is a plain numeric cast, so the request's Direction values must line up with
            // DirectionTypes.
            return (DirectionTypes)request.Direction;
        }

        /// <summary>
        /// The sync status codes name the four message codes under several names each; null (a
        /// container never seen) is Unknown.
        /// </summary>
        private static SyncStatusCode Code(UserSettings.Sync.SyncStatus status)
        {
            // This is also a cast by numeric value, from the sync status code to the message
            // status code.
            return status == null ? SyncStatusCode.Unknown : (SyncStatusCode)status.Status;
        }

        private static SyncStatusBaseResponseMessage Statuses<T>(SyncStatusBaseResponseMessage response, IEnumerable<T> requests,
            Func<T, UserSettings.Sync.SyncStatus> run) where T : SyncRequest
        {
            // Each status is keyed by the request's SettingsContainerGuid.
            return Statuses(response, requests, run, r => r.SettingsContainerGuid);
        }

        private static SyncStatusBaseResponseMessage Statuses<T>(SyncStatusBaseResponseMessage response, IEnumerable<T> requests,
            Func<T, UserSettings.Sync.SyncStatus> run, Func<T, Guid> container)
        {
            // Requests run one after another in order; an exception from one stops the loop and
            // propagates to the caller.
            foreach (T request in requests)
            {
                // Statuses are appended to the response passed in, so two requests give two
                // entries.
                response.Statuses.Add(new Messages.Response.SyncStatus() { SettingsContainer = container(request), Status = Code(run(request)) });
            }
            return response;
        }

        /// <summary>
        /// FAILED if any failed, else PENDING if any still runs, else OK.
        /// </summary>
        private static GenericResponse Generic(IEnumerable<UserSettings.Sync.SyncStatus> statuses)
        {
            // ToList runs each lazily selected operation once, and does so before any code is
            // checked.
            List<SyncStatusCode> codes = statuses.Select(Code).ToList();
            // Failed outranks Pending: a Pending and a Failed code together give FAILED.
            if (codes.Contains(SyncStatusCode.Failed))
                return GenericResponse.FAILEDResponse;
            if (codes.Contains(SyncStatusCode.Pending))
                return GenericResponse.PendingResponse;
            // This is also reached when the list is empty or when every code is Unknown.
            return GenericResponse.OKResponse;
        }
    }
}
