/*
 * Plain record of one update: its version, release date and notes, and download and web links.
 */
namespace com.dormetro.windows.AppKit
{
    public class ICUpdateInfo
    {
        public string version { get; set; }
        public string release_date { get; set; }
        public string release_note { get; set; }
        public string download_url { get; set; }
        public string web_url { get; set; }
    }
}
