/*
 * Value types built from XML response roots: each reads its fields with the ElementStatusCode,
 * ElementString and ElementInt helpers. The byte-array and string constructors both chain to the
 * XElement constructor, through RootFromData or XDocument.Parse. AcquireTokenResponse can also
 * write itself back to XML, which lets the manager persist a token and restore it later through
 * the string constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace GalmeNo.RalmeVex
{
	namespace Responses
	{
		/// <summary>
		/// ToXElement uses the same element names the constructor reads, so writing it out and
		/// reading it back through the string constructor restores every field.
		/// </summary>
		[Serializable]
		struct AcquireTokenResponse : IResponse
		{
			public RalmeVexAPIStatus StatusCode { get; }
			public string UserID { get; }
			public string Token { get; }
			public int TimeToLive { get; }
			public string SearchServer { get; }
			public string InfoRelay { get; }
			public string WebRelay { get; }

			public AcquireTokenResponse(byte[] data) : this(XDocumentExtensions.RootFromData(data))
			{}
			public AcquireTokenResponse(string stringData) : this(XDocument.Parse(stringData).Root)
			{}
			public AcquireTokenResponse(XElement element)
			{
				// All fields are read from direct children of the root element; the status comes
				// from the shared helper.
				StatusCode = element.ElementStatusCode();
				UserID = element.ElementString("userid");
				Token = element.ElementString("token");
				TimeToLive = element.ElementInt("timetolive");
				SearchServer = element.ElementString("searchserver");
				InfoRelay = element.ElementString("inforelay");
				WebRelay = element.ElementString("webrelay");
			}

			public XElement ToXElement()
			{
				// LINQ to XML ignores null content, so null string fields produce no element at
				// all, while status and timetolive are always written as numbers.
				return new XElement("response",
					new XElement("status", (int)StatusCode),
					UserID == null ? null : new XElement("userid", UserID),
					Token == null ? null : new XElement("token", Token),
					new XElement("timetolive", TimeToLive),
					SearchServer == null ? null : new XElement("searchserver", SearchServer),
					InfoRelay == null ? null : new XElement("inforelay", InfoRelay),
					WebRelay == null ? null : new XElement("webrelay", WebRelay));
			}
		}

		struct RalmeVexAPIResponse : IResponse
		{
			public RalmeVexAPIStatus StatusCode { get; }

			public RalmeVexAPIResponse(RalmeVexAPIStatus code)
			{
				StatusCode = code;
			}
		}


		struct BrowseFolderResponse : IResponse
		{
			public RalmeVexAPIStatus StatusCode { get; }
			public List<BrowseFolderEntry> Entries { get; }

			public BrowseFolderResponse(byte[] data) : this(XDocumentExtensions.RootFromData(data))
			{ }
			public BrowseFolderResponse(string stringData) : this(XDocument.Parse(stringData).Root)
			{ }
			public BrowseFolderResponse(XElement element)
			{
				StatusCode = element.ElementStatusCode();
				// Keeps only the folder and file children, in document order; status and any other
				// siblings are skipped.
				Entries = element.Elements().Where(e => e.Name == "folder" || e.Name == "file").Select(e => new BrowseFolderEntry(e)).ToList();
			}
		}

		struct BrowseFolderEntry
		{
			public string Identifier { get; }
			public bool IsFolder { get; }
			public string Name { get; }
			public int Size { get; }

			/// <summary>
			/// The element name decides the kind: a folder reads rawfoldername and treesize, and a
			/// file reads rawfilename and size, so Size means different things for each.
			/// </summary>
			public BrowseFolderEntry(XElement element)
			{
				Identifier = element.ElementString("id");
				IsFolder = element.Name == "folder";
				if (IsFolder) {
					Name = element.ElementString("rawfoldername");
					Size = element.ElementInt("treesize");
				}
				else {
					Name = element.ElementString("rawfilename");
					Size = element.ElementInt("size");
				}
			}
		}

		struct FolderIDResponse : IResponse
		{
			public RalmeVexAPIStatus StatusCode { get; private set; }
			public string FolderID { get; private set; }

			public FolderIDResponse(byte[] data) : this(XDocumentExtensions.RootFromData(data))
			{ }
			public FolderIDResponse(string stringData) : this(XDocument.Parse(stringData).Root)
			{ }
			public FolderIDResponse(XElement element)
			{
				StatusCode = element.ElementStatusCode();
				FolderID = element.ElementString("id");
			}
		}

		struct FindSubfolderResponse : IResponse
		{
			public RalmeVexAPIStatus StatusCode { get; private set; }
			public string FolderID { get; private set; }

			public FindSubfolderResponse(byte[] data) : this(XDocumentExtensions.RootFromData(data))
			{ }
			public FindSubfolderResponse(string stringData) : this(XDocument.Parse(stringData).Root)
			{ }
			public FindSubfolderResponse(XElement element)
			{
				StatusCode = element.ElementStatusCode();
				// The type element decides the result: "system.notfound" gives a null ID and
				// "system.folder" gives the id child. Any other value throws ArgumentException
				// with the status in its message, which the manager's callbacks catch and report
				// as Others.
				var type = element.ElementString("type");
				if (type == "system.notfound")
				{
					FolderID = null;
				}
				else if (type == "system.folder")
				{
					FolderID = element.ElementString("id");
				}
				else
				{
					throw new ArgumentException($"status {StatusCode}");
				}
			}
		}

		struct InitBinaryUploadResponse : IResponse
		{
			public RalmeVexAPIStatus StatusCode { get; private set; }
			public string TransactionID { get; private set; }
			/// <summary>
			/// Kept as the raw string from the response and not parsed as a number.
			/// </summary>
			public string Offset { get; private set; }

			public InitBinaryUploadResponse(byte[] data) : this(XDocumentExtensions.RootFromData(data))
			{ }
			public InitBinaryUploadResponse(string stringData) : this(XDocument.Parse(stringData).Root)
			{ }

			public InitBinaryUploadResponse(XElement element)
			{
				StatusCode = element.ElementStatusCode();
				TransactionID = element.ElementString("transid");
				Offset = element.ElementString("offset");
			}
		}

		struct FinishBinaryUploadResponse : IResponse
		{
			public RalmeVexAPIStatus StatusCode { get; private set; }
			public string FileID { get; private set; }

			public FinishBinaryUploadResponse(byte[] data) : this(XDocumentExtensions.RootFromData(data))
			{ }
			public FinishBinaryUploadResponse(string stringData) : this(XDocument.Parse(stringData).Root)
			{ }

			public FinishBinaryUploadResponse(XElement element)
			{
				StatusCode = element.ElementStatusCode();
				// Read from the fileid element, the same name DirectUploadResponse reads.
				FileID = element.ElementString("fileid");
			}
		}

		struct DirectUploadResponse
		{
			public RalmeVexAPIStatus StatusCode { get; private set; }
			public string FileID { get; private set; }
			public string Name { get; private set; }

			public DirectUploadResponse(byte[] data) : this(XDocumentExtensions.RootFromData(data))
			{}
			public DirectUploadResponse(string stringData) : this(XDocument.Parse(stringData).Root)
			{}
			/// <summary>
			/// Reads the file's server ID and its rawfilename alongside the status.
			/// </summary>
			public DirectUploadResponse(XElement element)
			{
				StatusCode = element.ElementStatusCode();
				FileID = element.ElementString("fileid");
				Name = element.ElementString("rawfilename");
			}
		}
	}
}
