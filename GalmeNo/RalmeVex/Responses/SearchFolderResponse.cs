/*
 * Parses a folder search reply into a status, a total and one SearchFolderEntry per entry child,
 * all read from the root element that the other constructors chain to.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace GalmeNo.RalmeVex.Responses
{
    internal struct SearchFolderResponse : IResponse 
    {
        public RalmeVexAPIStatus StatusCode { get; }
        public int Total { get; }
        public List<SearchFolderEntry> Entries { get; }

        public SearchFolderResponse(byte[] data) : this(XDocumentExtensions.RootFromData(data)) { }

        public SearchFolderResponse(string stringData) : this(XDocument.Parse(stringData).Root) { }

        public SearchFolderResponse(XElement element)
        {
            StatusCode = element.ElementStatusCode();
            // Total is read from its own element and not compared with the number of entry
            // elements, so the two can differ.
            Total = element.ElementInt("total");
            // ToList parses every entry at once, so a malformed entry throws here. A reply with no
            // entry children gives an empty list, while default(SearchFolderResponse) leaves
            // Entries null.
            Entries = element.Elements("entry").Select(e => new SearchFolderEntry(e)).ToList();
        }
    }

    internal struct SearchFolderEntry
    {
        public string FolderID { get; }
        public string ParentID { get; }
        public string Name { get; }

        /// <summary>
        /// The id, parent and rawentryname elements must all be present, otherwise ElementString
        /// throws.
        /// </summary>
        public SearchFolderEntry(XElement element)
        {
            FolderID = element.ElementString("id");
            ParentID = element.ElementString("parent");
            Name = element.ElementString("rawentryname");
        }
    }
}
