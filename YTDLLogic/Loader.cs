using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace YTDLLogic
{
    /// <summary>
    /// Asks the video site for one video's title and formats, names its files and extracts the MP3
    /// audio of its FLV file.
    /// </summary>
    public class Loader
    {
        public static readonly string protocolName = "ytdl://";
        public static string siteUrl = "http://www.youtube.com/";

        // FLV's MIME type; its audio is MP3.
        static readonly string _flvType = "video/x-flv";
        static readonly int _audioTag = 8;
        static readonly int _mp3Format = 2;

        Dictionary<string, string> videoInfo;
        string title;

        public VideoFormat rightFormat;

        public string VideoId { get; set; }
        public string SaveFolder { get; set; }

        public string SaveVideoPath
        {
            get { return Path.Combine(SaveFolder, GetFileName() + ".flv"); }
        }

        public string SaveAudioPath
        {
            get { return Path.Combine(SaveFolder, GetFileName() + ".mp3"); }
        }

        public void QueryForTitle()
        {
            string url = string.Format("{0}get_video_info?video_id={1}", siteUrl, Uri.EscapeDataString(VideoId));
            string answer;
            using (WebClient webClient = new WebClient())
            {
                answer = webClient.DownloadString(url);
            }

            videoInfo = ParseQuery(answer);
            if (GetValue(videoInfo, "status") != "ok")
                throw new ApplicationException(GetValue(videoInfo, "reason"));

            title = GetValue(videoInfo, "title");
        }

        public void QueryForFormats()
        {
            rightFormat = null;
            string map = GetValue(videoInfo, "url_encoded_fmt_stream_map");
            foreach (string entry in map.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Dictionary<string, string> fields = ParseQuery(entry);
                VideoFormat format = new VideoFormat();
                format.Type = GetValue(fields, "type");
                format.DownloadUrl = GetValue(fields, "url");
                if (format.Type == _flvType)
                {
                    rightFormat = format;
                    return;
                }
            }
            throw new ApplicationException(string.Format("The video '{0}' has no format of type '{1}'.", VideoId, _flvType));
        }

        /// <summary>
        /// Writes the MP3 frames of the FLV file's audio tags, in order, to SaveAudioPath.
        /// </summary>
        public void Convert2Mp3()
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(SaveVideoPath)))
            {
                byte[] header = reader.ReadBytes(5);
                if (header.Length < 5 || header[0] != 'F' || header[1] != 'L' || header[2] != 'V')
                    throw new ApplicationException(string.Format("The file '{0}' is not an FLV file.", SaveVideoPath));

                // Skips the rest of the header and the first previous-tag size.
                int headerSize = ReadBigEndian(reader, 4);
                reader.BaseStream.Seek(headerSize + 4, SeekOrigin.Begin);

                using (FileStream output = File.Create(SaveAudioPath))
                {
                    while (reader.BaseStream.Position < reader.BaseStream.Length)
                    {
                        int tagType = reader.ReadByte();
                        int dataSize = ReadBigEndian(reader, 3);
                        // Timestamp (3 bytes and 1 extended) and stream id (3 bytes).
                        reader.ReadBytes(7);
                        byte[] data = reader.ReadBytes(dataSize);
                        reader.ReadBytes(4);

                        if (tagType == _audioTag && data.Length > 0 && (data[0] >> 4) == _mp3Format)
                            output.Write(data, 1, data.Length - 1);
                    }
                }
            }
        }

        int ReadBigEndian(BinaryReader reader, int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++)
                value = (value << 8) | reader.ReadByte();
            return value;
        }

        string GetFileName()
        {
            char[] chars = title.ToCharArray();
            char[] invalid = Path.GetInvalidFileNameChars();
            for (int i = 0; i < chars.Length; i++)
            {
                if (Array.IndexOf(invalid, chars[i]) >= 0)
                    chars[i] = '_';
            }
            return new string(chars);
        }

        /// <summary>
        /// Splits "key=value&amp;..." into its pairs; values are percent-encoded with '+' for space.
        /// </summary>
        static Dictionary<string, string> ParseQuery(string query)
        {
            Dictionary<string, string> pairs = new Dictionary<string, string>();
            foreach (string pair in query.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int index = pair.IndexOf('=');
                if (index < 0)
                    continue;
                pairs[pair.Substring(0, index)] = Uri.UnescapeDataString(pair.Substring(index + 1).Replace('+', ' '));
            }
            return pairs;
        }

        static string GetValue(Dictionary<string, string> pairs, string key)
        {
            string value;
            if (pairs.TryGetValue(key, out value))
                return value;
            return string.Empty;
        }
    }
}
