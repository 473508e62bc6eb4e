using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;

namespace Welvidor.RevitCommonUtils
{
	/// <summary>
	/// XML parser.
	/// </summary>
	public class CXmlParser : IDisposable
	{
		#region Constructors & destructor

		/// <summary>
		/// Default constructor.
		/// </summary>
		public CXmlParser()
		{
			// Every instance starts with no document, no navigator and no error, so any query
			// before an open or create call meets a null navigator.
			reset();
		}


		#endregion


		#region Class functions

		/// <summary>
		/// Returns the error description = the description of the last error occured, if any. NULL if no error.
		/// </summary>
		/// <returns>The error description as a string.</returns>
		public string errorDesc()
		{
			// The error is set by any failed call and cleared only by reset(), which the open and
			// create calls run first, so a failed query leaves it set for later calls.
			return m_errorDesc;
		} // errorDesc()


		/// <summary>
		/// Opens the stream as XML.
		/// </summary>
		/// <param name="xmlStream">The stream containing the XML.</param>
		/// <returns>true if succesful, false if not.</returns>
		public bool openXmlForRead(Stream xmlStream)
		{
			// Clearing first drops any document and error from an earlier open, so a failed load
			// leaves nothing loaded rather than the previous file.
			reset();

			try
			{
				// Load the XPath navigator from xmlStream.
				xmlStream.Position = 0;
				// A document loaded through XPathDocument is read-only, so the insert and change
				// calls cannot edit it; only the XmlDocument from createXmlFile or
				// openXmlFileForWrite can be edited.
				m_xmlDocRead = new XPathDocument(xmlStream);
				m_navigator = m_xmlDocRead.CreateNavigator();
				// Leaves the navigator on the root element, not the document node, so relative
				// queries start from the root element.
				moveToRoot();
			}
			catch (Exception e)
			{
				m_errorDesc = e.Message;
				return false;
			}
			finally
			{
				// Keeps this object reachable until the method ends; the same call recurs in most
				// methods here.
				GC.KeepAlive(this);
			}

			return true;
		} // openXmlForRead()

		public bool openXmlForRead(String xmlFilePath)
		{
			reset();

			try
			{
				// Load the XPath navigator from file.
				m_xmlDocRead = new XPathDocument(xmlFilePath);
				m_navigator = m_xmlDocRead.CreateNavigator();
				moveToRoot();
			}
			catch (Exception e)
			{
				m_errorDesc = e.Message;
				return false;
			}
			finally
			{
				GC.KeepAlive(this);
			}

			return true;
		} // openXmlForRead()

		public bool openXmlForRead(TextReader xmlTextReader)
		{
			reset();

			try
			{
				// Load the XPath navigator from textReader.
				m_xmlDocRead = new XPathDocument(xmlTextReader);
				m_navigator = m_xmlDocRead.CreateNavigator();
				moveToRoot();
			}
			catch (Exception e)
			{
				m_errorDesc = e.Message;
				return false;
			}
			finally
			{
				GC.KeepAlive(this);
			}

			return true;
		} // openXmlForRead()


		/// <summary>
		/// Queries the file for a string value.
		/// </summary>
		/// <param name="XPathQuery">The XPath query string.</param>
		/// <param name="value">The output string.</param>
		/// <returns>true if succesful, false if not.</returns>
		public bool queryStringValue(string XPathQuery, ref string value)
		{
			XPathNavigator navi = null;

			try
			{
				// SelectSingleNode runs from the navigator's current position, so relative queries
				// depend on where earlier calls left it.
				navi = m_navigator.SelectSingleNode(XPathQuery);
				if (navi != null)
				{
					value = navi.Value;
					return true;
				}
			}
			catch (Exception e)
			{
				m_errorDesc = e.Message;
			}
			finally
			{
				GC.KeepAlive(this);
			}

			// False means either no match or an exception, and only an exception also sets
			// errorDesc(); on false the ref value is left as the caller passed it.
			return false;
		} // queryStringValue()


