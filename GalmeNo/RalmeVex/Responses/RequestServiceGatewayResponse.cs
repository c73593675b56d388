/*
 * Parses a service-gateway reply given as bytes, a string or an element. The first two
 * constructors only obtain the root element and chain to the third, which requires status and
 * servicegateway child elements and throws if either is missing.
 */
using System.Xml.Linq;

namespace GalmeNo.RalmeVex.Responses
{
    internal struct RequestServiceGatewayResponse : IResponse
    {
        public RalmeVexAPIStatus StatusCode { get; set; }
        public string serviceGateway { get; set; }
       
        public RequestServiceGatewayResponse(byte[] data) : this(XDocumentExtensions.RootFromData(data)) { }

        public RequestServiceGatewayResponse(string stringData) : this(XDocument.Parse(stringData).Root) { }

        public RequestServiceGatewayResponse(XElement element)
        {
            StatusCode = element.ElementStatusCode();
            serviceGateway = element.ElementString("servicegateway");
        }
    }
}
