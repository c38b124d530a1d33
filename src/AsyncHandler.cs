/*
 * Runs one download request from the launch arguments to a finished MP3 row in the shared list.
 * The constructor does all its work on the caller's thread. It pulls the id from the second
 * argument, adds a row through the UI dispatcher, and finds that row's controls. It then asks
 * Loader for the title and formats and starts an asynchronous download. WebClient callbacks update
 * the row through the dispatcher, and completion converts the file and reveals the play button.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using YTDLLogic;

namespace YTDLUI
{
    public class AsyncHandler
    {
        delegate void UpdateListViewDelegate(string videoId);
        delegate void GetControlsDelegate();
        delegate void ProgressChangedDelegate(DownloadProgressChangedEventArgs e);
        delegate void CompleteUpdateDelegate();
        delegate void OutDelegate(string message, params object[] list);

        int downvertId;
        bool changeVisibility;
        Loader loader;

        //UI components
        DownloadData newItem;
        Button buttonPlay;
        TextBlock textInfo;
        ProgressBar progressBar;
        ListView listView;
        App application;

        public AsyncHandler(int downvertId, string[] args, ListView listView)
        {
            this.downvertId = downvertId;

            application = Application.Current as App;
            this.listView = listView;
            changeVisibility = true;

            // Argument errors from GetVideoId escape the constructor;
            // MainWindow.RequestDownvertAsync shows them in a message box.
            this.Handle(args);
        }

        void Handle(string[] args)
        {
            // Retrieve query
            string videoId = GetVideoId(args);

            // Out retrieved query
            listView.Dispatcher.Invoke(new UpdateListViewDelegate(UpdateListView), new object[] { videoId });

            // Get controls
            listView.Dispatcher.Invoke(new GetControlsDelegate(GetControls), new object[] { });

            // Do the work
            DoWork(videoId);
        }

        string GetVideoId(string[] args)
        {
            // Exactly two arguments are required, and the second must be at least as long as the
            // protocol prefix.
            if (args.Length != 2 || string.IsNullOrEmpty(args[1]) || args[1].Length < Loader.protocolName.Length)
                throw new ApplicationException("Invalid command-line parameters.");

            int start = args[1].IndexOf(Loader.protocolName, StringComparison.InvariantCultureIgnoreCase);
            // The prefix must begin the string, compared ignoring case; finding it at any later
            // position is rejected.
            if (start != 0)
                throw new ApplicationException(string.Format("No protocol name '{0}' was specified in the command-line parameter '{1}'.", Loader.protocolName, args[1]));

            // Only the prefix is stripped, so for an argument made of the prefix followed by an
            // id, the id alone is returned, unchecked.
            return args[1].Remove(0, Loader.protocolName.Length);
        }

        void UpdateListView(string videoId)
        {
            newItem = new DownloadData();
            newItem.VideoId = videoId;
            newItem.isOK = false;

            // Inserting at the front and selecting index 0 lets GetControls find this row by
            // SelectedIndex. UpdateLayout makes the row container exist before that lookup.
            application.listData.Insert(0, newItem);
            listView.SelectedIndex = 0;
            listView.UpdateLayout();
        }

        void GetControls()
        {
            ListViewItem item = listView.ItemContainerGenerator.ContainerFromIndex(listView.SelectedIndex) as ListViewItem;

            GridViewRowPresenter presenter = this.FindVisualChild<GridViewRowPresenter>(item);

            // Children 1 and 2 of the row presenter are the cells of the second and third grid
            // columns, whose templates contain the named elements.
            ContentPresenter content = VisualTreeHelper.GetChild(presenter, 1) as ContentPresenter;
            textInfo = content.ContentTemplate.FindName("textInfo", content) as TextBlock;
            progressBar = content.ContentTemplate.FindName("progressBar", content) as ProgressBar;

            content = VisualTreeHelper.GetChild(presenter, 2) as ContentPresenter;
            buttonPlay = content.ContentTemplate.FindName("buttonPlay", content) as Button;

            buttonPlay.Visibility = System.Windows.Visibility.Collapsed;
            textInfo.Visibility = System.Windows.Visibility.Visible;
            textInfo.Text = "Downloading...";
            // The bar is the column width minus 12; with the Location column at its initial 200,
            // this gives 188.
            progressBar.Width = (listView.View as GridView).Columns[1].Width - 12;
        }

        /// <summary>
        /// Depth-first search that checks each child before descending into it, returning the first
        /// descendant of type T or null.
        /// </summary>
        T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is T)
                {
                    return (T)child;
                }
                else
                {
                    T childOfChild = FindVisualChild<T>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        void DoWork(string videoId)
        {
            try
            {
                loader = new Loader();

                loader.VideoId = videoId;
                this.CheckFolderOk();

                loader.SaveFolder = application.optionsData.SaveFolder;

                loader.QueryForTitle();
                loader.QueryForFormats();

                // The row stores the audio path, not the video path, so the play and location
                // actions target the converted file.
                newItem.Path = loader.SaveAudioPath;

                this.DownloadVideoFile();

            }
            catch (Exception ex)
            {
                InvokeOut("Error: {0}", ex.Message);
            }
        }

        void CheckFolderOk()
        {
            string folder = application.optionsData.SaveFolder;
            try
            {
                DirectoryInfo di = new DirectoryInfo(folder);
                if (!di.Exists)
                    di.Create();
            }
            catch (Exception ex)
            {
                string err = string.Format("Unable to create a folder '{0}'. {1}", folder, ex.Message);
                throw new ApplicationException(err);
            }
        }

        void DownloadVideoFile()
        {
            WebClient webClient = new WebClient();
            webClient.DownloadProgressChanged += this.OnDownloadProgressChanged;
            webClient.DownloadFileCompleted += this.OnDownloadFileCompleted;

            // Returns at once. Progress and completion arrive later through the handlers, which
            // marshal their UI work through the dispatcher.
            webClient.DownloadFileAsync(new Uri(loader.rightFormat.DownloadUrl), loader.SaveVideoPath);
        }

        void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            listView.Dispatcher.Invoke(new ProgressChangedDelegate(ProgressChanged), new object[] { e });
        }

        void ProgressChanged(DownloadProgressChangedEventArgs e)
        {
            if (changeVisibility)
            {
                progressBar.Visibility = System.Windows.Visibility.Visible;
                textInfo.Visibility = System.Windows.Visibility.Visible;
                changeVisibility = false;
            }

            // WebClient's own whole percents: 0 while the length is unknown, 100 for an empty file.
            double progress = e.ProgressPercentage;
            progressBar.Value = progress;
            textInfo.Text = string.Format("{0} %", progress);
        }

        void OnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                // Error and cancellation become exceptions, so the single catch below reports
                // every failure the same way.
                if (e.Error != null)
                    throw new ApplicationException("Unable to download.");

                if (e.Cancelled)
                    throw new ApplicationException("Download cancelled.");

                // Conversion runs on the callback's thread; if it throws, isOK stays false and the
                // row shows the error.
                loader.Convert2Mp3();

                // UI update.
                this.InvokeCompleteUpdate();
            }
            catch (Exception ex)
            {
                InvokeOut("Error: {0}", ex.Message);
                return;
            }
        }

        void CompleteUpdate()
        {
            buttonPlay.Visibility = System.Windows.Visibility.Visible;
            progressBar.Visibility = System.Windows.Visibility.Hidden;
            textInfo.Visibility = System.Windows.Visibility.Hidden;
            // Marks the row finished, so closing the window keeps it in the saved list.
            newItem.isOK = true;
        }

        void InvokeCompleteUpdate()
        {
            listView.Dispatcher.Invoke(new CompleteUpdateDelegate(CompleteUpdate), new object[] { });
        }

        void Out(string message, params object[] list)
        {
            progressBar.Visibility = System.Windows.Visibility.Hidden;
            textInfo.Visibility = System.Windows.Visibility.Visible;
            textInfo.Text = string.Format(message, list);
        }

        void InvokeOut(string message, params object[] list)
        {
            // The message and the argument array travel as Out's two parameters, so the array
            // arrives intact as the params list.
            listView.Dispatcher.Invoke(new OutDelegate(Out), new object[] { message, list });
        }
    }
}
