using GalvoMex;

namespace VelviTro.UserSettings.Sync
{
    /// <summary>
    /// Class for working with ws_mgr.xml files.
    /// </summary>
    [System.Serializable()]
    [System.Xml.Serialization.XmlRoot("manifest", Namespace = "", IsNullable = false)]
    public class ManifestOtherFiles : Manifest
    {
        #region Constructors

        /// <summary>
        /// Creates a new empty instance of the <see cref="ManifestOtherFiles"/> class.
        /// </summary>
        private ManifestOtherFiles()
            : base()
        {}

        /// <summary>
        /// Creates a new instance of the <see cref="ManifestOtherFiles"/> class.
        /// </summary>
        /// <param name="location">The location of the manifest file.</param>
        /// <param name="filePath">Filepath to the ws_mgr.xml file.</param>
        /// <param name="settingContainer"></param>
        public ManifestOtherFiles(SyncLocation location, string filePath, SettingContainer settingContainer)
            : base(location, filePath, settingContainer)
        {}

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The search filter.
        /// </summary>
        public override string FilePattern
        {
            // Matches every .xml file in the folder, not one particular name, so any XML file
            // there is picked up by the base manifest.
            get { return "*.xml"; }
        }

        #endregion Properties

    } // Class ManifestOtherFiles

} // Namespace VelviTro.UserSettings.Sync
