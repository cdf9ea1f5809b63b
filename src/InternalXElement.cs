/*
 * Holds an XElement passed to the constructor and returns that same reference from a read-only
 * property; the field is set only in the constructor.
 */
using System.Xml.Linq;

namespace IonConfigTool
{
    internal class InternalXElement
    {
        private XElement m_XElement;

        /// <summary>
        /// Constructor
        /// </summary>
        public InternalXElement(XElement xElement)
        {
            m_XElement = xElement;
        }

        public XElement XElement
        {
            get { return m_XElement; }
        }

        /// <summary>
        /// Ignores the wrapped element entirely, even when it is null.
        /// </summary>
        public override string ToString()
        {
            return string.Empty;
        }
    }
}
