/*
 * Decodes bytes as UTF-8 and parses them as XML, returning the root element; malformed XML throws
 * from XDocument.Parse.
 */
using System.Text;
using System.Xml.Linq;

namespace GalmeNo.RalmeVex.Responses
{
    public static class XDocumentExtensions
    {
        public static XElement RootFromData(byte[] data)
        {
            var document = XDocument.Parse(Encoding.UTF8.GetString(data));
            return document.Root;
        }
    }
}
