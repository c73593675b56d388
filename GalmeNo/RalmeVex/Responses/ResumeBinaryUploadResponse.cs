/*
 * Parses a resume-upload reply and reads only its status child, ignoring any other elements. The
 * bytes and string constructors obtain the root element and chain to the element constructor.
 */
using System.Xml.Linq;
using GalmeNo.RalmeVex.Responses;

namespace GalmeNo.RalmeVex.Responses
{
    internal struct ResumeBinaryUploadResponse : IResponse
    {
        public RalmeVexAPIStatus StatusCode { get; private set; }

        public ResumeBinaryUploadResponse(byte[] data) : this(XDocumentExtensions.RootFromData(data)) { }

        public ResumeBinaryUploadResponse(string stringData) : this(XDocument.Parse(stringData).Root) { }

        public ResumeBinaryUploadResponse(XElement element)
        {
            StatusCode = element.ElementStatusCode();
        }
    }
}
