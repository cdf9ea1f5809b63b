/*
 * Stores an XmlNode passed to the constructor without checking it, and returns that node from a
 * read-only property.
 */
using System.Xml;

namespace IonConfigTool
{
    internal class InternalXmlNode
    {
        private XmlNode m_XmlNode;

        /// <summary>
        /// Constructor
        /// </summary>
        public InternalXmlNode(XmlNode xmlNode)
        {
            m_XmlNode = xmlNode;
        }

        public XmlNode XmlNode
        {
            get { return m_XmlNode; }
        }

        /// <summary>
        /// Never reads the wrapped node.
        /// </summary>
        public override string ToString()
        {
            return string.Empty;
        }
    }
}