		/// <summary>
		/// Queries the file for a double value.
		/// </summary>
		/// <param name="XPathQuery">The XPath query string.</param>
		/// <param name="value">The output double.</param>
		/// <returns>true if succesful, false if not.</returns>
		public bool queryDoubleValue(string XPathQuery, ref double value)
		{
			XPathNavigator navi = null;

			try
			{
				navi = m_navigator.SelectSingleNode(XPathQuery);
				if (navi != null)
				{
					// ValueAsDouble throws on text that is not an XML double, and the exception
					// becomes a false return with errorDesc() set.
					value = navi.ValueAsDouble;
					return true;
				}
			}
			catch (Exception e)
			{
				m_errorDesc = e.Message;
			}
			finally
			{
				GC.KeepAlive(this);
			}

			return false;
		} // queryDoubleValue()


		/// <summary>
		/// Queries the file for a int value.
		/// </summary>
		/// <param name="XPathQuery">The XPath query string.</param>
		/// <param name="value">The output int.</param>
		/// <returns>true if succesful, false if not.</returns>
		public bool queryIntValue(string XPathQuery, ref int value)
		{
			XPathNavigator navi = null;

			try
			{
				navi = m_navigator.SelectSingleNode(XPathQuery);
				if (navi != null)
				{
					value = navi.ValueAsInt;
					return true;
				}
			}
			catch (Exception e)
			{
				m_errorDesc = e.Message;
			}
			finally
			{
				GC.KeepAlive(this);
			}

			return false;
		} // queryIntValue()


		/// <summary>
		/// Gets the double value of a child element from given parent element.
		/// </summary>
		/// <param name="parentElement">The XML element containing the child element.</param>
		/// <param name="childName">The name of the element we are looking for.</param>
		/// <param name="value">The output double.</param>
		/// <returns>true if succesful, false if not.</returns>
		public bool getChildValue(XPathNavigator parentElement, string childName, ref double value)
		{
			XPathNavigator tempNavi = null;

			// Store current position.
			tempNavi = parentElement.Clone();

			try
			{
				// The empty namespace URI matches only children with no namespace, so a child in a
				// default namespace is not found.
				if (tempNavi.MoveToChild(childName, ""))
				{
					value = tempNavi.ValueAsDouble;
					GC.KeepAlive(this);
					return true;
				}
			}
			catch (Exception e)
			{
				m_errorDesc = e.Message;
			}
			finally
			{
				GC.KeepAlive(this);
			}

			return false;
		} // getChildValue()

		/// <summary>
		/// Gets the int value of a child element from given parent element.
		/// </summary>
		/// <param name="parentElement">The XML element containing the child element.</param>
		/// <param name="childName">The name of the element we are looking for.</param>
		/// <param name="value">The output int.</param>
		/// <returns>true if succesful, false if not.</returns>
		public bool getChildValue(XPathNavigator parentElement, string childName, ref int value)
		{
			XPathNavigator tempNavi = null;

			// Store current position.
			tempNavi = parentElement.Clone();

			try
			{
				if (tempNavi.MoveToChild(childName, ""))
				{
					value = tempNavi.ValueAsInt;
					GC.KeepAlive(this);
					return true;
				}
			}
			catch (Exception e)
			{
				m_errorDesc = e.Message;
			}
			finally
			{
				GC.KeepAlive(this);
			}

			return false;
		} // getChildValue()


		/// <summary>
		/// Gets the string value of a child element from given parent element.
		/// </summary>
		/// <param name="parentElement">The XML element containing the child element.</param>
		/// <param name="childName">The name of the element we are looking for.</param>
		/// <param name="value">The output string.</param>
		/// <returns>true if succesful, false if not.</returns>
		public bool getChildValue(XPathNavigator parentElement, string childName, ref string value)
		{
			XPathNavigator tempNavi = null;

			// Store current position.
			tempNavi = parentElement.Clone();

			try
			{
				if (tempNavi.MoveToChild(childName, ""))
				{
					value = tempNavi.Value;
					GC.KeepAlive(this);
					return true;
				}
			}
			catch (Exception e)
			{
				m_errorDesc = e.Message;
			}
			finally
			{
				GC.KeepAlive(this);
			}

			return false;
		} // getChildValue()


