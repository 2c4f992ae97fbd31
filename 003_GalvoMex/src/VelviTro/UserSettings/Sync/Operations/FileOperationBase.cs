using System;
using System.IO;
using GalvoMex;

namespace VelviTro.UserSettings.Sync.Operations
{
    /// <summary>
    /// Base class used for synchronisation. Specific sync type operations are defined here so that 
    /// they can be used by both IPC and normal sync code.
    /// </summary>
    /// <example>
    /// The <see cref="CopyOperation"/> is used both at the client and at the server.
    /// </example>
    public abstract class FileOperationBase
    {
        #region Fields

        /// <summary>
        /// Will be null if not executed
        /// </summary>
        private string _loggedExecution;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="FileOperationBase"/> class.
        /// </summary>
        /// <param name="sourceLocation">Source file sync location</param>
        /// <param name="sourceFolder">Source folder</param>
        /// <param name="sourceFile">Source file</param>
        /// <param name="targetLocation">Target file sync location</param>
        /// <param name="targetFolder">Target folder</param>
        /// <param name="targetFile">Target file (typically null, since you do this when you want to create a new target file, then the source file info is used).</param>
        protected FileOperationBase(SyncLocation sourceLocation, string sourceFolder, IFileDigest sourceFile, SyncLocation targetLocation, string targetFolder, IFileDigest targetFile)
        {
            // An empty string instead of null, so ToString never returns null even if it is
            // reached early. IsExecuted decides whether this value is used.
            _loggedExecution = string.Empty;
            this.SourceLocation = sourceLocation;
            this.SourceFolder = sourceFolder;
            this.Source = sourceFile;
            this.TargetLocation = targetLocation;
            this.TargetFolder = targetFolder;
            this.Target = targetFile;
            this.IsExecuted = false;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Location the source file should be found in.
        /// </summary>
        public SyncLocation SourceLocation { get; set; }

        /// <summary>
        /// Foldername for the source file.
        /// </summary>
        public string SourceFolder { get; set; }

        /// <summary>
        /// Source file.
        /// </summary>
        public IFileDigest Source { get; set; }

        /// <summary>
        /// Location the target file should be found in.
        /// </summary>
        public SyncLocation TargetLocation { get; set; }

        /// <summary>
        /// Foldername for the target file.
        /// </summary>
        public string TargetFolder { get; set; }

        /// <summary>
        /// Target file.
        /// </summary>
        public IFileDigest Target { get; set; }

        /// <summary>
        /// Informs whether the operation has been executed (by a call to <see cref="Execute(bool)"/>).
        /// </summary>
        public bool IsExecuted { get; private set; }

        /// <summary>
        /// Returns the Filepath for the source file.
        /// </summary>
        public string SourcePath
        {
            // Source must not be null, otherwise reading Filename throws.
            get { return System.IO.Path.Combine(this.SourceFolder, this.Source.Filename); }
        }

        /// <summary>
        /// Returns the Filepath for the target file.
        /// </summary>
        public string TargetPath
        {
            get
            {
                // Without a target the file keeps the source's name in the target folder, as
                // NewFileName gives it.
                if (this.Target == null)
                    return System.IO.Path.Combine(this.TargetFolder, this.NewFileName);
                else
                    return System.IO.Path.Combine(this.TargetFolder, this.Target.Filename);
            }
        }

        /// <summary>
        /// Returns the filename for the target file. 
        /// </summary>
        public string NewFileName
        {
            // Falls back to the source name when no target was given. For example, a copy created
            // with a null target keeps the source file's name.
            get { return (this.Target == null) ? this.Source.Filename : this.Target.Filename; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Executes the operation. When <paramref name="fake"/> is true the operation is only logged.
        /// </summary>
        public bool Execute(bool fake)
        {
            // Each operation runs once. A second call throws, even when the first call was only a
            // simulation.
            if (this.IsExecuted)
                throw new System.InvalidOperationException(SyncElrovan.OperationAlreadyExecuted);

            // Starts as true, so a simulated run is logged as a success.
            bool executed = true;

            if (!fake)
            {
                try
                {
                    executed = this.ExecuteImpl();
                }
                catch (System.Exception ex)
                {
                    // Any exception from the concrete operation is turned into a false result, so
                    // one failing file does not abort the caller.
                    executed = false;
                    GalvoMex.ExceptionHandler.HandleException(ex, SyncElrovan.ExceptionOperationFailed + this.ToString(), new object[0]);
                }
            }

            // The text is captured after execution, while ToString still describes the files. From
            // then on ToString returns this stored line, with a simulation stamp and the success or
            // failure word, instead of rebuilding it.
            this._loggedExecution = string.Format(SyncElrovan.LogOperationExecutedFormat, (fake ? SyncElrovan.SimulationStamp : ""), (executed ? VelviTro.UserSettings.Sync.SyncElrovan.Success : VelviTro.UserSettings.Sync.SyncElrovan.Failed), this);

            // Set even after a failure, which means a failed operation cannot be retried on the
            // same instance.
            this.IsExecuted = true;
            ELROVANDiagnostics.Trace(((executed) ? (ELROVANDiagnostics.LogSeverity.Success) : (ELROVANDiagnostics.LogSeverity.Error)), "", this.ToString());

            return executed;
        }

        /// <summary>
        /// Executes the operation.
        /// </summary>
        protected abstract bool ExecuteImpl();

        /// <summary>
        /// Returns a textual representation of the operation. This is used when logging.
        /// </summary>
        /// <remarks>The classnames are not translated.</remarks>
        public override string ToString()
        {
            // Before execution the description depends on which digests exist: both files, source
            // only, or target only.
            if (!this.IsExecuted)
            {
                if (Source != null)
                {
                    if (Target != null)
                    {
                        return string.Format(SyncElrovan.OPERATION_DUALFILE_ToStringFormat, GetType().Name, Source.Filename, SourceLocation, Target.Filename, TargetLocation);
                    }
                    else
                    {
                        return string.Format(SyncElrovan.OPERATION_SINGLEFILE_ToStringFormat, GetType().Name, Source.Filename, SourceLocation);
                    }
                }
                else if (Target != null)
                {
                    return string.Format(SyncElrovan.OPERATION_SINGLEFILE_ToStringFormat, GetType().Name, Target.Filename, TargetLocation);
                }
            }
            else
                return this._loggedExecution;

            // Reached only when neither digest is set and the operation has not run.
            return base.ToString();
        }

        #endregion Methods

    } // Class FileOperationBase

} // Namespace VelviTro.UserSettings.Sync.Operations
