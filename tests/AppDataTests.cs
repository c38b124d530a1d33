using System;
using System.Collections.ObjectModel;
using System.IO.IsolatedStorage;
using Xunit;

namespace YTDLUI.Tests
{
    /// <summary>
    /// What App keeps between runs, through AppData in isolated storage, under the test's own names.
    /// </summary>
    public class AppDataTests : IDisposable
    {
        static readonly string[] _fileNames = new string[] { "TestOptions.xml", "TestList.xml", "TestNeverSaved.xml" };

        public void Dispose()
        {
            using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                foreach (string fileName in _fileNames)
                {
                    if (isoStore.FileExists(fileName))
                        isoStore.DeleteFile(fileName);
                }
            }
        }

        [Fact]
        public void KeepsOptionsAndListAndFailsOnANameNeverSaved()
        {
            OptionsData options = new OptionsData();
            options.SaveFolder = "/music/downloads";
            AppData.Save(_fileNames[0], options);
            OptionsData readOptions = AppData.Read(_fileNames[0], new OptionsData()) as OptionsData;
            Assert.Equal("/music/downloads", readOptions.SaveFolder);

            ObservableCollection<DownloadData> list = new ObservableCollection<DownloadData>();
            DownloadData done = new DownloadData();
            done.VideoId = "abc";
            done.Path = "/music/downloads/Song.mp3";
            done.isOK = true;
            list.Add(done);
            list.Add(new DownloadData());
            AppData.Save(_fileNames[1], list);
            ObservableCollection<DownloadData> readList = AppData.Read(_fileNames[1], new ObservableCollection<DownloadData>()) as ObservableCollection<DownloadData>;
            Assert.Equal(2, readList.Count);
            Assert.Equal("abc", readList[0].VideoId);
            Assert.Equal("/music/downloads/Song.mp3", readList[0].Path);
            Assert.True(readList[0].isOK);
            Assert.False(readList[1].isOK);

            Assert.ThrowsAny<Exception>(delegate { AppData.Read(_fileNames[2], new OptionsData()); });
        }
    }
}
