/*
 * Reads required values from direct child elements through ElementString, so a missing child
 * throws rather than yielding null.
 */
using System;
using System.Xml.Linq;

namespace GalmeNo.RalmeVex.Responses
{
    public static class XElementExtensions
    {
        public static RalmeVexAPIStatus ElementStatusCode(this XElement element)
        {
            // The parsed integer is cast without a range check, so a status of 4 becomes an
            // unnamed enum value.
            return (RalmeVexAPIStatus) int.Parse(element.ElementString("status") ?? "999");
        }

        public static string ElementString(this XElement element, string name)
        {
            var value = element.Element(name)?.Value;
            // An empty element gives "" and passes; only an absent one throws.
            if (null == value)
                throw new ArgumentNullException($"Missing {name} element");
            return value;
        }

        public static int ElementInt(this XElement element, string name)
        {
            // Empty or non-numeric text throws FormatException, and an out-of-range number throws
            // OverflowException.
            return int.Parse(element.ElementString(name));
        }
    }
}
