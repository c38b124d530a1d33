using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;
using YTDLLogic;

namespace YTDLUI.Tests
{
    /// <summary>
    /// The download job as AsyncHandler joins it, against the video site's stand-in on 127.0.0.1.
    /// </summary>
    public class DownloadTests : IDisposable
    {
        string folder;
        string saveFolder;
        HttpListener site;

        public DownloadTests()
        {
            folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            saveFolder = Path.Combine(folder, "save");
            Directory.CreateDirectory(saveFolder);

            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Loader.siteUrl = string.Format("http://127.0.0.1:{0}/", port);
            site = VideoSite.Program.Start(folder, Loader.siteUrl);
        }

        public void Dispose()
        {
            site.Close();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void DownloadsTheFlvAndExtractsItsMp3()
        {
            List<byte> flv = new List<byte>(new byte[] { (byte)'F', (byte)'L', (byte)'V', 1, 5, 0, 0, 0, 9, 0, 0, 0, 0 });
            AddTag(flv, 18, new byte[] { 2, 0, 10 });
            AddTag(flv, 8, new byte[] { 0x2F, 0xFF, 0xFB, 0x90, 0x64 });
            AddTag(flv, 9, new byte[] { 0x17, 1, 2, 3 });
            AddTag(flv, 8, new byte[] { 0x2F, 0xFF, 0xFB, 0x11 });
            File.WriteAllBytes(Path.Combine(folder, "abc.flv"), flv.ToArray());
            File.WriteAllBytes(Path.Combine(folder, "abc.mp4"), new byte[] { 0, 0, 0, 24 });
            File.WriteAllText(Path.Combine(folder, "abc.txt"), "Song/One\n");

            Loader loader = Run("abc");

            Assert.Equal(Path.Combine(saveFolder, "Song_One.mp3"), loader.SaveAudioPath);
            Assert.Equal(new byte[] { 0xFF, 0xFB, 0x90, 0x64, 0xFF, 0xFB, 0x11 }, File.ReadAllBytes(loader.SaveAudioPath));
        }

        [Fact]
        public void FailsWithTheSiteReasonWithoutFlvAndOnAFileThatIsNotFlv()
        {
            ApplicationException unknown = Assert.Throws<ApplicationException>(delegate { Run("none"); });
            Assert.Equal("This video does not exist.", unknown.Message);

            File.WriteAllBytes(Path.Combine(folder, "movie.mp4"), new byte[] { 0, 0, 0, 24 });
            ApplicationException noFlv = Assert.Throws<ApplicationException>(delegate { Run("movie"); });
            Assert.Contains("video/x-flv", noFlv.Message);

            File.WriteAllText(Path.Combine(folder, "text.flv"), "not a video");
            ApplicationException notFlv = Assert.Throws<ApplicationException>(delegate { Run("text"); });
            Assert.Contains("not an FLV file", notFlv.Message);
        }

        /// <summary>
        /// Runs the job's steps in AsyncHandler's order.
        /// </summary>
        Loader Run(string videoId)
        {
            Loader loader = new Loader();
            loader.VideoId = videoId;
            loader.SaveFolder = saveFolder;
            loader.QueryForTitle();
            loader.QueryForFormats();
            using (WebClient webClient = new WebClient())
            {
                webClient.DownloadFile(new Uri(loader.rightFormat.DownloadUrl), loader.SaveVideoPath);
            }
            loader.Convert2Mp3();
            return loader;
        }

        static void AddTag(List<byte> flv, byte type, byte[] data)
        {
            flv.AddRange(new byte[] { type, 0, 0, (byte)data.Length, 0, 0, 0, 0, 0, 0, 0 });
            flv.AddRange(data);
            int size = data.Length + 11;
            flv.AddRange(new byte[] { 0, 0, 0, (byte)size });
        }
    }
}
