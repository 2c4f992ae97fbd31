/*
 * Reads, builds, queries and edits XmlDocument trees for the rest of the program, and swallows
 * most failures so callers get null, false or a default value instead of an exception. The string
 * and file loaders share one private document factory. When parsing fails with an XmlException,
 * they pass the reported line and position to a repair routine. That routine escapes the offending
 * character and parses again, moving from error to error until parsing succeeds or stops making
 * progress. The node and attribute helpers form typed Get/Create/Set families on top of a few
 * string primitives (GetNodeValue, CreateNode, SetNodeValue, GetAttributeValue, CreateAttribute,
 * SetAttributeValue). They store numbers, enums, GUIDs, booleans and dates as text and parse them
 * back with fallbacks.
 */
namespace GalvoMex
{
    using System;
    using System.Xml;

    public static partial class XmlOperations
    {
        // Methods.
        private static XmlDocument CreateDocument(bool preserveWhitespace)
        {
            // Builds the empty XmlDocument that every loader in this file fills. XmlResolver is
            // set to null so loading does not fetch external resources, and PreserveWhitespace
            // decides whether whitespace-only text nodes survive a load. Failures go to
            // ExceptionHandler.HandleException, and the method then returns whatever was assigned,
            // which is null if the constructor itself failed.
            var document = (XmlDocument)null;

            try
            {
                document = new XmlDocument();
                document.XmlResolver = null;
                document.PreserveWhitespace = preserveWhitespace;
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return document;
        }
        /// <summary>
        /// Parses the text with whitespace-only nodes dropped.
        /// </summary>
        public static XmlDocument CreateDocument(string xml)
        {
            return XmlOperations.CreateDocument(xml, false);
        }
        /// <summary>
        /// Parses the text with whitespace-only nodes dropped, then applies the given encoding.
        /// </summary>
        public static XmlDocument CreateDocument(string xml, XmlEncodingType encodingType)
        {
            return XmlOperations.CreateDocument(xml, encodingType, false);
        }
        /// <summary>
        /// Returns null for null, empty or whitespace-only text without trying to parse it. When
        /// parsing fails with an XmlException, the reported line and position go to the repair
        /// path, which may still return a document. Any other failure returns null.
        /// </summary>
        public static XmlDocument CreateDocument(string xml, bool preserveWhitespace)
        {
            var document = (XmlDocument)null;

            try
            {
                if (string.IsNullOrWhiteSpace(xml) == false)
                {
                    // If the factory returned null, the next call throws NullReferenceException,
                    // and the general catch below turns that into a null result.
                    document = XmlOperations.CreateDocument(preserveWhitespace);
                    document.LoadXml(xml);
                }
            }
            catch (XmlException exception)
            {
                // XmlException.LineNumber and LinePosition are 1-based. The repair path treats
                // zero or less as an unknown position and gives up.
                document = XmlOperations.FixAndCreateDocument(xml, preserveWhitespace, exception.LineNumber, exception.LinePosition);
            }
            catch (Exception)
            {
                document = null;
            }

            return document;
        }
        public static XmlDocument CreateDocument(string xml, XmlEncodingType encodingType, bool preserveWhitespace)
        {
            // Loading and any repair happen first. SetEncoding runs only when a document came
            // back, and a null result passes through unchanged.
            var document = XmlOperations.CreateDocument(xml, preserveWhitespace);

            if (document != null)
            {
                XmlOperations.SetEncoding(document, encodingType);
            }

            return document;
        }
        public static XmlDocument CreateDocumentFromFile(string filePath)
        {
            return XmlOperations.CreateDocumentFromFile(filePath, false);
        }
        /// <summary>
        /// A missing file gives null without an exception. On an XmlException the file is read
        /// again as lines and repaired in memory, and the file on disk is not rewritten.
        /// </summary>
        public static XmlDocument CreateDocumentFromFile(string filePath, bool preserveWhitespace)
        {
            var document = (XmlDocument)null;

            try
            {
                if (FileOperations.FileExists(filePath))
                {
                    document = XmlOperations.CreateDocument(preserveWhitespace);
                    // Load is called on the factory result without a null check. A null there
                    // throws NullReferenceException, which the general catch turns into null.
                    document.Load(filePath);
                }
            }
            catch (XmlException exception)
            {
                document = XmlOperations.FixAndCreateDocumentFromFile(filePath, preserveWhitespace, exception.LineNumber, exception.LinePosition);
            }
            catch (Exception)
            {
                document = null;
            }

            return document;
        }
        /// <summary>
        /// Both guards exist because XmlException reports zero when it has no position. The lines
        /// are indexed with these values minus one, so each must be at least 1.
        /// </summary>
        private static XmlDocument FixAndCreateDocument(string xml, bool preserveWhitespace, int lineNumber, int linePosition)
        {
            var document = (XmlDocument)null;

            if (lineNumber <= 0)
            {
                return null;
            }
            if (linePosition <= 0)
            {
                return null;
            }

            try
            {
                // Index N-1 of this array lines up with error line N when the text uses
                // Environment.NewLine. The repair routine rejoins the lines with the same
                // separator.
                var lines = xml.Split(new[] { Environment.NewLine }, StringSplitOptions.None);

                document = XmlOperations.FixAndCreateDocument(lines, preserveWhitespace, lineNumber, linePosition);
            }
            catch (Exception)
            {
                document = null;
            }

            return document;
        }
        /// <summary>
        /// The same guards as the string variant: an unknown error position gives up at once.
        /// </summary>
        private static XmlDocument FixAndCreateDocumentFromFile(string filePath, bool preserveWhitespace, int lineNumber, int linePosition)
        {
            var document = (XmlDocument)null;

            if (lineNumber <= 0)
            {
                return null;
            }
            if (linePosition <= 0)
            {
                return null;
            }

            try
            {
                if (FileOperations.FileExists(filePath))
                {
                    // ReadAllLines yields a fresh array. The repair routine edits that array in
                    // place, and the file stays as it was.
                    var lines = System.IO.File.ReadAllLines(filePath);

                    document = XmlOperations.FixAndCreateDocument(lines, preserveWhitespace, lineNumber, linePosition);
                }
            }
            catch (Exception)
            {
                document = null;
            }

            return document;
        }
        /// <summary>
        /// Repairs a document one character at a time. It takes the character at the reported
        /// 1-based line and position, replaces it with its escaped form and parses the joined lines
        /// again. If the new parse fails at a different position, the loop repeats there, so
        /// several stray characters can be fixed in turn. If it fails at the same position again,
        /// the repair is abandoned and null comes back. xmlLines is changed in place, and the
        /// changes carry over between passes.
        /// </summary>
        private static XmlDocument FixAndCreateDocument(string[] xmlLines, bool preserveWhitespace, int lineNumber, int linePosition)
        {
            var value = (string)null;
            var ch = (char)0;
            var xmlText = (XmlText)null;
            var escaped = (string)null;
            var document = (XmlDocument)null;

            try
            {
                bool repeat;

                do
                {
                    // Only a parse error at a new position sets repeat again. Every other outcome
                    // leaves the loop after this pass.
                    repeat = false;

                    try
                    {
                        // The guards are repeated inside the loop because lineNumber and
                        // linePosition are replaced by the values from each new XmlException.
                        if (lineNumber <= 0)
                        {
                            return null;
                        }
                        if (linePosition <= 0)
                        {
                            return null;
                        }
                        if (xmlLines.Length < lineNumber || xmlLines[lineNumber - 1].Length < linePosition)
                        {
                            return null;
                        }

                        ch = xmlLines[lineNumber - 1][linePosition - 1];

                        value = ch.ToString();

                        // Writing the character as a text node and reading back OuterXml gives its
                        // escaped form. For example, '&' gives "&amp;" and '<' gives "&lt;". Any
                        // character the writer leaves as it is comes back unchanged.
                        xmlText = new XmlDocument().CreateTextNode(value);
                        escaped = xmlText.OuterXml;

                        // Each attempted repair is traced as a warning, including one that is
                        // abandoned right after.
                        ELROVANDiagnostics.TraceWarning("Fixing XML character {0} as {1}", value, escaped);

                        // When escaping leaves the character unchanged, splicing it back would not
                        // alter the text and the same error would come back. The method gives up
                        // instead. Example: 'x' escapes to "x".
                        if (escaped == value)
                        {
                            return null;
                        }

                        // A fresh document is made on each pass, so nothing from a failed LoadXml
                        // carries into the next attempt.
                        document = XmlOperations.CreateDocument(preserveWhitespace);
                        // Splices the escaped text in place of the single character. Example: with
                        // "<v>1 & 2</v>" and an error at position 6, prefix "<v>1 " plus "&amp;"
                        // plus suffix " 2</v>" gives "<v>1 &amp; 2</v>".
                        xmlLines[lineNumber - 1] = string.Format("{0}{1}{2}", xmlLines[lineNumber - 1].Substring(0, linePosition - 1), escaped, xmlLines[lineNumber - 1].Substring(linePosition));

                        // The lines are rejoined with Environment.NewLine, so the line numbers of
                        // a new XmlException still index xmlLines directly on the next pass.
                        document.LoadXml(string.Join(Environment.NewLine, xmlLines));
                    }
                    catch (XmlException exception)
                    {
                        // A different position is a new error to try on the next pass. The same
                        // position means the escape did not get past it.
                        if (exception.LineNumber != lineNumber || exception.LinePosition != linePosition)
                        {
                            lineNumber = exception.LineNumber;
                            linePosition = exception.LinePosition;

                            repeat = true;
                        }
                        else
                        {
                            // The document was created before LoadXml failed, so it is cleared
                            // here rather than returned half-loaded.
                            document = null;
                        }
                    }
                }
                while (repeat == true);
            }
            catch (Exception)
            {
                // Failures other than XML parse errors end the repair with a null result.
                document = null;
            }

            return document;
        }
        public static XmlDocument CreateDocumentFromStream(System.IO.Stream inStream)
        {
            return XmlOperations.CreateDocumentFromStream(inStream, false);
        }
        /// <summary>
        /// Unlike the string and file loaders, this one has no repair step. Every failure,
        /// XmlException included, returns null.
        /// </summary>
        public static XmlDocument CreateDocumentFromStream(System.IO.Stream inStream, bool preserveWhitespace)
        {
            var document = (XmlDocument)null;

            try
            {
                document = XmlOperations.CreateDocument(preserveWhitespace);
                document.Load(inStream);
            }
            catch (Exception)
            {
                document = null;
            }

            return document;
        }
        /// <summary>
        /// Extension method that parses the text and then applies the encoding. Unlike
        /// CreateDocument, it catches nothing, so parse errors reach the caller. The inner call
        /// binds to XmlDocument's own one-argument LoadXml, not back to this three-argument
        /// extension.
        /// </summary>
        public static void LoadXml(this XmlDocument document, string xml, XmlEncodingType encodingType)
        {
            document.LoadXml(xml);
            XmlOperations.SetEncoding(document, encodingType);
        }
        /// <summary>
        /// Turns any Save failure into a false result and a traced warning with the path and
        /// message, instead of an exception. A null document also ends up here and gives false.
        /// </summary>
        public static bool TrySave(this XmlDocument document, string path)
        {
            var saveSucceeded = false;

            try
            {
                document.Save(path);
                saveSucceeded = true;
            }
            catch (Exception exception)
            {
                ELROVANDiagnostics.TraceWarning("Unable to save XML document {0} ({1})", path, exception.Message);
            }

            return saveSucceeded;
        }
        /// <summary>
        /// Maps each XmlEncodingType member to the encoding name text used in an XML declaration.
        /// </summary>
        private static string XmlEncodingTypeToString(XmlEncodingType encodingType)
        {
            switch (encodingType)
            {
                case XmlEncodingType.UTF_8: return "UTF-8";
                case XmlEncodingType.UTF_16: return "UTF-16";
                case XmlEncodingType.ISO_10646_UCS_2: return "ISO-10646-UCS-2";
                case XmlEncodingType.ISO_10646_UCS_4: return "ISO-10646-UCS-4";
                case XmlEncodingType.ISO_8859_1: return "ISO-8859-1";
                case XmlEncodingType.ISO_8859_2: return "ISO-8859-2";
                case XmlEncodingType.ISO_8859_3: return "ISO-8859-3";
                case XmlEncodingType.ISO_8859_4: return "ISO-8859-4";
                case XmlEncodingType.ISO_8859_5: return "ISO-8859-5";
                case XmlEncodingType.ISO_8859_6: return "ISO-8859-6";
                case XmlEncodingType.ISO_8859_7: return "ISO-8859-7";
                case XmlEncodingType.ISO_8859_8: return "ISO-8859-8";
                case XmlEncodingType.ISO_8859_9: return "ISO-8859-9";
                case XmlEncodingType.ISO_2022_JP: return "ISO-2022-JP";
                case XmlEncodingType.Shift_JIS: return "Shift_JIS";
                case XmlEncodingType.EUC_JP: return "EUC-JP";
            }

            // Reached for any value with no case above, including numeric values cast to
            // XmlEncodingType that name no member.
            throw new ArgumentOutOfRangeException("encodingType");
        }
        /// <summary>
        /// xpath is evaluated relative to parentNode, and only the first match is used. InnerText
        /// joins the text of all descendants: selecting "a" in
        /// &lt;r&gt;&lt;a&gt;&lt;b&gt;1&lt;/b&gt;&lt;c&gt;2&lt;/c&gt;&lt;/a&gt;&lt;/r&gt; gives
        /// "12". defaultValue is returned for a null parent, for no match, and after a handled
        /// exception.
        /// </summary>
        public static string GetNodeValue(XmlNode parentNode, string xpath, string defaultValue)
        {
            var node = (XmlNode)null;

            var value = defaultValue;

            try
            {
                if (parentNode != null)
                {
                    node = parentNode.SelectSingleNode(xpath);

                    if (node != null)
                    {
                        value = node.InnerText;
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return value;
        }
        /// <summary>
        /// With an empty-string default, a missing node reads as "". The typed getters below then
        /// fall back to their own defaults when parsing that text fails.
        /// </summary>
        public static string GetNodeValue(XmlNode parentNode, string name)
        {
            return XmlOperations.GetNodeValue(parentNode, name, string.Empty);
        }
        /// <summary>
        /// Always appends a new child element, even when one with the same name already exists; use
        /// SetNodeValue to update an existing node. Setting InnerText replaces any children with a
        /// single text node.
        /// </summary>
        public static XmlNode CreateNode(XmlNode parentNode, string name, string value)
        {
            var node = (XmlNode)null;

            try
            {
                node = XmlOperations.CreateNode(parentNode, name);

                if (node != null)
                {
                    node.InnerText = value;
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }
        /// <summary>
        /// parentNode must have an owner document to create the element. For an XmlDocument passed
        /// as the parent, OwnerDocument is null, so the call fails, reaches the handler and returns
        /// null. The new element becomes the last child.
        /// </summary>
        public static XmlNode CreateNode(XmlNode parentNode, string name)
        {
            var node = (XmlNode)null;

            try
            {
                if (parentNode != null)
                {
                    node = parentNode.OwnerDocument.CreateElement(name);
                    parentNode.AppendChild(node);
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }
        /// <summary>
        /// Walks a slash-separated path below parentNode. Each segment is looked up under the
        /// current node and created as a child element when missing; then the last node's text is
        /// set. Example: "Display/Width" on an empty &lt;Settings/&gt; creates
        /// &lt;Display&gt;&lt;Width/&gt;&lt;/Display&gt; and sets the text of Width. Returns the
        /// deepest node.
        /// </summary>
        public static XmlNode SetNodeValue(XmlNode parentNode, string name, string value)
        {
            var node = (XmlNode)null;
            var nodeNames = (string[])null;

            try
            {
                if (parentNode != null)
                {
                    // Each segment serves both as an XPath query and, when missing, as the new
                    // element's name. Segments therefore need to be plain element names.
                    nodeNames = name.Split('/');

                    var parent = parentNode;
                    var nodeName = (string)null;

                    for (var index = 0; index < nodeNames.Length; index++)
                    {
                        nodeName = nodeNames[index];

                        node = parent.SelectSingleNode(nodeName);

                        if (node == null)
                        {
                            node = XmlOperations.CreateNode(parent, nodeName);
                        }

                        // The next segment is searched under the node just found or created, so
                        // the path is resolved one level at a time.
                        parent = node;
                    }

                    // The value is written only to the final segment's node. Intermediate nodes
                    // that were created stay empty.
                    if (node != null)
                    {
                        node.InnerText = value;
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }
        /// <summary>
        /// Removes only the first match. RemoveChild accepts only a direct child of parentNode, so
        /// a match deeper down throws, reaches the handler and gives false. The result is true
        /// whenever parentNode is non-null and no exception occurs, including when nothing matched.
        /// </summary>
        public static bool RemoveNode(XmlNode parentNode, string name)
        {
            var node = (XmlNode)null;
            var result = false;

            try
            {
                if (parentNode != null)
                {
                    node = parentNode.SelectSingleNode(name);

                    if (node != null)
                    {
                        parentNode.RemoveChild(node);
                    }

                    result = true;
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return result;
        }
        /// <summary>
        /// Returns the named attribute's text, or an empty string when parentNode is null, the
        /// attribute is missing, or an exception was handled. Attributes is null for non-element
        /// nodes such as text nodes, so such a call ends in the handler.
        /// </summary>
        public static string GetAttributeValue(XmlNode parentNode, string name)
        {
            var attribute = (XmlAttribute)null;

            var value = string.Empty;

            try
            {
                if (parentNode != null)
                {
                    attribute = parentNode.Attributes.GetNamedItem(name) as XmlAttribute;

                    if (attribute != null)
                    {
                        value = attribute.InnerText;
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return value;
        }
        /// <summary>
        /// XmlAttributeCollection.Append replaces an attribute of the same name if one exists, so
        /// this also overwrites, and the attribute moves to the end of the list. Like CreateNode,
        /// it needs a parent with an owner document.
        /// </summary>
        public static XmlAttribute CreateAttribute(XmlNode parentNode, string name, string value)
        {
            var attribute = (XmlAttribute)null;

            try
            {
                if (parentNode != null)
                {
                    attribute = parentNode.OwnerDocument.CreateAttribute(name);
                    attribute.InnerText = value;
                    parentNode.Attributes.Append(attribute);
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return attribute;
        }
        /// <summary>
        /// Creates the attribute with an empty value through the three-argument overload.
        /// </summary>
        public static XmlAttribute CreateAttribute(XmlNode parentNode, string name)
        {
            var attribute = (XmlAttribute)null;

            try
            {
                attribute = XmlOperations.CreateAttribute(parentNode, name, string.Empty);
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return attribute;
        }
        /// <summary>
        /// An existing attribute is updated in place and keeps its position. A missing one is
        /// created with the value.
        /// </summary>
        public static XmlAttribute SetAttributeValue(XmlNode parentNode, string name, string value)
        {
            var attribute = (XmlAttribute)null;

            try
            {
                if (parentNode != null)
                {
                    attribute = parentNode.Attributes.GetNamedItem(name) as XmlAttribute;

                    if (attribute == null)
                    {
                        attribute = XmlOperations.CreateAttribute(parentNode, name, value);
                    }
                    else
                    {
                        attribute.InnerText = value;
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return attribute;
        }
        /// <summary>
        /// Returns true when parentNode is non-null and no exception occurs, whether or not the
        /// attribute was present.
        /// </summary>
        public static bool RemoveAttribute(XmlNode parentNode, string name)
        {
            var attribute = (XmlAttribute)null;
            var result = false;

            try
            {
                if (parentNode != null)
                {
                    attribute = parentNode.Attributes.GetNamedItem(name) as XmlAttribute;

                    if (attribute != null)
                    {
                        parentNode.Attributes.Remove(attribute);
                    }

                    result = true;
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return result;
        }
        /// <summary>
        /// Uses 0 when the attribute is missing or not an integer.
        /// </summary>
        public static int GetIntAttributeValue(XmlNode parentNode, string name)
        {
            return XmlOperations.GetIntAttributeValue(parentNode, name, 0);
        }
        /// <summary>
        /// int.TryParse follows the current culture.
        /// </summary>
        public static int GetIntAttributeValue(XmlNode parentNode, string name, int defaultValue)
        {
            var value = defaultValue;

            try
            {
                var valueString = XmlOperations.GetAttributeValue(parentNode, name);

                // TryParse writes 0 into value when it fails, so the default has to be restored.
                // Example: "abc" with default 5 returns 5, not 0.
                if (int.TryParse(valueString, out value) == false)
                {
                    value = defaultValue;
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return value;
        }
        /// <summary>
        /// value.ToString() uses the current culture, matching int.TryParse in the getter. The
        /// local node is returned only when an exception was handled.
        /// </summary>
        public static XmlNode CreateIntAttribute(XmlNode parentNode, string name, int value)
        {
            var node = (XmlNode)null;

            try
            {
                return XmlOperations.CreateAttribute(parentNode, name, value.ToString());
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }
        /// <summary>
        /// Same as CreateIntAttribute, but an existing attribute is updated instead of replaced.
        /// </summary>
        public static XmlNode SetIntAttributeValue(XmlNode parentNode, string name, int value)
        {
            var node = (XmlNode)null;

            try
            {
                return XmlOperations.SetAttributeValue(parentNode, name, value.ToString());
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }
        public static long GetLongAttributeValue(XmlNode parentNode, string name)
        {
            return XmlOperations.GetLongAttributeValue(parentNode, name, 0L);
        }
        /// <summary>
        /// Same pattern as the int getter, with the long range: "3000000000" parses here but falls
        /// back to the default in the int getter.
        /// </summary>
        public static long GetLongAttributeValue(XmlNode parentNode, string name, long defaultValue)
        {
            var value = defaultValue;

            try
            {
                var valueString = XmlOperations.GetAttributeValue(parentNode, name);

                if (long.TryParse(valueString, out value) == false)
                {
                    value = defaultValue;
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return value;
        }
        /// <summary>
        /// Writes the value with the current culture, which the long getter reads back.
        /// </summary>
        public static XmlNode CreateLongAttribute(XmlNode parentNode, string name, long value)
        {
            var node = (XmlNode)null;

            try
            {
                return XmlOperations.CreateAttribute(parentNode, name, value.ToString());
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }
        /// <summary>
        /// Updates an existing attribute or creates it, with the same formatting as
        /// CreateLongAttribute.
        /// </summary>
        public static XmlNode SetLongAttributeValue(XmlNode parentNode, string name, long value)
        {
            var node = (XmlNode)null;

            try
            {
                return XmlOperations.SetAttributeValue(parentNode, name, value.ToString());
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }
        public static double GetDoubleAttributeValue(XmlNode parentNode, string name)
        {
            return XmlOperations.GetDoubleAttributeValue(parentNode, name, 0.0);
        }
        /// <summary>
        /// Parses with invariant culture and NumberStyles.Float, so the result does not depend on
        /// the machine's locale. "1.5" gives 1.5 and "2e3" gives 2000. "1,5" fails because
        /// thousands separators are not allowed, so the default comes back.
        /// </summary>
        public static double GetDoubleAttributeValue(XmlNode parentNode, string name, double defaultValue)
        {
            var value = defaultValue;

            try
            {
                var valueString = XmlOperations.GetAttributeValue(parentNode, name);

                if (double.TryParse(valueString, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out value) == false)
                {
                    value = defaultValue;
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return value;
        }
        /// <summary>
        /// Writes with invariant formatting, so the double getters read the value back on any
        /// locale.
        /// </summary>
        public static XmlNode CreateDoubleAttribute(XmlNode parentNode, string name, double value)
        {
            var node = (XmlNode)null;

            try
            {
                return XmlOperations.CreateAttribute(parentNode, name, value.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }
        /// <summary>
        /// Uses the same invariant formatting as CreateDoubleAttribute.
        /// </summary>
        public static XmlNode SetDoubleAttributeValue(XmlNode parentNode, string name, double value)
        {
            var node = (XmlNode)null;

            try
            {
                return XmlOperations.SetAttributeValue(parentNode, name, value.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }
        /// <summary>
        /// The enum check sits outside the try, so a non-enum T throws ArgumentException to the
        /// caller. Enum values are stored as integers: text that is empty or not an integer keeps
        /// defaultValue. Otherwise the number goes to ToAnEnum with the same default.
        /// </summary>
        public static T GetEnumAttributeValue<T>(XmlNode parentNode, string name, T defaultValue) where T : struct
        {
            if (typeof(T).IsEnum == false)
            {
                throw new ArgumentException("Type parameter must be an enum.");
            }

            var value = defaultValue;

            try
            {
                var valueString = XmlOperations.GetAttributeValue(parentNode, name);

                if (string.IsNullOrEmpty(valueString) == false && int.TryParse(valueString, out var valueInt) == true)
                {
                    value = valueInt.ToAnEnum<T>(defaultValue);
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return value;
        }
        /// <summary>
        /// Convert.ToInt32 turns the enum into its underlying number. An enum value outside the int
        /// range throws OverflowException, which reaches the handler and gives null.
        /// </summary>
        public static XmlNode CreateEnumAttribute<T>(XmlNode parentNode, string name, T value) where T : struct
        {
            if (typeof(T).IsEnum == false)
            {
                throw new ArgumentException("Type parameter must be an enum.");
            }

            var node = (XmlNode)null;

            try
            {
                node = XmlOperations.CreateIntAttribute(parentNode, name, Convert.ToInt32(value));
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }
        /// <summary>
        /// Same as CreateEnumAttribute, but an existing attribute is updated instead of replaced.
        /// </summary>
        public static XmlNode SetEnumAttributeValue<T>(XmlNode parentNode, string name, T value) where T : struct
        {
            if (typeof(T).IsEnum == false)
            {
                throw new ArgumentException("Type parameter must be an enum.");
            }

            var node = (XmlNode)null;

            try
            {
                node = XmlOperations.SetIntAttributeValue(parentNode, name, Convert.ToInt32(value));
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }
        /// <summary>
        /// No try here. Failures inside CreateIntNode are handled there, and the created node is
        /// not returned.
        /// </summary>
        public static void CreateEnumNode<T>(XmlNode parentNode, string name, T value) where T : struct
        {
            if (typeof(T).IsEnum == false)
            {
                throw new ArgumentException("Type parameter must be an enum.");
            }

            XmlOperations.CreateIntNode(parentNode, name, Convert.ToInt32(value));
        }
        /// <summary>
        /// Goes through SetIntNodeValue, so name is resolved as a slash path and a missing node is
        /// created.
        /// </summary>
        public static void SetEnumNodeValue<T>(XmlNode parentNode, string name, T value) where T : struct
        {
            if (typeof(T).IsEnum == false)
            {
                throw new ArgumentException("Type parameter must be an enum.");
            }

            XmlOperations.SetIntNodeValue(parentNode, name, Convert.ToInt32(value));
        }
        /// <summary>
        /// Reads the node's text as an integer and maps it to T, with the same fallbacks as
        /// GetEnumAttributeValue.
        /// </summary>
        public static T GetEnumNodeValue<T>(XmlNode parentNode, string name, T defaultValue) where T : struct
        {
            if (typeof(T).IsEnum == false)
            {
                throw new ArgumentException("Type parameter must be an enum.");
            }

            var value = defaultValue;

            try
            {
                var valueString = XmlOperations.GetNodeValue(parentNode, name);

                if (string.IsNullOrEmpty(valueString) == false && int.TryParse(valueString, out var valueInt) == true)
                {
                    value = valueInt.ToAnEnum<T>(defaultValue);
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return value;
        }
        /// <summary>
        /// Unlike the other enum helpers, this one reads the text form of the value and has no
        /// IsEnum check. The conversion, with its true flag and default, is left entirely to
        /// ToEnum.
        /// </summary>
        public static T GetEnumNodeValueFromStringNode<T>(XmlNode parentNode, string name, T defaultValue) where T : struct
        {
            var value = defaultValue;

            try
            {
                var valueString = XmlOperations.GetNodeValue(parentNode, name);

                value = valueString.ToEnum<T>(true, defaultValue);
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return value;
        }
        public static int GetIntNodeValue(XmlNode parentNode, string name)
        {
            return XmlOperations.GetIntNodeValue(parentNode, name, 0);
        }
        /// <summary>
        /// The restore after TryParse is needed for the same reason as in GetIntAttributeValue: a
        /// failed parse leaves 0 in value.
        /// </summary>
        public static int GetIntNodeValue(XmlNode parentNode, string name, int defaultValue)
        {
            var value = defaultValue;

            try
            {
                var valueString = XmlOperations.GetNodeValue(parentNode, name);

                if (int.TryParse(valueString, out value) == false)
                {
                    value = defaultValue;
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return value;
        }
        /// <summary>
        /// Appends a new element every time, through CreateNode.
        /// </summary>
        public static XmlNode CreateIntNode(XmlNode parentNode, string name, int value)
        {
            var node = (XmlNode)null;

            try
            {
                return XmlOperations.CreateNode(parentNode, name, value.ToString());
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }
        public static long GetLongNodeValue(XmlNode parentNode, string name)
        {
            return XmlOperations.GetLongNodeValue(parentNode, name, 0L);
        }
        /// <summary>
        /// Parses long text with the same fallback rules as GetIntNodeValue.
        /// </summary>
        public static long GetLongNodeValue(XmlNode parentNode, string name, long defaultValue)
        {
            var value = defaultValue;

            try
            {
                var valueString = XmlOperations.GetNodeValue(parentNode, name);

                if (long.TryParse(valueString, out value) == false)
                {
                    value = defaultValue;
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return value;
        }
        /// <summary>
        /// Appends a new element holding the value formatted with the current culture.
        /// </summary>
        public static XmlNode CreateLongNode(XmlNode parentNode, string name, long value)
        {
            var node = (XmlNode)null;

            try
            {
                return XmlOperations.CreateNode(parentNode, name, value.ToString());
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }
        public static double GetDoubleNodeValue(XmlNode parentNode, string name)
        {
            return XmlOperations.GetDoubleNodeValue(parentNode, name, 0.0);
        }
        /// <summary>
        /// Uses the same invariant parsing rules as GetDoubleAttributeValue.
        /// </summary>
        public static double GetDoubleNodeValue(XmlNode parentNode, string name, double defaultValue)
        {
            var value = defaultValue;

            try
            {
                var valueString = XmlOperations.GetNodeValue(parentNode, name);

                if (double.TryParse(valueString, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out value) == false)
                {
                    value = defaultValue;
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return value;
        }
        /// <summary>
        /// The Set*NodeValue helpers go through SetNodeValue, so "A/B" finds or creates A and then
        /// B. The Create*Node helpers go through CreateNode, which treats name as one element name
        /// and always appends.
        /// </summary>
        public static XmlNode SetIntNodeValue(XmlNode parentNode, string name, int value)
        {
            var node = (XmlNode)null;

            try
            {
                return XmlOperations.SetNodeValue(parentNode, name, value.ToString());
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }
        public static XmlNode SetLongNodeValue(XmlNode parentNode, string name, long value)
        {
            var node = (XmlNode)null;

            try
            {
                return XmlOperations.SetNodeValue(parentNode, name, value.ToString());
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }
        /// <summary>
        /// Uses invariant formatting, so GetDoubleNodeValue reads the value back on any locale.
        /// </summary>
        public static XmlNode CreateDoubleNode(XmlNode parentNode, string name, double value)
        {
            var node = (XmlNode)null;

            try
            {
                return XmlOperations.CreateNode(parentNode, name, value.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }
        public static XmlNode SetDoubleNodeValue(XmlNode parentNode, string name, double value)
        {
            var node = (XmlNode)null;

            try
            {
                return XmlOperations.SetNodeValue(parentNode, name, value.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }
        /// <summary>
        /// Guid.Empty is returned only after a handled exception. Otherwise the result is whatever
        /// ToGuid yields for the text, including the empty text of a missing node.
        /// </summary>
        public static Guid GetGuidNodeValue(XmlNode parentNode, string name)
        {
            var guid = Guid.Empty;

            try
            {
                var valueString = XmlOperations.GetNodeValue(parentNode, name);

                guid = valueString.ToGuid();
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return guid;
        }
        /// <summary>
        /// Writes the GUID with ToELROVANString, and the GUID getters read it back through ToGuid.
        /// </summary>
        public static XmlNode CreateGuidNode(XmlNode parentNode, string name, Guid value)
        {
            var node = (XmlNode)null;

            try
            {
                return XmlOperations.CreateNode(parentNode, name, value.ToELROVANString());
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }
        public static XmlNode SetGuidNodeValue(XmlNode parentNode, string name, Guid value)
        {
            var node = (XmlNode)null;

            try
            {
                return XmlOperations.SetNodeValue(parentNode, name, value.ToELROVANString());
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }
        /// <summary>
        /// Same as GetGuidNodeValue, but for an attribute: a missing attribute yields empty text
        /// for ToGuid.
        /// </summary>
        public static Guid GetGuidAttributeValue(XmlNode parentNode, string name)
        {
            var guid = Guid.Empty;

            try
            {
                var valueString = XmlOperations.GetAttributeValue(parentNode, name);

                guid = valueString.ToGuid();
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return guid;
        }
        public static XmlNode CreateGuidAttribute(XmlNode parentNode, string name, Guid value)
        {
            var node = (XmlNode)null;

            try
            {
                return XmlOperations.CreateAttribute(parentNode, name, value.ToELROVANString());
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }
        public static XmlNode SetGuidAttributeValue(XmlNode parentNode, string name, Guid value)
        {
            var node = (XmlNode)null;

            try
            {
                return XmlOperations.SetAttributeValue(parentNode, name, value.ToELROVANString());
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }
        /// <summary>
        /// Discards the representation that was found and returns only the value.
        /// </summary>
        public static bool GetBoolNodeValue(XmlNode parentNode, string name, bool defaultValue)
        {
            var booleanStringRepresentation = ExtensionMethods.BooleanStringRepresentation.YesNo;

            return XmlOperations.GetBoolNodeValue(parentNode, name, defaultValue, out booleanStringRepresentation);
        }
        /// <summary>
        /// The out parameter reports which textual form was found, so a caller can write the value
        /// back in the same form. It is set to YesNo before the try, so it has a value even if
        /// reading or conversion throws.
        /// </summary>
        public static bool GetBoolNodeValue(XmlNode parentNode, string name, bool defaultValue, out ExtensionMethods.BooleanStringRepresentation booleanStringRepresentation)
        {
            var value = defaultValue;

            booleanStringRepresentation = ExtensionMethods.BooleanStringRepresentation.YesNo;

            try
            {
                var valueString = XmlOperations.GetNodeValue(parentNode, name);

                value = valueString.ToBool(defaultValue, out booleanStringRepresentation);
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return value;
        }
        public static XmlNode CreateBoolNode(XmlNode parentNode, string name, bool value)
        {
            return XmlOperations.CreateBoolNode(parentNode, name, value, ExtensionMethods.BooleanStringRepresentation.YesNo);
        }
        /// <summary>
        /// The representation chooses the text written through ToBoolString, which ToBool in the
        /// getters can read back.
        /// </summary>
        public static XmlNode CreateBoolNode(XmlNode parentNode, string name, bool value, ExtensionMethods.BooleanStringRepresentation booleanStringRepresentation)
        {
            var node = (XmlNode)null;

            try
            {
                return XmlOperations.CreateNode(parentNode, name, value.ToBoolString(booleanStringRepresentation));
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }
        public static XmlNode SetBoolNodeValue(XmlNode parentNode, string name, bool value)
        {
            return XmlOperations.SetBoolNodeValue(parentNode, name, value, ExtensionMethods.BooleanStringRepresentation.YesNo);
        }
        /// <summary>
        /// Find-or-create counterpart of CreateBoolNode, with the same text forms.
        /// </summary>
        public static XmlNode SetBoolNodeValue(XmlNode parentNode, string name, bool value, ExtensionMethods.BooleanStringRepresentation booleanStringRepresentation)
        {
            var node = (XmlNode)null;

            try
            {
                return XmlOperations.SetNodeValue(parentNode, name, value.ToBoolString(booleanStringRepresentation));
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }
        public static bool GetBoolAttributeValue(XmlNode parentNode, string name, bool defaultValue)
        {
            var booleanStringRepresentation = ExtensionMethods.BooleanStringRepresentation.YesNo;

            return XmlOperations.GetBoolAttributeValue(parentNode, name, defaultValue, out booleanStringRepresentation);
        }
        /// <summary>
        /// Same as the node version, but reads the attribute; a missing attribute gives empty text
        /// to ToBool.
        /// </summary>
        public static bool GetBoolAttributeValue(XmlNode parentNode, string name, bool defaultValue, out ExtensionMethods.BooleanStringRepresentation booleanStringRepresentation)
        {
            var value = defaultValue;

            booleanStringRepresentation = ExtensionMethods.BooleanStringRepresentation.YesNo;

            try
            {
                var valueString = XmlOperations.GetAttributeValue(parentNode, name);

                value = valueString.ToBool(defaultValue, out booleanStringRepresentation);
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return value;
        }
        public static XmlNode CreateBoolAttribute(XmlNode parentNode, string name, bool value)
        {
            return XmlOperations.CreateBoolAttribute(parentNode, name, value, ExtensionMethods.BooleanStringRepresentation.YesNo);
        }
        /// <summary>
        /// Creates or replaces the attribute with the text ToBoolString produces for the chosen
        /// representation.
        /// </summary>
        public static XmlNode CreateBoolAttribute(XmlNode parentNode, string name, bool value, ExtensionMethods.BooleanStringRepresentation booleanStringRepresentation)
        {
            var node = (XmlNode)null;

            try
            {
                return XmlOperations.CreateAttribute(parentNode, name, value.ToBoolString(booleanStringRepresentation));
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }
        /// <summary>
        /// Unlike the other boolean writers, this one takes no representation and always writes
        /// "Yes" for true and "No" for false.
        /// </summary>
        public static XmlNode SetBoolAttributeValue(XmlNode parentNode, string name, bool value)
        {
            var node = (XmlNode)null;

            try
            {
                return XmlOperations.SetAttributeValue(parentNode, name, (value == true ? "Yes" : "No"));
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }
        public static DateTime GetDateTimeNodeValue(XmlNode parentNode, string name)
        {
            return XmlOperations.GetDateTimeNodeValue(parentNode, name, DateTime.MinValue);
        }
        /// <summary>
        /// Trim strips whitespace around the text, such as indentation kept when a document is
        /// loaded with whitespace preserved, before ToDate parses it. The short overload uses
        /// DateTime.MinValue as the default.
        /// </summary>
        public static DateTime GetDateTimeNodeValue(XmlNode parentNode, string name, DateTime defaultValue)
        {
            var value = defaultValue;

            try
            {
                var valueString = XmlOperations.GetNodeValue(parentNode, name);

                value = valueString.Trim().ToDate(defaultValue);
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return value;
        }
        /// <summary>
        /// Writes with ToSortableString, which the DateTime getters parse back through ToDate.
        /// </summary>
        public static XmlNode CreateDateTimeNode(XmlNode parentNode, string name, DateTime value)
        {
            var node = (XmlNode)null;

            try
            {
                return XmlOperations.CreateNode(parentNode, name, value.ToSortableString());
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }
        public static XmlNode SetDateTimeNodeValue(XmlNode parentNode, string name, DateTime value)
        {
            var node = (XmlNode)null;

            try
            {
                return XmlOperations.SetNodeValue(parentNode, name, value.ToSortableString());
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }
        public static DateTime GetDateTimeAttributeValue(XmlNode parentNode, string name)
        {
            return XmlOperations.GetDateTimeAttributeValue(parentNode, name, DateTime.MinValue);
        }
        /// <summary>
        /// Same trimming and fallback as GetDateTimeNodeValue, applied to an attribute.
        /// </summary>
        public static DateTime GetDateTimeAttributeValue(XmlNode parentNode, string name, DateTime defaultValue)
        {
            var value = defaultValue;

            try
            {
                var valueString = XmlOperations.GetAttributeValue(parentNode, name);

                value = valueString.Trim().ToDate(defaultValue);
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return value;
        }
        public static XmlNode CreateDateTimeAttribute(XmlNode parentNode, string name, DateTime value)
        {
            var node = (XmlNode)null;

            try
            {
                return XmlOperations.CreateAttribute(parentNode, name, value.ToSortableString());
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }
        /// <summary>
        /// Updates an existing attribute or creates it, with the same sortable text as
        /// CreateDateTimeAttribute.
        /// </summary>
        public static XmlNode SetDateTimeAttributeValue(XmlNode parentNode, string name, DateTime value)
        {
            var node = (XmlNode)null;

            try
            {
                return XmlOperations.SetAttributeValue(parentNode, name, value.ToSortableString());
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return node;
        }
        /// <summary>
        /// True only when xpath matches at least one node. A null parent, or an expression that
        /// throws and reaches the handler, gives false.
        /// </summary>
        public static bool NodeExist(XmlNode parentNode, string xpath)
        {
            var node = (XmlNode)null;
            var result = false;

            try
            {
                if (parentNode != null)
                {
                    node = parentNode.SelectSingleNode(xpath);

                    if (node != null)
                    {
                        result = true;
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return result;
        }
        /// <summary>
        /// True only when parentNode is non-null and has an attribute with that exact name.
        /// </summary>
        public static bool AttributeExist(XmlNode parentNode, string name)
        {
            var attribute = (XmlAttribute)null;
            var result = false;

            try
            {
                if (parentNode != null)
                {
                    attribute = parentNode.Attributes.GetNamedItem(name) as XmlAttribute;

                    if (attribute != null)
                    {
                        result = true;
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return result;
        }
        /// <summary>
        /// Renames an element by building a new one with newName, putting it where the old node
        /// was, then moving the children over and copying the attributes. The node passed in ends
        /// up detached from the tree and without children, and the caller needs to find the new
        /// element in the tree. A null node, or a name that is already current, returns at once.
        /// </summary>
        public static void RenameNode(XmlNode node, string newName)
        {
            try
            {
                if (node == null)
                {
                    return;
                }
                if (node.Name == newName)
                {
                    return;
                }

                // The new element exists before the swap, so ReplaceChild can put it at the old
                // node's exact position and keep the sibling order.
                var newNode = node.OwnerDocument.CreateElement(newName);
                var parentNode = node.ParentNode;

                if (parentNode == null)
                {
                    node.OwnerDocument.ReplaceChild(newNode, node);
                }
                else
                {
                    node.ParentNode.ReplaceChild(newNode, node);
                }

                // AppendChild removes each child from node before adding it to newNode. FirstChild
                // therefore moves forward, the children keep their order, and the loop ends when
                // node is empty.
                while (node.HasChildNodes)
                {
                    newNode.AppendChild(node.FirstChild);
                }
                // Clones are added instead of the attributes themselves, so the collection being
                // looped over is not changed during the loop.
                foreach (XmlAttribute attribute in node.Attributes)
                {
                    newNode.Attributes.SetNamedItem(attribute.CloneNode(true));
                }

                node = newNode;
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }
        }
    }
}
