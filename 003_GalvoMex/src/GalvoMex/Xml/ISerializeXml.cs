using System;
using System.Xml;

namespace GalvoMex.Xml
{
	/// <summary>
	/// State is read from a node with FromXml and written out as a whole document or a single node.
	/// RootNodeName names the root element in both directions.
	/// </summary>
	public interface ISerializeXML
	{
		/// <summary>
		/// Gets the name of the root node.
		/// </summary>
		/// <returns>Returns the name, </returns>
		String RootNodeName { get; }
		/// <summary>
		/// Load data into the object via XMlNode object passed as a parameter
		/// </summary>
		/// <param name="rootNode"> This object should be of type:
		/// System.Xml.XmlDocument
		/// System.Xml.XmlNode
		/// System.Xml.XmlElement 
		/// If it is not of this type then this method will return false</param>
		/// <returns></returns>
		bool FromXml(XmlNode rootNode);
		/// <summary>
		/// Retrieve a copy of serialized object as a XmlDocument
		/// </summary>
		/// <returns>Reference to System.Xml.XmlDocument
		/// with the data that represent object.</returns>
		XmlDocument ToXmlDocument();
		/// <summary>
		/// Retrieve a copy of serialized object as a XmlNode
		/// </summary>
		/// <returns>Reference to System.Xml.XmlNode
		/// with the data that represent object.</returns>
		XmlNode ToXmlNode();
	}
}