		/// <summary>
		/// Creates a XML file with the given root element name.
		/// </summary>
		/// <param name="rootElementName">The name of the root element.</param>
		/// <returns>true if succesful, false if not.</returns>
		public bool createXmlFile(string rootElementName)
		{
			XmlDeclaration xmldecl;
			XmlElement rootElement = null;

			reset();

			try
			{
				// Create a new XML document.
				m_xmlDocWrite = new XmlDocument();

				// Create the xml declaration <?xml version="1.0" encoding="UTF-8" standalone="yes"?>.
				xmldecl = m_xmlDocWrite.CreateXmlDeclaration("1.0", "UTF-8", "yes");
				// Create the root element.
				rootElement = m_xmlDocWrite.CreateElement(rootElementName);
				// The root element is appended first so that InsertBefore below has a
				// DocumentElement to place the declaration before.
				m_xmlDocWrite.AppendChild(rootElement);

				// Insert declaration before root element in the document.
				m_xmlDocWrite.InsertBefore(xmldecl, m_xmlDocWrite.DocumentElement);

				m_navigator = m_xmlDocWrite.CreateNavigator();
				// The new document holds only the root, so this leaves the navigator on that root
				// element.
				moveToRoot();
			}
			catch (Exception e)
			{
				m_errorDesc = e.Message;
				return false;
			}
			finally
			{
				GC.KeepAlive(this);
			}

			return true;
		} // createXmlFile()


		/// <summary>
		/// Opens the file path as XML for writing.
		/// </summary>
		/// <param name="xmlFilePath">The path for the file.</param>
		/// <returns>true if succesful, false if not.</returns>
		public bool openXmlFileForWrite(string xmlFilePath)
		{
			reset();

			try
			{
				// Create a XmlDocument and load and parse the given XML file.
				m_xmlDocWrite = new XmlDocument();
				m_xmlDocWrite.Load(xmlFilePath);
				// Unlike the other open calls this one does not call moveToRoot(), so the
				// navigator stays on the document node; insertStringValue and the open calls move
				// it themselves.
				m_navigator = m_xmlDocWrite.CreateNavigator();
			}
			catch (Exception e)
			{
				m_errorDesc = e.Message;
				return false;
			}
			finally
			{
				GC.KeepAlive(this);
			}

			return true;
		} // openXmlFileForWrite()


		/// <summary>
		/// Saves the XML data to a given file/
		/// </summary>
		/// <param name="xmlFilePath">The path to the XML file.</param>
		/// <returns>true if succesful, false if not.</returns>
		public bool saveXmlFile(string xmlFilePath)
		{
			try
			{
				// Save the xml document.
				m_xmlDocWrite.Save(xmlFilePath);
			}
			catch (Exception e)
			{
				m_errorDesc = e.Message;
				return false;
			}
			finally
			{
				GC.KeepAlive(this);
			}

			return true;
		} // saveXmlFile()


		/// <summary>
		/// Saves the XML data to a given stream.
		/// </summary>
		/// <param name="xmlStream">The stream to write the XML to.</param>
		/// <returns>true if succesful, false if not.</returns>
		public bool saveXmlStream(Stream xmlStream)
		{
			try
			{
				// Save the xml document.
				m_xmlDocWrite.Save(xmlStream);
			}
			catch (Exception e)
			{
				m_errorDesc = e.Message;
				return false;
			}
			finally
			{
				GC.KeepAlive(this);
			}

			return true;
		} // saveXmlStream()

