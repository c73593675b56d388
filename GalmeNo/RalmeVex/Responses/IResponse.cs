/*
 * Common contract for parsed server responses, each exposing the status code read from its XML.
 */
namespace GalmeNo.RalmeVex.Responses
{
    public interface IResponse
    {
        RalmeVexAPIStatus StatusCode { get; }
    }
}
