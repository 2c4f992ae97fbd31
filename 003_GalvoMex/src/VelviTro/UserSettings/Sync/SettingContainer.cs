/*
 * Pairs a setting Guid with an optional device name, serialised as the "setting" and "device" XML
 * attributes, and derives from them the file pattern used to find the setting's file.
 */
using System;
using GalvoMex;
using VelviTro.UserSettings;
using System.Xml.Serialization;

namespace VelviTro.UserSettings.Sync
{
    /// <summary>
    /// This class represents a global and possibly client specific setting.
    /// </summary>
    [Serializable()]
    public class SettingContainer
    {
        #region Constructors

        /// <summary>
        /// An empty client name makes the setting device-independent, because IsPerDevice treats
        /// null and empty alike.
        /// </summary>
        public SettingContainer(Guid setting) : this(setting, string.Empty)
        {
        }

        public SettingContainer(Guid setting, string clientName)
        {
            this.Setting = setting;
            this.ClientName = clientName;
        }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor; it yields Guid.Empty with no device.
        /// </summary>
        public SettingContainer() : this(Guid.Empty)
        {
        }


        #endregion Constructors

        #region Properties

        [XmlIgnore]
        public string SettingString
        {
            get
            {
                return Setting.ToELROVANString();
            }
        }

        [XmlIgnore]
        public bool IsPerDevice
        {
            get
            {
                return !string.IsNullOrEmpty(ClientName);
            }
        }

        [XmlIgnore]
        public string FilePattern
        {
            get
            {
                // For client "PC1" the pattern is "PC1_" plus the setting string plus ".settings";
                // without a client it is only the setting string, with no extension.
                return IsPerDevice ? string.Format("{0}_{1}.settings", ClientName, SettingString) : SettingString;
            }
        }

        [XmlAttribute("setting")]
        public Guid Setting { get; set; }

        [XmlAttribute("device")]
        public string ClientName { get; set; }


        #endregion Properties

    }
}
