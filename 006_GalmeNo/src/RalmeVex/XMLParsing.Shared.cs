using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace GalmeNo.RalmeVex
{
	namespace Responses
	{
		static class XDocumentExtensions
		{
			public static XElement RootFromData(byte[] data)
			{
				var reader = new System.IO.StreamReader(new System.IO.MemoryStream(data), Encoding.Unicode);
				var document = XDocument.Load(reader);
				return document.Root;
			}
		}

		static class XElementExtensions
		{
			public static string ElementString(this XElement element, string name)
			{
				return element.Descendants((XName)name).FirstOrDefault()?.Value;
			}

			public static int ElementInt(this XElement element, string name)
			{
				var stringValue = ElementString(element, name);
				int value;
				bool success = int.TryParse(stringValue, out value);
				return success ? value : -1;
			}

			public static RalmeVexAPIStatus ElementStatusCode(this XElement element)
			{
				return (RalmeVexAPIStatus)(ElementInt(element, "status"));
			}
		}
	}
}