		/// <summary>
		/// Moves the roots first child.
		/// </summary>
		public void moveToRoot()
		{
			// MoveToChild with the element node type skips any comment or processing
			// instruction before the root element, so the navigator lands on the root element.
			m_navigator.MoveToRoot();
			m_navigator.MoveToChild(XPathNodeType.Element);
			GC.KeepAlive(this);
		} // moveToRoot()



		/// <summary>
		/// Inserts a string into position given by elementNames.
		/// </summary>
		/// <param name="elementNames">The path of the element.</param>
		/// <param name="value">The new value as string.</param>
		/// <returns>true if succesful, false if not.</returns>
		public bool insertStringValue(string elementNames, string value)
		{
			string elementName = null;
			bool found;
			int indexOfSeparator;
			bool elemNameFound;
			bool lastElemName;
			XmlWriter xmlWriter = null;
			XPathNavigator tempNavi = null;

			// Refuses to insert while an earlier error is still recorded; only reset(), run by
			// open or create, clears it.
			if (errorDesc() != null)
			{
				GC.KeepAlive(this);
				return false;
			}

			elementName = null;
			lastElemName = false;
			elemNameFound = false;
			found = false;
			tempNavi = null;

			// Start from the root.
			moveToRoot();

			while (found == false)
			{
				elemNameFound = false;

				// Get the name of the element.
				indexOfSeparator = elementNames.IndexOf("/", 0);
				if (indexOfSeparator > 0)
				{
					elementName = elementNames.Remove(indexOfSeparator);
					elementNames = elementNames.Substring(indexOfSeparator + 1);
				}
				else
				{
					elementName = elementNames;
					lastElemName = true;
				}

				// Store current position.
				tempNavi = m_navigator.Clone();

				// Try to navigate to next element.
				if (m_navigator.MoveToFirstChild() == true)
				{
					do
					{
						// Only the first child with a matching name is followed, so among siblings
						// of the same name the first one wins.
						if ((m_navigator.NodeType == XPathNodeType.Element) && (elementName == m_navigator.Name))
						{
							elemNameFound = true;

							// If the name of the last element matches, return true.
							if (lastElemName == true) found = true;
							break;
						}
					} while (m_navigator.MoveToNext() == true);
				}

				// If the element was not found, append it at current position.
				if (elemNameFound == false)
				{
					// Insert new element(s).
					xmlWriter = tempNavi.AppendChild();
					if (lastElemName == true)
					{
						xmlWriter.WriteElementString(elementName, value);
						xmlWriter.Close();
						found = true;
					}
					else
					{
						xmlWriter.WriteStartElement(elementName);
						xmlWriter.WriteEndElement();
						xmlWriter.Close();
					}

					// Restore the position where we were before appending the new element.
					m_navigator = tempNavi;
					m_navigator.MoveToFirstChild();
					while ((m_navigator.NodeType != XPathNodeType.Element) || (elementName != tempNavi.Name))
					{
						if (m_navigator.MoveToNext() == false) break;
					}
				}
			} // while

			if (found == true)
			{
				GC.KeepAlive(this);
				return true;
			}
			else
			{
				return false;
			}
		} // insertStringValue()


		/// <summary>
		/// Inserts an integer into position given by elementNames.
		/// </summary>
		/// <param name="elementNames">The path of the element.</param>
		/// <param name="value">The new value as integer.</param>
		/// <returns>true if succesful, false if not.</returns>
		public bool insertIntValue(string elementNames, int value)
		{
			bool ok;
			int temp = value;

			ok = insertStringValue(elementNames, temp.ToString());
			GC.KeepAlive(this);
			return ok;
		} // insertIntValue()


		/// <summary>
		/// Inserts a double into position given by elementNames.
		/// </summary>
		/// <param name="elementNames">The path of the element.</param>
		/// <param name="value">The new value as double.</param>
		/// <returns>true if succesful, false if not.</returns>
		public bool insertDoubleValue(string elementNames, double value)
		{
			bool ok;
			double temp = value;

			// Invariant culture always gives a "." decimal point, e.g. 1.5 is written "1.5" and
			// not "1,5", so ValueAsDouble can read it back.
			ok = insertStringValue(elementNames, temp.ToString(System.Globalization.CultureInfo.InvariantCulture));
			GC.KeepAlive(this);
			return ok;
		} // insertDoubleValue()


