/*
 * Holds a generic response that carries a single status string in an info element. The three
 * static properties build a fresh instance on each access, set to the ok, failed or pending
 * constant. Changing a returned response therefore does not alter later ones. FromXml and ToXml
 * move Information to and from that one element.
 */
using System;
using System.Xml;
using GalvoMex;
using VelviTro.WMSync.WMIntegration.Messages.Base;

namespace VelviTro.WMSync.WMIntegration.Messages.Response
{
    [MessageType(WMMessageType.WMS_GENERIC)]
    public class GenericResponse : ResponseBaseMessage
    {

        public GenericResponse()
            : base()
        {
            // Defaults to empty rather than null, so ToXml has a string to write when nothing was
            // set.
            Information = string.Empty;
        }

        #region Static Methods

        public static GenericResponse OKResponse
        {
            get
            {
                // A new object on each get, so every caller gets its own instance to modify.
                GenericResponse response = new GenericResponse();
                response.Information = Constants.GENERIC_ELROVAN_OK_STATUS;
                return response;
            }
        }

        public static GenericResponse FAILEDResponse
        {
            get
            {
                GenericResponse response = new GenericResponse();
                response.Information = Constants.GENERIC_ELROVAN_FAILED_STATUS;
                return response;
            }
        }

        public static GenericResponse PendingResponse
        {
            get
            {
                GenericResponse response = new GenericResponse();
                response.Information = Constants.GENERIC_ELROVAN_PENDING_STATUS;
                return response;
            }
        }

        #endregion

        #region Properties

        public String Information
        {
            get;
            set;
        }

        #endregion

        #region ResponseMessageBase overrides

        public override bool FromXml(XmlNode body)
        {
            // Overwrites Information with whatever GetNodeValue returns for the info element, then
            // always reports success.
            Information = XmlOperations.GetNodeValue(body, Constants.GENERIC_ELROVAN_INFO_ELEMENT);
            return true;
        }

        protected override void ToXml(XmlNode target)
        {
            XmlOperations.CreateNode(target, Constants.GENERIC_ELROVAN_INFO_ELEMENT, this.Information);
        }

        #endregion
    }
}
