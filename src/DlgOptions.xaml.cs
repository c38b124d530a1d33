/*
 * Options dialog that edits the shared save folder. It starts from the current value and writes
 * back only when OK succeeds.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Forms;

namespace YTDLUI
{
    public partial class DlgOptions : Window
    {
        App application;

        public DlgOptions()
        {
            InitializeComponent();

            application = System.Windows.Application.Current as App;
            this.Folder.Text = application.optionsData.SaveFolder;
        }

        private void ButtonBrowse_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.Description = "Select a default destination folder for your downloads:";
            // The browser starts at the typed path, so the user adjusts it instead of browsing
            // from scratch.
            dlg.SelectedPath = this.Folder.Text;
            dlg.ShowNewFolderButton = true;

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.Folder.Text = dlg.SelectedPath;
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            string path = this.Folder.Text;
            try
            {
                // Creating the folder here rejects a path that cannot exist before it is stored;
                // on failure the dialog stays open.
                DirectoryInfo di = new DirectoryInfo(path);
                if (!di.Exists)
                    di.Create();
            }
            catch (Exception ex)
            {
                string msg = string.Format("Unable to create a folder '{0}'." + Environment.NewLine + "{1}", path, ex.Message);
                System.Windows.MessageBox.Show(msg, "Error");
                return;
            }

            // The change lives only in memory until App saves the options at exit; Cancel leaves
            // it untouched.
            application.optionsData.SaveFolder = path;
            this.Close();
        }
    }
}
