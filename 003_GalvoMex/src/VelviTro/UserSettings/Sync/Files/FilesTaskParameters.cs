namespace VelviTro.UserSettings.Sync.Files
{
    /// <summary>
    /// Provides the parameters for a <see cref="FilesSynchronizationTask"/>.
    /// </summary>
    public class FilesTaskParameters : SyncTaskParameters
    {
        /// <summary>
        /// Gets or sets the direction.
        /// </summary>
        /// <value>The <see cref="DirectionTypes"/>.</value>
        public DirectionTypes Direction { get; set; }
    }
}
