using System;

namespace VelviTro.UserSettings.Sync
{
    /// <summary>
    /// This interface defines attributes of a file that should be available regardless of where the file is stored.
    /// </summary>
    public interface IFileDigest
	{
        /// <summary>
        /// Gets or sets the filename associated with this object instance.
        /// </summary>
        String Filename { get; set; }
    }
}