		/// <summary>
		/// Changes a string value in given XPath.
		/// </summary>
		/// <param name="XPathQuery">The XPath query string.</param>
		/// <param name="value">The changed string value.</param>
		/// <returns>true if succesful, false if not.</returns>
		public bool changeStringValue(string XPathQuery, string value)
		{
			XPathNavigator navi = null;

			try
			{
				navi = m_navigator.SelectSingleNode(XPathQuery);
				if (navi != null)
				{
					// SetValue replaces the node's text content, so an element's child elements
					// are replaced as well; on a read-only document it throws and returns false.
					navi.SetValue(value);
					return true;
				}
			}
			catch (Exception e)
			{
				m_errorDesc = e.Message;
			}
			finally
			{
				GC.KeepAlive(this);
			}

			return false;
		} // changeStringValue()


		/// <summary>
		/// Changes an integer value in given XPath.
		/// </summary>
		/// <param name="XPathQuery">The XPath query string.</param>
		/// <param name="value">The changed integer value.</param>
		/// <returns>true if succesful, false if not.</returns>
		public bool changeIntValue(string XPathQuery, int value)
		{
			bool ok;
			int temp = value;

			ok = changeStringValue(XPathQuery, temp.ToString());
			GC.KeepAlive(this);
			return ok;
		} // changeIntValue()


		/// <summary>
		/// Changes a double value in given XPath.
		/// </summary>
		/// <param name="XPathQuery">The XPath query string.</param>
		/// <param name="value">The changed double value.</param>
		/// <returns>true if succesful, false if not.</returns>
		public bool changeDoubleValue(string XPathQuery, double value)
		{
			bool ok;
			double temp = value;

			ok = changeStringValue(XPathQuery, temp.ToString(System.Globalization.CultureInfo.InvariantCulture));
			GC.KeepAlive(this);
			return ok;
		} // changeDoubleValue()


		#endregion


		#region Class properties

		/// <summary>
		/// Returns the XPathNavigator of the XPath document.
		/// </summary>
		public XPathNavigator navigator
		{
			get
			{
				return m_navigator;
			}
		} // navigator()

		/// <summary>
		/// Returns an XPathNavigator to an element specified by given XPath query.
		/// </summary>
		/// <param name="XPathQuery">The XPath query string.</param>
		/// <returns>The XPathNavigator.</returns>
		public XPathNavigator navigatorToElement(string XPathQuery)
		{
			// Unlike the query methods this does not catch exceptions; an invalid XPath or a null
			// navigator throws to the caller.
			XPathNavigator navi = m_navigator.SelectSingleNode(XPathQuery);
			GC.KeepAlive(this);
			return navi;
		} // navigatorToElement()


		#endregion


		#region Class data members

		protected XPathDocument m_xmlDocRead;
		protected XmlDocument m_xmlDocWrite;
		protected XPathNavigator m_navigator;
		protected string m_errorDesc;


		#endregion


		#region Class protected Functions

		/// <summary>
		/// Resets all class data members.
		/// </summary>
		protected void reset()
		{
			m_xmlDocRead = null;
			m_xmlDocWrite = null;
			m_navigator = null;
			m_errorDesc = null;
		} // reset()


		#endregion


		#region IDisposable Members

		/// <summary>
		/// Disposes managed and unmanaged resources.
		/// </summary>
		protected virtual void Dispose( bool disposing )
		{
			// No resources are held, so there is nothing to free here.
			if ( disposing )
			{
				// Free managed objects.
			}
		} // Dispose


		/// <summary>
		/// Frees up resources.
		/// </summary>
		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
			GC.KeepAlive(this);
		} // Dispose


		#endregion
	}
}
