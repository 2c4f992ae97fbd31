using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.IO;

namespace GalvoMex 
{
    /// <summary>
    /// Implements helper functionality for XML operations.
    /// </summary>
    internal static class XmlOperations
    {
        /// <summary>
        /// Pattern of year, month, day, hour, minute, second and millisecond as 17 digits with no
        /// separators, so that ordering the strings as text matches ordering the times.
        /// </summary>
        private const string TIME_FORMAT_SORTABLE = "yyyyMMddHHmmssfff";

        #region Public methods

        #region Create document

        /// <summary>
        /// Creates a new document.
        /// </summary>
        /// <returns>
        /// Returns the an instance of the newly created document.
        /// </returns>
        public static XmlDocument CreateDocument()
        {
            // Whitespace is not preserved by default, so indentation-only text nodes are dropped
            // on load.
            return CreateDocument(false);
        }

        /// <summary>
        /// Creates a new document.
        /// </summary>
        /// <param name="preserveWhitespace">
        /// Boolean value indicating whether or not to preserve non significant whitespace.
        /// </param>
        /// <returns>
        /// Returns the an instance of the newly created document.
        /// </returns>
        public static XmlDocument CreateDocument(bool preserveWhitespace)
        {
            XmlDocument doc = null;

            // Any failure while constructing the document is traced, and null is returned to the
            // caller.
            try
            {
                // Create a new document.  
                doc = new XmlDocument();

                // Preserve white space.
                doc.PreserveWhitespace = preserveWhitespace;

                // Do not resolve external entities.
                doc.XmlResolver = null;
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return doc;
        }

        /// <summary>
        /// Creates a new document based on a xml string without preserving unnecessary whitespaces.
        /// </summary>
        /// <param name="xml">
        /// A string containing well formed xml to parse.
        /// </param>
        /// <returns>
        /// Returns an instance of <see cref="XmlDocument"/> object if the xml string input could be parsed,
        /// otherwise a null reference is returned.
        /// </returns>
        public static XmlDocument CreateDocument(string xml)
        {
            // Non-significant whitespace is dropped.
            return CreateDocument(xml, false);
        }

        /// <summary>
        /// Creates a new document based on a xml string.
        /// </summary>
        /// <param name="xml">
        /// A string containing well formed xml to parse.
        /// </param>
        /// <param name="preserveWhitespace">
        /// Boolean value indicating whether or not to preserve non significant whitespace.
        /// </param>
        /// <returns>
        /// Returns an instance of <see cref="XmlDocument"/> object if the xml string input could be parsed,
        /// otherwise a null reference is returned.
        /// </returns>
        public static XmlDocument CreateDocument(string xml, bool preserveWhitespace)
        {
            XmlDocument doc = null;

            try
            {
                // A null or empty string returns null without creating a document.
                if (!String.IsNullOrEmpty(xml))
                {
                    // Create a new document.  
                    doc = XmlOperations.CreateDocument(preserveWhitespace);

                    // Load the xml string.
                    doc.LoadXml(xml);
                }
            }
            catch (Exception)
            {
                // A document that was created but failed to load is discarded, so callers never
                // receive a half-filled document.
                doc = null;
            }

            return doc;
        }
        #endregion

        #region Create document from file
        /// <summary>
        /// Creates a new document based on a file containing xml without preserving unnecessary whitespaces.
        /// </summary>
        /// <param name="filePath">
        /// Absolute file path for the xml file.
        /// </param>
        /// <returns>
        /// Returns an instance of <see cref="XmlDocument"/> object if the xml string input could be parsed,
        /// otherwise a null reference is returned.
        /// </returns>
        public static XmlDocument CreateDocumentFromFile(string filePath)
        {
            // Non-significant whitespace is dropped.
            return CreateDocumentFromFile(filePath, false);
        }

        /// <summary>
        /// Creates a new document based on a file containing xml.
        /// </summary>
        /// <param name="filePath">
        /// Absolute file path for the xml file.
        /// </param>
        /// <param name="preserveWhitespace">
        /// Boolean value indicating whether or not to preserve non significant whitespace.
        /// </param>
        /// <returns>
        /// Returns an instance of <see cref="XmlDocument"/> object if the xml string input could be parsed,
        /// otherwise a null reference is returned.
        /// </returns>
        public static XmlDocument CreateDocumentFromFile(string filePath, bool preserveWhitespace)
        {
            XmlDocument doc = null;

            // A missing file, an unreadable file or malformed content all end in the catch below
            // and return null without tracing.
            try
            {
                // Create a new document.  
                doc = new XmlDocument();

                // Preserve white space.
                doc.PreserveWhitespace = preserveWhitespace;

                // Do not resolve external entities.
                doc.XmlResolver = null;

                // Load the file.
                doc.Load(filePath);
            }
            catch (Exception)
            {
                doc = null;
            }

            return doc;
        }
        #endregion

        #region Values
        /// <summary>
        /// Gets the value of the node specified by the xpath.
        /// </summary>
        /// <param name="parentNode">
        /// The node in the xml document to start with in the search. 
        /// </param>
        /// <param name="xpath">
        /// Path information use to identify a xml node. The information follows the same convention as a file path.
        /// </param>
        /// <param name="defaultValue">
        /// The value to be returned if the node could not be evaluated.
        /// </param>
        /// <returns>
        /// The node value.
        /// </returns>
        public static string GetNodeValue(XmlNode parentNode, string xpath, string defaultValue)
        {
            XmlNode node;
            string strReturn;

            // The default stands whenever the parent is null, nothing matches, or the xpath is
            // invalid. An invalid xpath is traced.
            strReturn = defaultValue;

            try
            {
                if (parentNode != null)
                {
                    // Only the first node matching the xpath is read, even when several match.
                    node = parentNode.SelectSingleNode(xpath);

                    if (node != null)
                    {
                        // InnerText concatenates the text of all descendants, so an element with
                        // child elements returns their combined text. A matched but empty element
                        // returns an empty string, not the default.
                        strReturn = node.InnerText;
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return strReturn;
        }

        /// <summary>
        /// Gets the value of the given node by its precise name.
        /// </summary>
        /// <param name="parentNode">
        /// The node in the xml document to start with in the search. 
        /// </param>
        /// <param name="name">
        /// Node name to search for.
        /// </param>
        /// <returns>
        /// Returns the evaluated text.
        /// </returns>
        public static string GetNodeValue(XmlNode parentNode, string name)
        {
            // The default here is an empty string, so a missing node and an empty node cannot be
            // told apart through this overload.
            return GetNodeValue(parentNode, name, String.Empty);
        }
        #endregion

        #region Create and set nodes

        /// <summary>
        /// Creates a new node.
        /// </summary>
        /// <param name="parentNode">
        /// Reference to the parent node whom if the node should be appended.
        /// </param>
        /// <param name="name">
        /// Name of the node to be created. The node should follow the same naming conventions
        /// as Xml.
        /// </param>
        /// <param name="value">
        /// Value of the new node.
        /// </param>
        /// <returns>
        /// Returns a object containing the node beloning to the document. The node is 
        /// created using <see cref="XmlDocument.CreateElement(string)"/>.
        /// </returns>
        public static XmlNode CreateNode(XmlNode parentNode, string name, string value)
        {
            XmlNode node = null;

            try
            {
                // The node is always appended, even when a sibling with the same name already
                // exists; use SetNodeValue to update in place.
                node = CreateNode(parentNode, name);

                if(node != null)
                {
                    node.InnerText = value;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return node;
        }

        /// <summary>
        /// Creates a new node.
        /// </summary>
        /// <param name="parentNode">
        /// Reference to the parent node whom if the node should be appended.
        /// </param>
        /// <param name="name">
        /// Name of the node to be created.
        /// </param>
        /// <returns>
        /// Returns a object containing the node beloning to the document. The node is 
        /// created using <see cref="XmlDocument.CreateElement(string)"/>.
        /// </returns>
        public static XmlNode CreateNode(XmlNode parentNode, string name)
        {
            XmlNode node = null;

            try
            {
                if (parentNode != null)
                {
                    // The element is created by the parent's owner document. An XmlDocument passed
                    // as the parent has no owner document, so the call fails, is traced, and null
                    // is returned.
                    node = parentNode.OwnerDocument.CreateElement(name);
                    // Appended as the last child, after any existing children.
                    parentNode.AppendChild(node);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return node;
        }
        
        /// <summary>
        /// Sets the node value for the given node, creates it if not existing.
        /// </summary>
        /// <param name="parentNode">
        /// The parent node to begin the evaluation for the node name from.
        /// </param>
        /// <param name="name">
        /// The name of the node to search for. If the node is not existing, the node will be created.
        /// </param>
        /// <param name="value">
        /// The value to be stored into the node.
        /// </param>
        /// <returns>
        /// Returns the node.
        /// </returns>
        public static XmlNode SetNodeValue(XmlNode parentNode, string name, string value)
        {
            XmlNode node = null;
            string[] nodeNames;
            int indexNodeName;

            try
            {
                if (parentNode != null)
                {
                    // Separate the string into levels.
                    nodeNames = name.Split('/');

                    // Iterate through all levels.
                    for (indexNodeName = 0; indexNodeName < nodeNames.Length; indexNodeName++)
                    {
                        // The name parameter is reused for the current segment, so the full path
                        // is no longer available after this line.
                        name = nodeNames[indexNodeName];

                        // Try to receive the node level with the specific name.
                        node = parentNode.SelectSingleNode(name);

                        // Node not exist, create it.
                        if (node == null)
                        {
                            node = XmlOperations.CreateNode(parentNode, name);
                        }

                        // Set the parent node to the child
                        parentNode = node;
                    }

                    // Set the node text.
                    if (node != null)
                    {
                        node.InnerText = value;
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return node;
        }
        #endregion

        #region Remove nodes

        /// <summary>
        /// Remove a child node form any calling node.
        /// </summary>
        /// <param name="parentNode">
        /// Reference to the node whom if the node should be appended.
        /// </param>
        /// <param name="name">
        /// Name of the node to be removed. 
        /// </param>
        /// <returns>
        /// Returns a boolean value indicating whether or not the node could be removed from the parent node.
        /// </returns>
        public static bool RemoveNode(XmlNode parentNode, string name)
        {
            XmlNode node = null;
            bool blnSuccess = false;

            try
            {
                if (parentNode != null)
                {
                    // Only the first match of the xpath is removed, and only if it is a direct
                    // child of parentNode; RemoveChild throws for deeper matches, which is traced
                    // and returns false.
                    if ((node = parentNode.SelectSingleNode(name)) != null)
                    {
                        parentNode.RemoveChild(node);
                    }

                    // A missing node still counts as success, so true means the node is absent
                    // afterwards, not that something was removed.
                    blnSuccess = true;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return blnSuccess;
        }
        #endregion

        #region Attributes (Properties) (string)

        /// <summary>
        /// Gets the value of the attribute matching the given name.
        /// </summary>
        /// <param name="parentNode">
        /// Reference to the node from where to fetch the attribute from.
        /// </param>
        /// <param name="name">
        /// The name of the attribute to retrieve.
        /// </param>
        /// <returns>
        /// Returns a string containing the value of the attribute.
        /// </returns>
        public static string GetAttributeValue(XmlNode parentNode, string name)
        {
            string strReturn = String.Empty;

            try
            {
                // Get a reference to the attribute.
                XmlAttribute attribute = parentNode.Attributes.GetNamedItem(name) as XmlAttribute;

                // Verify the reference is not a null-reference.
                if (attribute != null)
                {
                    // A present but empty attribute also returns an empty string, so absent and
                    // empty look the same to callers.
                    strReturn = attribute.Value;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return strReturn;
        }

        /// <summary>
        /// Creates a new attribute.
        /// </summary>
        /// <param name="parentNode">
        /// Reference to the parent node whom if the node should be appended.
        /// </param>
        /// <param name="name">
        /// Name of the attribute to be created.
        /// </param>
        /// <param name="value">
        /// Value to be set for the new attribute.
        /// </param>
        /// <returns>
        /// Returns a object containing the attribute beloning to the document. The node is 
        /// created using <see cref="XmlDocument.CreateAttribute(string)"/>.
        /// </returns>
        public static XmlAttribute CreateAttribute(XmlNode parentNode, string name, string value)
        {
            XmlAttribute attribute = null;

            try
            {
                if(parentNode != null)
                {
                    // The attribute is created by the parent's owner document, so the parent must
                    // be a node inside a document.
                    attribute = parentNode.OwnerDocument.CreateAttribute(name);
                    attribute.Value = value;
                    // SetNamedItem replaces any existing attribute with the same name, so this
                    // never produces duplicate attributes.
                    parentNode.Attributes.SetNamedItem(attribute);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return attribute;
        }

        /// <summary>
        /// Creates a new attribute.
        /// </summary>
        /// <param name="parentNode">
        /// Reference to the parent node whom if the node should be appended.
        /// </param>
        /// <param name="name">
        /// Name of the attribute to be created.
        /// </param>
        /// <returns>
        /// Returns a object containing the attribute beloning to the document. The node is 
        /// created using <see cref="XmlDocument.CreateAttribute(string)"/>.
        /// </returns>
        public static XmlAttribute CreateAttribute(XmlNode parentNode, string name)
        {
            XmlAttribute attribute = null;

            try
            {
                // The attribute is created with an empty value.
                attribute = CreateAttribute(parentNode, name, String.Empty);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return attribute;
        }

        /// <summary>
        /// Sets the value of the given attribute.
        /// </summary>
        /// <param name="parentNode">
        /// Reference to the node from where to fetch the attribute from.
        /// </param>
        /// <param name="name">
        /// The name of the attribute to set.
        /// </param>
        /// <param name="value">
        /// A string containing the new value for the attribute.
        /// </param>
        /// <returns>
        /// Returns an reference to the attribute.
        /// </returns>
        public static XmlAttribute SetAttributeValue(XmlNode parentNode, string name, string value)
        {
            XmlAttribute attribute = null;

            try
            {
                if(parentNode != null)
                {
                    // Get a reference to the attribute.
                    attribute = parentNode.Attributes.GetNamedItem(name) as XmlAttribute;

                    // Verify the reference is not a null-reference.
                    if (attribute != null)
                    {
                        // Set the attribute's value to the new value given in the parameter.
                        attribute.Value = value;
                    }
                    // The attribute could not be evaluated.
                    else
                    {
                        // A missing attribute is created with the value, so after a successful
                        // call the attribute always exists with that value.
                        attribute = CreateAttribute(parentNode, name, value);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return attribute;
        }

        /// <summary>
        /// Remove a attribute form any calling node.
        /// </summary>
        /// <param name="parentNode">
        /// Reference to the node from where to remove the attribute.
        /// </param>
        /// <param name="name">
        /// Name of the attribute to remove. 
        /// </param>
        /// <returns>
        /// Returns a boolean value indicating whether or not the node could be removed from the parent node.
        /// </returns>
        public static bool RemoveAttribute(XmlNode parentNode, string name)
        {
            XmlAttribute attribute = null;
            bool blnSuccess = false;

            try
            {
                if (parentNode != null)
                {
                    // Nothing happens when the attribute is missing.
                    if ((attribute = parentNode.Attributes.GetNamedItem(name) as XmlAttribute) != null)
                    {
                        parentNode.Attributes.Remove(attribute);
                    }

                    // True is returned whether or not the attribute existed, so it means the
                    // attribute is absent afterwards.
                    blnSuccess = true;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return blnSuccess;
        }
        #endregion

        #region Attributes (Properties) (Numeric)
        /// <summary>
        /// Gets a numeric (integer) value of the attribute matching the given name.
        /// </summary>
        /// <param name="parentNode">
        /// Reference to the node from where to fetch the attribute from.
        /// </param>
        /// <param name="name">
        /// The name of the attribute to retrieve.
        /// </param>
        /// <returns>
        /// Returns an integer containing the value of the attribute.
        /// </returns>
        public static int GetIntAttributeValue(XmlNode parentNode, string name)
        {
            // A missing, empty or non-numeric attribute yields 0.
            return GetIntAttributeValue(parentNode, name, 0);
        }

        /// <summary>
        /// Gets a numeric (integer) value of the attribute matching the given name.
        /// </summary>
        /// <param name="parentNode">
        /// Reference to the node from where to fetch the attribute from.
        /// </param>
        /// <param name="name">
        /// The name of the attribute to retrieve.
        /// </param>
        /// <param name="defaultValue">
        /// Returns the default value if the node value could not be evaluated.
        /// </param>
        /// <returns>
        /// Returns an integer containing the value of the attribute.
        /// </returns>
        public static int GetIntAttributeValue(XmlNode parentNode, string name, int defaultValue)
        {
            int intReturn = defaultValue;

            try
            {
                string strValue = XmlOperations.GetAttributeValue(parentNode, name);

                // TryParse sets its out value to 0 when parsing fails, which would overwrite the
                // default set above. The default is therefore assigned again here.
                if (!Int32.TryParse(strValue, out intReturn))
                {
                    intReturn = defaultValue;
                }
            }
            catch(Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return intReturn;
        }

        /// <summary>
        /// Sets the value of the given attribute.
        /// </summary>
        /// <param name="parentNode">
        /// Reference to the parent node to which the node would be set.
        /// </param>
        /// <param name="name">
        /// The name of the attribute to create.
        /// </param>
        /// <param name="value">
        /// A string containing the new value for the new attribute.
        /// </param>
        /// <returns>
        /// Returns an reference to the attribute.
        /// </returns>
        public static XmlNode CreateIntAttribute(XmlNode parentNode, string name, int value)
        {
            XmlNode attribute = null;

            try
            {
                // The value comes straight from the inner call. The null below is reached only if
                // that call throws, which it normally traces itself.
                return XmlOperations.CreateAttribute(parentNode, name, value.ToString());
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return attribute;
        }

        /// <summary>
        /// Sets the value of the given attribute.
        /// </summary>
        /// <param name="parentNode">
        /// Reference to the node from where to fetch the attribute from.
        /// </param>
        /// <param name="name">
        /// The name of the attribute to set.
        /// </param>
        /// <param name="value">
        /// A string containing the new value for the attribute.
        /// </param>
        /// <returns>
        /// Returns an reference to the attribute.
        /// </returns>
        public static XmlNode SetIntAttributeValue(XmlNode parentNode, string name, int value)
        {
            XmlNode attribute = null;

            try
            {
                // The null below is reached only if the inner call throws.
                return XmlOperations.SetAttributeValue(parentNode, name, value.ToString());
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return attribute;
        }

        /// <summary>
        /// Gets a numeric (integer) value of the attribute matching the given name.
        /// </summary>
        /// <param name="parentNode">
        /// Reference to the node from where to fetch the attribute from.
        /// </param>
        /// <param name="name">
        /// The name of the attribute to retrieve.
        /// </param>
        /// <returns>
        /// Returns an long containing the value of the attribute.
        /// </returns>
        public static long GetLongAttributeValue(XmlNode parentNode, string name)
        {
            // A missing, empty or non-numeric attribute yields 0.
            return GetLongAttributeValue(parentNode, name, 0);
        }

        /// <summary>
        /// Gets a numeric (long) value of the attribute matching the given name.
        /// </summary>
        /// <param name="parentNode">
        /// Reference to the node from where to fetch the attribute from.
        /// </param>
        /// <param name="name">
        /// The name of the attribute to retrieve.
        /// </param>
        /// <param name="defaultValue">
        /// Returns the default value if the node value could not be evaluated.
        /// </param>
        /// <returns>
        /// Returns an integer containing the value of the attribute.
        /// </returns>
        public static long GetLongAttributeValue(XmlNode parentNode, string name, long defaultValue)
        {
            long lngReturn = defaultValue;

            try
            {
                string strValue = XmlOperations.GetAttributeValue(parentNode, name);

                // TryParse sets its out value to 0 when parsing fails, so the default has to be
                // assigned again here.
                if (!Int64.TryParse(strValue, out lngReturn))
                {
                    lngReturn = defaultValue;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return lngReturn;
        }

        /// <summary>
        /// Sets the value of the given attribute.
        /// </summary>
        /// <param name="parentNode">
        /// Reference to the node from where to fetch the attribute from.
        /// </param>
        /// <param name="name">
        /// The name of the attribute to set.
        /// </param>
        /// <param name="value">
        /// A string containing the new value for the attribute.
        /// </param>
        /// <returns>
        /// Returns an reference to the attribute.
        /// </returns>
        public static XmlNode CreateLongAttribute(XmlNode parentNode, string name, long value)
        {
            XmlNode attribute = null;

            try
            {
                return XmlOperations.CreateAttribute(parentNode, name, value.ToString());
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return attribute;
        }

        /// <summary>
        /// Sets the value of the given attribute.
        /// </summary>
        /// <param name="parentNode">
        /// Reference to the node from where to fetch the attribute from.
        /// </param>
        /// <param name="name">
        /// The name of the attribute to set.
        /// </param>
        /// <param name="value">
        /// A string containing the new value for the attribute.
        /// </param>
        /// <returns>
        /// Returns an reference to the attribute.
        /// </returns>
        public static XmlNode SetLongAttributeValue(XmlNode parentNode, string name, long value)
        {
            XmlNode attribute = null;

            try
            {
                return XmlOperations.SetAttributeValue(parentNode, name, value.ToString());
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return attribute;
        }

        /// <summary>
        /// Gets a numeric (double) value of the attribute matching the given name.
        /// </summary>
        /// <param name="parentNode">
        /// Reference to the node from where to fetch the attribute from.
        /// </param>
        /// <param name="name">
        /// The name of the attribute to retrieve.
        /// </param>
        /// <returns>
        /// Returns an double containing the value of the attribute.
        /// </returns>
        public static double GetDoubleAttributeValue(XmlNode parentNode, string name)
        {
            // A missing, empty or unparsable attribute yields 0.
            return GetDoubleAttributeValue(parentNode, name, 0);
        }

        /// <summary>
        /// Gets a numeric (double) value of the attribute matching the given name.
        /// </summary>
        /// <param name="parentNode">
        /// Reference to the node from where to fetch the attribute from.
        /// </param>
        /// <param name="name">
        /// The name of the attribute to retrieve.
        /// </param>
        /// <param name="defaultValue">
        /// Returns the default value if the node value could not be evaluated.
        /// </param>
        /// <returns>
        /// Returns an double containing the value of the attribute.
        /// </returns>
        public static double GetDoubleAttributeValue(XmlNode parentNode, string name, double defaultValue)
        {
            double dblReturn = defaultValue;

            try
            {
                string strValue = XmlOperations.GetAttributeValue(parentNode, name);

                // Parsing uses the invariant culture so that files read the same on every machine.
                // "1.5" parses, but "1,5" is read with ',' as a group separator and does not yield
                // one and a half. A sign, a decimal point, group separators and an exponent are
                // allowed, so "1E-05" as the double writers give it reads back.
                if (!Double.TryParse(strValue, System.Globalization.NumberStyles.Number | System.Globalization.NumberStyles.AllowExponent, CultureInfo.InvariantCulture.NumberFormat, out dblReturn))
                {
                    // TryParse leaves 0 in the out value when it fails, so the default is restored
                    // here.
                    dblReturn = defaultValue;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return dblReturn;
        }

        /// <summary>
        /// Sets the value of the given attribute.
        /// </summary>
        /// <param name="parentNode">
        /// Reference to the parent node to which the node would be set.
        /// </param>
        /// <param name="name">
        /// The name of the attribute to create.
        /// </param>
        /// <param name="value">
        /// A string containing the new value for the new attribute.
        /// </param>
        /// <returns>
        /// Returns an reference to the attribute.
        /// </returns>
        public static XmlNode CreateDoubleAttribute(XmlNode parentNode, string name, double value)
        {
            XmlNode attribute = null;

            try
            {
                // Written with the invariant culture so that the double readers, which also parse
                // with the invariant culture, use '.' as the decimal separator regardless of the
                // machine's locale.
                return XmlOperations.CreateAttribute(parentNode, name, value.ToString(CultureInfo.InvariantCulture.NumberFormat));
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return attribute;
        }

        /// <summary>
        /// Sets the value of the given attribute.
        /// </summary>
        /// <param name="parentNode">
        /// Reference to the node from where to fetch the attribute from.
        /// </param>
        /// <param name="name">
        /// The name of the attribute to set.
        /// </param>
        /// <param name="value">
        /// A string containing the new value for the attribute.
        /// </param>
        /// <returns>
        /// Returns an reference to the attribute.
        /// </returns>
        public static XmlNode SetDoubleAttributeValue(XmlNode parentNode, string name, double value)
        {
            XmlNode attribute = null;

            try
            {
                // Invariant culture keeps the decimal separator as '.', matching
                // GetDoubleAttributeValue.
                return XmlOperations.SetAttributeValue(parentNode, name, value.ToString(CultureInfo.InvariantCulture.NumberFormat));
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return attribute;
        }
        #endregion

        #region Attributes (Properties) (enums)
        /// <summary>
        /// Gets a nummeraical (enum) value of the attribute matching the given name.
        /// </summary>
        /// <typeparam name="T">
        /// Specifies the object type of the enum.
        /// </typeparam>
        /// <param name="parentNode">
        /// Reference to the node from where to fetch the attribute from.
        /// </param>
        /// <param name="name">
        /// The name of the attribute to retrieve.
        /// </param>
        /// <param name="defaultValue">
        /// Returns the default value if the node value could not be evaluated.
        /// </param>
        /// <returns>
        /// Returns an enum containing the value of the attribute.
        /// </returns>
        public static T GetEnumAttributeValue<T>(XmlNode parentNode, string name, T defaultValue) where T: struct
        {
            // This check runs outside the try block, so a non-enum type argument throws to the
            // caller instead of being traced. The struct constraint alone cannot restrict T to
            // enums.
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("The type argument must be an enumeration.");
            }

            T enReturn = defaultValue;

            try
            {
                // Get the numeric representation of the evaluated value.
                int intReturn = XmlOperations.GetIntAttributeValue(parentNode, name, Convert.ToInt32(defaultValue));
                
                // Convert the number into a reference matching object. 
                enReturn = IntExtensionMethods.ToAnEnum<T>(intReturn);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return enReturn;
        }

        /// <summary>
        /// Creates a attribute.
        /// </summary>
        /// <typeparam name="T">
        /// Specifies the object type of the enum.
        /// </typeparam>
        /// <param name="parentNode">
        /// Reference to the node from where to fetch the attribute from.
        /// </param>
        /// <param name="name">
        /// The name of the attribute to set.
        /// </param>
        /// <param name="value">
        /// A value of the type to be used.
        /// </param>
        /// <returns>
        /// Returns an reference to the attribute.
        /// </returns>
        public static XmlNode CreateEnumAttribute<T>(XmlNode parentNode, string name, T value) where T: struct
        {
            // Thrown outside the try block, so a non-enum type reaches the caller as an exception.
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("The type argument must be an enumeration.");
            }

            XmlNode attribute = null;

            try
            {
                // The enum is stored as an integer, so the file holds its numeric value and not
                // its name. GetEnumAttributeValue reads it back as an integer.
                attribute = XmlOperations.CreateIntAttribute(parentNode, name, value.GetHashCode());
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return attribute;
        }

        /// <summary>
        /// Updates a attribute.
        /// </summary>
        /// <typeparam name="T">
        /// Specifies the object type of the enum.
        /// </typeparam>
        /// <param name="parentNode">
        /// Reference to the node from where to fetch the attribute from.
        /// </param>
        /// <param name="name">
        /// The name of the attribute to set.
        /// </param>
        /// <param name="value">
        /// A value of the type to be used.
        /// </param>
        /// <returns>
        /// Returns an reference to the attribute.
        /// </returns>
        public static XmlNode SetEnumAttributeValue<T>(XmlNode parentNode, string name, T value) where T: struct
        {
            // Thrown outside the try block, so a non-enum type reaches the caller as an exception.
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("The type argument must be an enumeration.");
            }

            XmlNode attribute = null;

            try
            {
                // Stored as an integer, matching the integer read in GetEnumAttributeValue.
                attribute = XmlOperations.SetIntAttributeValue(parentNode, name, value.GetHashCode());
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return attribute;
        }
        #endregion

        #region Nodes (Values) (enum)
        /// <summary>
        /// Creates a element.
        /// </summary>
        /// <typeparam name="T">
        /// Specifies the object type of the enum.
        /// </typeparam>
        /// <param name="parentNode">
        /// Reference to the node from where to fetch the attribute from.
        /// </param>
        /// <param name="name">
        /// The name of the attribute to set.
        /// </param>
        /// <param name="value">
        /// A value of the type to be used.
        /// </param>
        public static void CreateEnumNode<T>(XmlNode parentNode, string name, T value) where T : struct
        {
            // Thrown before any node is created, so a non-enum type leaves the document unchanged.
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("The type argument must be an enumeration.");
            }
            // Stored as an integer, so GetEnumNodeValue reads it back.
            // GetEnumNodeValueFromStringNode expects the enum name instead.
            XmlOperations.CreateIntNode(parentNode, name, value.GetHashCode());
        }

        /// <summary>
        /// Updates a element.
        /// </summary>
        /// <typeparam name="T">
        /// Specifies the object type of the enum.
        /// </typeparam>
        /// <param name="parentNode">
        /// Reference to the node from where to fetch the attribute from.
        /// </param>
        /// <param name="name">
        /// The name of the attribute to set.
        /// </param>
        /// <param name="value">
        /// A value of the type to be used.
        /// </param>
        public static void SetEnumNodeValue<T>(XmlNode parentNode, string name, T value) where T: struct
        {
            // Thrown before the document is touched.
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("The type argument must be an enumeration.");
            }

            // Stored as an integer through SetNodeValue, so a path with '/' creates the missing
            // levels.
            XmlOperations.SetIntNodeValue(parentNode, name, value.GetHashCode());
        }

        /// <summary>
        /// Gets a element.
        /// </summary>
        /// <typeparam name="T">
        /// Specifies the object type of the enum.
        /// </typeparam>
        /// <param name="parentNode">
        /// Reference to the node from where to fetch the attribute from.
        /// </param>
        /// <param name="name">
        /// The name of the attribute to set.
        /// </param>
        /// <param name="defaultValue">
        /// A value of the type to be used.
        /// </param>
        /// <returns>
        /// Returns the value of the element.
        /// </returns>
        public static T GetEnumNodeValue<T>(XmlNode parentNode, string name, T defaultValue) where T: struct
        {
            // Thrown outside the try block, so a non-enum type reaches the caller.
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("The type argument must be an enumeration.");
            }

            T enReturn = defaultValue;

            try
            {
                // Get the numeric representation of the evaluated value.
                int intReturn = XmlOperations.GetIntNodeValue(parentNode, name, Convert.ToInt32(defaultValue));
                
                // Convert the number into a reference matching object. 
                enReturn = IntExtensionMethods.ToAnEnum<T>(intReturn);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return enReturn;
        }

        /// <summary>
        /// Gets a element specific for reading string values from the node and trying to convert it into an enum.
        /// </summary>
        /// <typeparam name="T">
        /// Specifies the object type of the enum.
        /// </typeparam>
        /// <param name="parentNode">
        /// Reference to the node from where to fetch the attribute from.
        /// </param>
        /// <param name="name">
        /// The name of the attribute to set.
        /// </param>
        /// <param name="defaultValue">
        /// A value of the type to be used.
        /// </param>
        /// <returns>
        /// Returns the value of the element.
        /// </returns>
        public static T GetEnumNodeValueFromStringNode<T>(XmlNode parentNode, string name, T defaultValue) where T: struct
        {
            // This method has no enum-type check, so a non-enum T reaches the conversion inside
            // the try block.
            T enReturn = defaultValue;

            try
            {
                // Get the string representation of the evaluated value.
                string strReturn = XmlOperations.GetNodeValue(parentNode, name);
                
                // Convert the string into a reference matching object. 
                enReturn = StringExtensionMethods.ToEnum<T>(strReturn, true, defaultValue);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return enReturn;
        }
        #endregion

        #region Nodes (Values) (Numeric, int)
        /// <summary>
        /// Gets a numeric (integer) value of the node matching the given name.
        /// </summary>
        /// <param name="parentNode">
        /// Reference to the node from where to fetch the node from.
        /// </param>
        /// <param name="name">
        /// The name of the node to retrieve.
        /// </param>
        /// <returns>
        /// Returns an integer containing the value of the node.
        /// </returns>
        public static int GetIntNodeValue(XmlNode parentNode, string name)
        {
            // A missing, empty or non-numeric node yields 0.
            return GetIntNodeValue(parentNode, name, 0);
        }

        /// <summary>
        /// Gets a numeric (integer) value of the node matching the given name.
        /// </summary>
        /// <param name="parentNode">
        /// Reference to the node from where to fetch the node from.
        /// </param>
        /// <param name="name">
        /// The name of the node to retrieve.
        /// </param>
        /// <param name="defaultValue">
        /// Default value to use for the response.
        /// </param>
        /// <returns>
        /// Returns an integer containing the value of the node.
        /// </returns>
        public static int GetIntNodeValue(XmlNode parentNode, string name, int defaultValue)
        {
            int intReturn = defaultValue;

            try
            {
                string strValue = XmlOperations.GetNodeValue(parentNode, name);

                // TryParse sets its out value to 0 when parsing fails, so the default has to be
                // assigned again here; a missing node gives an empty string and lands here too.
                if (!Int32.TryParse(strValue, out intReturn))
                {
                    intReturn = defaultValue;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return intReturn;
        }

        /// <summary>
        /// Creates a numeric (int) node.
        /// </summary>
        /// <param name="parentNode">
        /// Reference to the parent node to which the node would be set.
        /// </param>
        /// <param name="name">
        /// The name of the node to create.
        /// </param>
        /// <param name="value">
        /// The new value of the node.
        /// </param>
        /// <returns>
        /// Returns an reference to the node.
        /// </returns>
        public static XmlNode CreateIntNode(XmlNode parentNode, string name, int value)
        {
            XmlNode attribute = null;

            try
            {
                // The integer is written with ToString(), which uses the current culture.
                return XmlOperations.CreateNode(parentNode, name, value.ToString());
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return attribute;
        }
        #endregion

        #region Nodes (Values) (int64)
        /// <summary>
        /// Gets a numeric (integer) value of the node matching the given name.
        /// </summary>
        /// <param name="parentNode">
        /// Reference to the node from where to fetch the node from.
        /// </param>
        /// <param name="name">
        /// The name of the node to retrieve.
        /// </param>
        /// <returns>
        /// Returns an integer containing the value of the node.
        /// </returns>
        public static long GetLongNodeValue(XmlNode parentNode, string name)
        {
            // A missing, empty or non-numeric node yields 0.
            return GetLongNodeValue(parentNode, name, 0);
        }

        /// <summary>
        /// Gets a numeric (integer) value of the node matching the given name.
        /// </summary>
        /// <param name="parentNode">
        /// Reference to the node from where to fetch the node from.
        /// </param>
        /// <param name="name">
        /// The name of the node to retrieve.
        /// </param>
        /// <param name="defaultValue">
        /// Default value to use for the response.
        /// </param>
        /// <returns>
        /// Returns an integer containing the value of the node.
        /// </returns>
        public static long GetLongNodeValue(XmlNode parentNode, string name, long defaultValue)
        {
            long lngReturn = defaultValue;

            try
            {
                string strValue = XmlOperations.GetNodeValue(parentNode, name);

                // TryParse sets its out value to 0 when parsing fails, so the default has to be
                // assigned again here.
                if (!Int64.TryParse(strValue, out lngReturn))
                {
                    lngReturn = defaultValue;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return lngReturn;
        }

        /// <summary>
        /// Creates a numeric (int) node.
        /// </summary>
        /// <param name="parentNode">
        /// Reference to the parent node to which the node would be set.
        /// </param>
        /// <param name="name">
        /// The name of the node to create.
        /// </param>
        /// <param name="value">
        /// The new value of the node.
        /// </param>
        /// <returns>
        /// Returns an reference to the node.
        /// </returns>
        public static XmlNode CreateLongNode(XmlNode parentNode, string name, long value)
        {
            XmlNode attribute = null;

            try
            {
                // The long is written with ToString(), which uses the current culture.
                return XmlOperations.CreateNode(parentNode, name, value.ToString());
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return attribute;
        }
        #endregion

        #region Nodes (Values) (double)
        /// <summary>
        /// Gets a numeric (double) value of the node matching the given name.
        /// </summary>
        /// <param name="parentNode">
        /// Reference to the node from where to fetch the node from.
        /// </param>
        /// <param name="name">
        /// The name of the node to retrieve.
        /// </param>
        /// <returns>
        /// Returns an double containing the value of the node.
        /// </returns>
        public static double GetDoubleNodeValue(XmlNode parentNode, string name)
        {
            // A missing, empty or unparsable node yields 0.
            return GetDoubleNodeValue(parentNode, name, 0);
        }

        /// <summary>
        /// Gets a numeric (double) value of the node matching the given name.
        /// </summary>
        /// <param name="parentNode">
        /// Reference to the node from where to fetch the node from.
        /// </param>
        /// <param name="name">
        /// The name of the node to retrieve.
        /// </param>
        /// <param name="defaultValue">
        /// Default value to use for the response.
        /// </param>
        /// <returns>
        /// Returns an double containing the value of the node.
        /// </returns>
        public static double GetDoubleNodeValue(XmlNode parentNode, string name, double defaultValue)
        {
            double dblReturn = defaultValue;

            try
            {
                string strValue = XmlOperations.GetNodeValue(parentNode, name);

                // Same invariant-culture rule as the attribute reader: '.' is the decimal point,
                // group separators and exponent notation are accepted. A value that fails to
                // parse returns the default.
                if (!Double.TryParse(strValue, System.Globalization.NumberStyles.Number | System.Globalization.NumberStyles.AllowExponent, CultureInfo.InvariantCulture.NumberFormat, out dblReturn))
                {
                    // TryParse leaves 0 in the out value when it fails, so the default is restored
                    // here.
                    dblReturn = defaultValue;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return dblReturn;
        }

        /// <summary>
        /// Creates a numeric (integer) node.
        /// </summary>
        /// <param name="parentNode">
        /// Reference to the parent node to which the node would be set.
        /// </param>
        /// <param name="name">
        /// The name of the node to create.
        /// </param>
        /// <param name="value">
        /// The new value of the node.
        /// </param>
        /// <returns>
        /// Returns an reference to the node.
        /// </returns>
        public static XmlNode SetIntNodeValue(XmlNode parentNode, string name, int value)
        {
            XmlNode attribute = null;

            try
            {
                // Goes through SetNodeValue, so the name may be a '/'-separated path whose missing
                // levels are created.
                return XmlOperations.SetNodeValue(parentNode, name, value.ToString());
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return attribute;
        }

        /// <summary>
        /// Sets the value of the node with the name given.
        /// </summary>
        /// <param name="parentNode">
        /// Reference to the parent containing the node.
        /// </param>
        /// <param name="name">
        /// The name of the element.
        /// </param>
        /// <param name="value">
        /// A value specifing the new value that should be set for the element.
        /// </param>
        /// <returns>
        /// Returns an reference to the node.
        /// </returns>
        public static XmlNode SetLongNodeValue(XmlNode parentNode, string name, long value)
        {
            XmlNode attribute = null;

            try
            {
                // Goes through SetNodeValue, so a '/'-separated path creates any missing levels.
                return XmlOperations.SetNodeValue(parentNode, name, value.ToString());
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return attribute;
        }

        /// <summary>
        /// Creates a node with a double value.
        /// </summary>
        /// <param name="parentNode">
        /// Reference to the node from where to fetch the node from.
        /// </param>
        /// <param name="name">
        /// The name of the node to retrieve.
        /// </param>
        /// <param name="value">
        /// The value of the node.
        /// </param>
        /// <returns>
        /// Returns an reference to the node.
        /// </returns>
        public static XmlNode CreateDoubleNode(XmlNode parentNode, string name, double value)
        {
            XmlNode attribute = null;

            try
            {
                // Invariant culture keeps the decimal separator as '.', matching
                // GetDoubleNodeValue.
                return XmlOperations.CreateNode(parentNode, name, value.ToString(CultureInfo.InvariantCulture.NumberFormat));
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return attribute;
        }

        /// <summary>
        /// Sets the value of the node with the name given.
        /// </summary>
        /// <param name="parentNode">
        /// Reference to the parent containing the node.
        /// </param>
        /// <param name="name">
        /// The name of the element.
        /// </param>
        /// <param name="value">
        /// A value specifing the new value that should be set for the element.
        /// </param>
        /// <returns>
        /// Returns an reference to the node.
        /// </returns>
        public static XmlNode SetDoubleNodeValue(XmlNode parentNode, string name, double value)
        {
            XmlNode attribute = null;

            try
            {
                // Invariant culture keeps the decimal separator as '.', matching
                // GetDoubleNodeValue.
                return XmlOperations.SetNodeValue(parentNode, name, value.ToString(CultureInfo.InvariantCulture.NumberFormat));
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return attribute;
        }
        #endregion

        #region Nodes (Values) (Guid)
        /// <summary>
        /// Gets a guid value for the node with the given name, if it exist.
        /// </summary>
        /// <param name="parentNode">
        /// The parent of the node to search for the element.
        /// </param>
        /// <param name="name">
        /// A string with the name of the element to be found.
        /// </param>
        /// <returns>
        /// Returns a <see cref="Guid"/> containing the value of the guid found for the node, otherwise <see cref="Guid.Empty"/> will be returned.
        /// </returns>
        public static Guid GetGuidNodeValue(XmlNode parentNode, string name)
        {
            Guid guReturn = Guid.Empty;

            try
            {
                string strValue = XmlOperations.GetNodeValue(parentNode, name);

                // The text is converted by the shared guid converter, so the accepted formats are
                // those it handles. A missing node passes an empty string.
                guReturn = strValue.ToGuid();
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return guReturn;
        }

        /// <summary>
        /// Creates a new node named <paramref name="name"/> with a guid <paramref name="value"/>.
        /// </summary>
        /// <param name="parentNode">
        /// The parent node that should contain the created node.
        /// </param>
        /// <param name="name">
        /// A string with the name that the created node should have.
        /// </param>
        /// <param name="value">
        /// A guid with the value that the node should have.
        /// </param>
        /// <returns>
        /// Returns an <see cref="XmlNode"/> reference to the created node or a null reference the node could not be created.
        /// </returns>
        public static XmlNode CreateGuidNode(XmlNode parentNode, string name, Guid value)
        {
            XmlNode myReturn = null;

            try
            {
                // The guid is written with the shared formatter, so readers must accept that same
                // format.
                return XmlOperations.CreateNode(parentNode, name, value.ToString());
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return myReturn;
        }

        /// <summary>
        /// Updates the value of the node named <paramref name="name"/> with a guid <paramref name="value"/>.
        /// </summary>
        /// <param name="parentNode">
        /// The parent node that should contain the created node.
        /// </param>
        /// <param name="name">
        /// A string with the name that the created node should have.
        /// </param>
        /// <param name="value">
        /// A guid with the value that the node should have.
        /// </param>
        /// <returns>
        /// Returns an <see cref="XmlNode"/> reference to the created node or a null reference the node could not be created.
        /// </returns>
        public static XmlNode SetGuidNodeValue(XmlNode parentNode, string name, Guid value)
        {
            XmlNode myReturn = null;

            try
            {
                // Goes through SetNodeValue, so a '/'-separated path creates any missing levels.
                return XmlOperations.SetNodeValue(parentNode, name, value.ToString());
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return myReturn;
        }

        /// <summary>
        /// Gets a guid value for the attribute with the given <paramref name="name"/>, if it exist.
        /// </summary>
        /// <param name="parentNode">
        /// The parent of the node to search for the attribute.
        /// </param>
        /// <param name="name">
        /// A string with the name of the element to be found.
        /// </param>
        /// <returns>
        /// Returns a <see cref="Guid"/> containing the value of the guid found for the node,
        /// otherwise <see cref="Guid.Empty"/> will be returned.
        /// </returns>
        public static Guid GetGuidAttributeValue(XmlNode parentNode, string name)
        {
            Guid guReturn = Guid.Empty;

            try
            {
                string strValue = XmlOperations.GetAttributeValue(parentNode, name);

                // An absent attribute passes an empty string to the converter.
                guReturn = strValue.ToGuid();
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return guReturn;
        }

        /// <summary>
        /// Creates a new attribute for the node named <paramref name="name"/> with a guid <paramref name="value"/>.
        /// </summary>
        /// <param name="parentNode">
        /// The parent node that should contain the created attribute.
        /// </param>
        /// <param name="name">
        /// A string with the name that the created node should have.
        /// </param>
        /// <param name="value">
        /// A guid with the value that the node should have.
        /// </param>
        /// <returns>
        /// Returns an <see cref="XmlNode"/> reference to the created node or a null reference the node could not be created.
        /// </returns>
        public static XmlNode CreateGuidAttribute(XmlNode parentNode, string name, Guid value)
        {
            XmlNode myReturn = null;

            try
            {
                // SetNamedItem below replaces an existing attribute of the same name, so this
                // behaves like an update when the name is already present.
                return XmlOperations.CreateAttribute(parentNode, name, value.ToString());
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return myReturn;
        }

        /// <summary>
        /// Updates the value of the node named <paramref name="name"/> with a guid <paramref name="value"/>.
        /// </summary>
        /// <param name="parentNode">
        /// The parent node that should contain the created attribute.
        /// </param>
        /// <param name="name">
        /// A string with the name that the created node should have.
        /// </param>
        /// <param name="value">
        /// A guid with the value that the node should have.
        /// </param>
        /// <returns>
        /// Returns an <see cref="XmlNode"/> reference to the attribute or a null reference the attribute could not be created.
        /// </returns>
        public static XmlNode SetGuidAttributeValue(XmlNode parentNode, string name, Guid value)
        {
            XmlNode myReturn = null;

            try
            {
                return XmlOperations.SetAttributeValue(parentNode, name, value.ToString());
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return myReturn;
        }
        #endregion

        #region Nodes (Values) (bool)
        /// <summary>
        /// Gets a bool value for the node with the given name, if it exist.
        /// </summary>
        /// <param name="parentNode">
        /// The parent of the node to search for the element.
        /// </param>
        /// <param name="name">
        /// A string with the name of the element to be found.
        /// </param>
        /// <param name="defaultValue">
        /// Name of the node to retrieve.
        /// </param>
        /// <returns>
        /// Returns a bool containing the value of the element found for the node.
        /// </returns>
        public static bool GetBoolNodeValue(XmlNode parentNode, string name, bool defaultValue)
        {
            bool blnReturn = defaultValue;

            try
            {
                string strValue = XmlOperations.GetNodeValue(parentNode, name);

                // The default is passed on, so the converter decides which text counts as true or
                // false and falls back for anything else.
                blnReturn = strValue.ToBool(defaultValue);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return blnReturn;
        }

        /// <summary>
        /// Creates a new node named <paramref name="name"/> with a bool <paramref name="value"/>.
        /// </summary>
        /// <param name="parentNode">
        /// The parent node that should contain the created node.
        /// </param>
        /// <param name="name">
        /// A string with the name that the created node should have.
        /// </param>
        /// <param name="value">
        /// A bool with the value that the node should have.
        /// </param>
        /// <returns>
        /// Returns an <see cref="XmlNode"/> reference to the created node or a null 
        /// reference the node could not be created.
        /// />.
        /// </returns>
        public static XmlNode CreateBoolNode(XmlNode parentNode, string name, bool value)
        {
            XmlNode myReturn = null;

            try
            {
                // Written with the shared true and false literals, so reading it back depends on
                // the converter accepting those literals.
                return XmlOperations.CreateNode(parentNode, name, value ? Boolean.TrueString : Boolean.FalseString);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return myReturn;
        }

        /// <summary>
        /// Updates the value of the node named <paramref name="name"/> with a bool <paramref name="value"/>.
        /// </summary>
        /// <param name="parentNode">
        /// The parent node that should contain the created node.
        /// </param>
        /// <param name="name">
        /// A string with the name that the created node should have.
        /// </param>
        /// <param name="value">
        /// A bool with the value that the node should have.
        /// </param>
        /// <returns>
        /// Returns an <see cref="XmlNode"/> reference to the created node or a null reference the node could not be created.
        /// />.
        /// </returns>
        public static XmlNode SetBoolNodeValue(XmlNode parentNode, string name, bool value)
        {
            XmlNode myReturn = null;

            try
            {
                // Uses the same literals as CreateBoolNode, so the node reads back the same
                // whether it was created or updated.
                return XmlOperations.SetNodeValue(parentNode, name, value ? Boolean.TrueString : Boolean.FalseString);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return myReturn;
        }

        /// <summary>
        /// Gets a bool value for the attribute with the given <paramref name="name"/>.
        /// </summary>
        /// <param name="parentNode">
        /// The parent of the node to search for the attribute from.
        /// </param>
        /// <param name="name">
        /// A string with the name of the element to be found.
        /// </param>
        /// <param name="defaultValue">
        /// Name of the node to retrieve.
        /// </param>
        /// <returns>
        /// Returns a bool value with the evaluated attribute.
        /// </returns>
        public static bool GetBoolAttributeValue(XmlNode parentNode, string name, bool defaultValue)
        {
            bool blnReturn = defaultValue;

            try
            {
                string strValue = XmlOperations.GetAttributeValue(parentNode, name);

                // An absent attribute passes an empty string to the converter, which returns the
                // default for text it does not recognise.
                blnReturn = strValue.ToBool(defaultValue);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return blnReturn;
        }

        /// <summary>
        /// Creates a new attribute for the node named <paramref name="name"/> with a bool <paramref name="value"/>.
        /// </summary>
        /// <param name="parentNode">
        /// The parent node that should contain the created attribute.
        /// </param>
        /// <param name="name">
        /// A string with the name that the created attribute should have.
        /// </param>
        /// <param name="value">
        /// A bool with the value that the node should have.
        /// </param>
        /// <returns>
        /// Returns an <see cref="XmlNode"/> reference to the created node or a null reference the node could not be created.
        /// />.
        /// </returns>
        public static XmlNode CreateBoolAttribute(XmlNode parentNode, string name, bool value)
        {
            XmlNode myReturn = null;

            try
            {
                // Uses the shared true and false literals so that GetBoolAttributeValue can read
                // the value back.
                return XmlOperations.CreateAttribute(parentNode, name, value ? Boolean.TrueString : Boolean.FalseString);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return myReturn;
        }

        /// <summary>
        /// Updates the value of the attribute named <paramref name="name"/> with a bool <paramref name="value"/>.
        /// </summary>
        /// <param name="parentNode">
        /// The parent node that should contain the created attribute.
        /// </param>
        /// <param name="name">
        /// A string with the name that the created attribute should have.
        /// </param>
        /// <param name="value">
        /// A bool with the value that the node should have.
        /// </param>
        /// <returns>
        /// Returns an <see cref="XmlNode"/> reference to the created node or a null reference the node could not be created.
        /// />.
        /// </returns>
        public static XmlNode SetBoolAttributeValue(XmlNode parentNode, string name, bool value)
        {
            XmlNode myReturn = null;

            try
            {
                // Uses the same literals as CreateBoolAttribute.
                return XmlOperations.SetAttributeValue(parentNode, name, value ? Boolean.TrueString : Boolean.FalseString);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return myReturn;

        }
        #endregion

        #region Nodes (Values) (DateTime)
        /// <summary>
        /// Gets a <see cref="DateTime"/> value for the node with the given name.
        /// </summary>
        /// <param name="parentNode">
        /// The parent of the node to search for the element.
        /// </param>
        /// <param name="name">
        /// A string with the name of the element to be found.
        /// </param>
        /// <returns>
        /// Returns a <see cref="DateTime"/> containing the value of the element found for the node.
        /// </returns>
        public static DateTime GetDateTimeNodeValue(XmlNode parentNode, string name)
        {
            // DateTime.MinValue is the fallback, so callers can test for it to detect a missing or
            // unreadable value.
            return GetDateTimeNodeValue(parentNode, name, DateTime.MinValue);
        }

        /// <summary>
        /// Gets a <see cref="DateTime"/> value for the node with the given name, if it exist.
        /// </summary>
        /// <param name="parentNode">
        /// The parent of the node to search for the element.
        /// </param>
        /// <param name="name">
        /// A string with the name of the element to be found.
        /// </param>
        /// <param name="defaultValue">
        /// A string with the fallback time value.
        /// </param>
        /// <returns>
        /// Returns a <see cref="DateTime"/> containing the value of the element found for the node.
        /// />.
        /// </returns>
        public static DateTime GetDateTimeNodeValue(XmlNode parentNode, string name, DateTime defaultValue)
        {
            string strValue;
            DateTime dtReturn = defaultValue;

            try
            {
                strValue = XmlOperations.GetNodeValue(parentNode, name);

                // The extension method receives the default and decides which formats parse. A
                // missing node gives an empty string.
                dtReturn = strValue.ToDate(defaultValue);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return dtReturn;
        }

        /// <summary>
        /// Creates a new node named <paramref name="name"/> with a <see cref="DateTime"/> <paramref name="value"/>.
        /// </summary>
        /// <param name="parentNode">
        /// The parent node that should contain the created node.
        /// </param>
        /// <param name="name">
        /// A string with the name that the created node should have.
        /// </param>
        /// <param name="value">
        /// A <see cref="DateTime"/> with the value that the node should have.
        /// </param>
        /// <returns>
        /// Returns an <see cref="XmlNode"/> reference to the created node or a null 
        /// reference the node could not be created.
        /// />.
        /// </returns>
        public static XmlNode CreateDateTimeNode(XmlNode parentNode, string name, DateTime value)
        {
            XmlNode myReturn = null;

            try
            {
                // Written with the shared sortable format, so the text must match what the date
                // reader parses.
                return XmlOperations.CreateNode(parentNode, name, value.ToString(TIME_FORMAT_SORTABLE));
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return myReturn;
        }

        /// <summary>
        /// Updates the value of the node named <paramref name="name"/> with a <see cref="DateTime"/> <paramref name="value"/>.
        /// </summary>
        /// <param name="parentNode">
        /// The parent node that should contain the created node.
        /// </param>
        /// <param name="name">
        /// A string with the name that the created node should have.
        /// </param>
        /// <param name="value">
        /// A <see cref="DateTime"/> with the value that the node should have.
        /// </param>
        /// <returns>
        /// Returns an <see cref="XmlNode"/> reference to the created node or a null 
        /// reference the node could not be created.
        /// </returns>
        public static XmlNode SetDateTimeNodeValue(XmlNode parentNode, string name, DateTime value)
        {
            XmlNode myReturn = null;

            try
            {
                // Same format as CreateDateTimeNode, and a '/'-separated path creates any missing
                // levels.
                return XmlOperations.SetNodeValue(parentNode, name, value.ToString(TIME_FORMAT_SORTABLE));
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return myReturn;
        }

        /// <summary>
        /// Gets a <see cref="DateTime"/> value for the attribute with the given <paramref name="name"/>.
        /// </summary>
        /// <param name="parentNode">
        /// The parent of the attribute to search for the attribute.
        /// </param>
        /// <param name="name">
        /// A string with the name of the element to be found.
        /// </param>
        /// <returns>
        /// Returns a <see cref="DateTime"/> value containing the <see cref="DateTime"/> value from the attribute.
        /// />.
        /// </returns>
        public static DateTime GetDateTimeAttributeValue(XmlNode parentNode, string name)
        {
            // DateTime.MinValue is the fallback for a missing or unreadable attribute.
            return GetDateTimeAttributeValue(parentNode, name, DateTime.MinValue);
        }

        /// <summary>
        /// Gets a <see cref="DateTime"/> value for the attribute with the given <paramref name="name"/>.
        /// </summary>
        /// <param name="parentNode">
        /// The parent of the attribute to search for the attribute.
        /// </param>
        /// <param name="name">
        /// A string with the name of the attribute to be found.
        /// </param>
        /// <param name="defaultValue">
        /// Used as the return value if the attribute could not be evaluated.
        /// </param>
        /// <returns>
        /// Returns a <see cref="DateTime"/> value containing the <see cref="DateTime"/> value from the attribute.
        /// />.
        /// </returns>
        public static DateTime GetDateTimeAttributeValue(XmlNode parentNode, string name, DateTime defaultValue)
        {
            string strValue;
            DateTime dtReturn = defaultValue;

            try
            {
                strValue = XmlOperations.GetAttributeValue(parentNode, name);

                // A missing attribute arrives as an empty string and is converted with the default
                // as fallback.
                dtReturn = strValue.ToDate(defaultValue);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return dtReturn;
        }

        /// <summary>
        /// Creates a new attribute for the node named <paramref name="name"/> with a <see cref="DateTime"/> <paramref name="value"/>.
        /// </summary>
        /// <param name="parentNode">
        /// The parent node that should contain the created attribute.
        /// </param>
        /// <param name="name">
        /// A string with the name that the created attribute should have.
        /// </param>
        /// <param name="value">
        /// A bool with the value that the attribute should have.
        /// </param>
        /// <returns>
        /// Returns an <see cref="XmlNode"/> reference to the created attribute or a null reference the attribute could not be created.
        /// />.
        /// </returns>
        public static XmlNode CreateDateTimeAttribute(XmlNode parentNode, string name, DateTime value)
        {
            XmlNode myReturn = null;

            try
            {
                // Written with the shared sortable format so that the date readers can parse it
                // back.
                return XmlOperations.CreateAttribute(parentNode, name, value.ToString(TIME_FORMAT_SORTABLE));
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return myReturn;
        }

        /// <summary>
        /// Updates the value of the attribute named <paramref name="name"/> with a <see cref="DateTime"/> <paramref name="value"/>.
        /// </summary>
        /// <param name="parentNode">
        /// The parent node that should contain the created attribute.
        /// </param>
        /// <param name="name">
        /// A string with the name of the attribute to update.
        /// </param>
        /// <param name="value">
        /// A bool with the value that the attribute should have.
        /// </param>
        /// <returns>
        /// Returns an <see cref="XmlNode"/> reference to the attribute or a null reference the attribute could not be created.
        /// />.
        /// </returns>
        public static XmlNode SetDateTimeAttributeValue(XmlNode parentNode, string name, DateTime value)
        {
            XmlNode myReturn = null;

            try
            {
                // Same format as CreateDateTimeAttribute.
                return XmlOperations.SetAttributeValue(parentNode, name, value.ToString(TIME_FORMAT_SORTABLE));
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return myReturn;
        }
        #endregion

        #region Existens
        /// <summary>
        /// Checks if the node exist.
        /// </summary>
        /// <param name="parentNode">
        /// Reference to a parent node whom if the node should be checked for.
        /// </param>
        /// <param name="xpath">
        /// The xpath to the node in a file system convention.
        /// </param>
        /// <returns>
        /// Returns true if the node could be resolved from the parent node and the xpath, otherwise false is returned.
        /// </returns>
        public static bool NodeExist(XmlNode parentNode, string xpath)
        {
            XmlNode node = null;
            bool blnReturn = false;

            try
            {
                if (parentNode != null)
                {
                    // An invalid xpath throws, is traced, and gives false, the same as a missing
                    // node.
                    node = parentNode.SelectSingleNode(xpath);

                    if (node != null)
                    {
                        blnReturn = true;
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return blnReturn;
        }

        /// <summary>
        /// Checks if the attriobute exist.
        /// </summary>
        /// <param name="parentNode">
        /// Reference to a parent node whom if the node should be checked for.
        /// </param>
        /// <param name="name">
        /// The name of the attribute to evaluate for.
        /// </param>
        /// <returns>
        /// Returns true if the attribute could be resolved from the name given.
        /// </returns>
        public static bool AttributeExist(XmlNode parentNode, string name)
        {
            XmlAttribute attribute = null;
            bool blnReturn = false;

            try
            {
                if (parentNode != null)
                {
                    // Get a reference to the attribute.
                    attribute = parentNode.Attributes.GetNamedItem(name) as XmlAttribute;

                    // Verify the reference is not a null-reference.
                    if (attribute != null)
                    {
                        blnReturn = true;
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return blnReturn;
        }
        #endregion
        #endregion
    }
}
