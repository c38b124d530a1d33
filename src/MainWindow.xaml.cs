/*
 * Main window that shows the shared download list and starts a background download for the launch
 * arguments once loaded. It sizes the list's three columns and redistributes them when the window
 * is resized. During header drags it keeps each column at or above its starting width, and keeps
 * the Actions column fixed. Row actions open the file or reveal it in Explorer. Closing drops
 * unfinished rows before App saves the list.
 */
using System;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace YTDLUI
{
    public partial class MainWindow : Window
    {
        App application;
        int downvertId;
        /// <summary>
        /// These starting widths also serve as the minimum widths enforced while dragging headers.
        /// </summary>
        private static readonly double ColumnNameWidth = 266;
        private static readonly double ColumnLocationWidth = 200;
        private static readonly double ColumnActionsWidth = 130;

        public MainWindow()
        {
            InitializeComponent();

            SetColumnsWidth();
            // Passing true means drag events are received even after the header thumbs mark them
            // handled.
            listView.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(Thumb_DragDelta), true);

            application = Application.Current as App;
            downvertId = 0;
            // Binding happens after App's startup read, so this is the loaded collection and not
            // the one it replaced.
            listView.ItemsSource = application.listData;
        }

        private void SetColumnsWidth()
        {
            GridView gridView = listView.View as GridView;
            gridView.Columns[0].Width = ColumnNameWidth;
            gridView.Columns[1].Width = ColumnLocationWidth;
            gridView.Columns[2].Width = ColumnActionsWidth;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string[] args = Environment.GetCommandLineArgs();
            RequestDownvert(args);
        }

        public void RequestDownvert(string[] args)
        {
            // Each request gets its own thread because AsyncHandler runs its queries synchronously
            // in its constructor.
            Thread thread = new Thread(RequestDownvertAsync);
            thread.Start(args);
        }

        public void RequestDownvertAsync(object args)
        {
            try
            {
                // Interlocked keeps ids distinct when several requests start at once.
                Interlocked.Increment(ref downvertId);
                AsyncHandler handler = new AsyncHandler(downvertId, args as string[], this.listView);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Hyperlink_Click(Object sender, RoutedEventArgs e)
        {
            DlgOptions optDlg = new DlgOptions();
            optDlg.ShowDialog();
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            DownloadData data;
            // Going from the end lets RemoveAt run without shifting rows not yet visited.
            // Unfinished rows are dropped, so they are not saved at exit.
            for (int i = application.listData.Count - 1; i > -1; i--)
            {
                data = application.listData[i];
                if (!data.isOK)
                    application.listData.RemoveAt(i);
            }
            Close();
        }

        private void BtnClearList_Click(object sender, RoutedEventArgs e)
        {
            application.listData.Clear();
        }

        private void LocationHyperlink_Click(object sender, MouseButtonEventArgs e)
        {
            DownloadData data = (sender as FrameworkElement).DataContext as DownloadData;
            if (File.Exists(data.Path))
            {
                ProcessStartInfo psi = new ProcessStartInfo("explorer.exe");
                psi.WindowStyle = ProcessWindowStyle.Normal;
                // Explorer's /select switch opens the containing folder with the file highlighted;
                // the quotes keep paths with spaces intact.
                psi.Arguments = string.Format("/select,\"{0}\"", data.Path);
                Process.Start(psi);
            }
            else
            {
                MessageBox.Show(string.Format("The file \"{0}\" was moved to another location or deleted.", data.Path), "Unable to locate the file", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void ButtonAction_Click(object sender, RoutedEventArgs e)
        {
            DownloadData data = (sender as FrameworkElement).DataContext as DownloadData;
            if (File.Exists(data.Path))
            {
                ProcessStartInfo psi = new ProcessStartInfo(data.Path);
                psi.WindowStyle = ProcessWindowStyle.Normal;
                Process.Start(psi);
            }
            else
            {
                MessageBox.Show(string.Format("The file \"{0}\" was moved to another location or deleted.", data.Path), "Unable to play the file", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged)
            {
                GridView gridView = listView.View as GridView;
                // After subtracting 44, Actions stays at 130, Location takes 43% of the rest and
                // Name takes the remainder. An 800-wide window gives 756, so Location is 269.18
                // and Name is 356.82.
                double fullWidth = e.NewSize.Width - 44;
                gridView.Columns[2].Width = ColumnActionsWidth;
                gridView.Columns[1].Width = (fullWidth - gridView.Columns[2].Width) * 0.43;
                gridView.Columns[0].Width = fullWidth - ColumnActionsWidth - gridView.Columns[1].Width;
            }
        }

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            GridViewColumnHeader header = (e.OriginalSource as Thumb).TemplatedParent as GridViewColumnHeader;
            if (header == null)
                return;

            double minWidth = 0;
            // Columns are matched by header text, so a header whose text differs from these three
            // is left unclamped.
            switch (header.Column.Header as string)
            {
                case "Name" :
                    minWidth = ColumnNameWidth;
                    break;
                case "Location" :
                    minWidth = ColumnLocationWidth;
                    break;
                case "Actions" :
                    minWidth = ColumnActionsWidth;
                    break;
                default :
                    return;
            }

            if (header.Column.ActualWidth < minWidth)
                header.Column.Width = minWidth;

            // The Actions column is held at exactly its starting width, while the other two may
            // only grow.
            if (ColumnActionsWidth == minWidth && header.Column.ActualWidth > minWidth)
                header.Column.Width = minWidth;
        }
    }
}
