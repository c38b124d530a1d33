using System;
using System.ComponentModel;

namespace YTDLUI
{
    /// <summary>
    /// One row of the list; Path is set once the title is known, after the row is shown.
    /// </summary>
    public class DownloadData : INotifyPropertyChanged
    {
        string path;

        public event PropertyChangedEventHandler PropertyChanged;

        public string VideoId { get; set; }
        public bool isOK;

        public string Path
        {
            get { return path; }
            set
            {
                path = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Path"));
            }
        }
    }
}
