using System;

namespace YTDLLogic
{
    /// <summary>
    /// One entry of the video site's format map: its MIME type and its download address.
    /// </summary>
    public class VideoFormat
    {
        public string Type { get; set; }
        public string DownloadUrl { get; set; }
    }
}
