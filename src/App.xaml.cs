/*
 * Keeps the app-wide options and download list. It loads both from per-user isolated storage as
 * XML at startup and writes them back at exit. The constructor creates empty defaults and hooks
 * the startup and exit events. Reading replaces those objects with deserialized ones, and falls
 * back to defaults when a file is missing, empty or unreadable. AppData does the XmlSerializer
 * work and picks the type from the runtime type of the object passed in.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;

namespace YTDLUI
{
    public partial class App : Application
    {
        static readonly string _optionsFileName = "OptionsData.xml";
        static readonly string _listFileName = "ListData.xml";

        public ObservableCollection<DownloadData> listData;
        public OptionsData optionsData;

        public App() : base()
        {
            Startup += new StartupEventHandler(AppStartUp);
            Exit += new ExitEventHandler(AppExit);

            optionsData = new OptionsData();
            listData = new ObservableCollection<DownloadData>();
        }

        public void AppStartUp(object sender, StartupEventArgs e)
        {
            // The main window is created only after this handler returns, so both reads below
            // finish before MainWindow binds to listData.
            App.Current.StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);

            this.ReadOptionsData();
            this.ReadListData();
        }

        void ReadOptionsData()
        {
            Object data = null;
            try
            {
                // On a first run, Read opens an empty file, so deserializing throws. The catch
                // swallows it, data stays null, and the finally block applies defaults.
                data = AppData.Read(_optionsFileName, optionsData);
                if (data != null)
                    optionsData = data as OptionsData;
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // Defaults are also applied when a file loads but holds no save folder.
                if (data == null || string.IsNullOrEmpty(optionsData.SaveFolder))
                    optionsData.SetDefaultValues();
            }
        }

        void ReadListData()
        {
            Object data = null;
            try
            {
                data = AppData.Read(_listFileName, listData);
                if (data != null)
                    listData = data as ObservableCollection<DownloadData>;
            }
            catch (Exception ex)
            {
            }
            finally
            {
                if (data == null)
                    listData.Clear();
            }
        }

        void AppExit(object sender, ExitEventArgs e)
        {
            // Each save swallows its own exception, so a failure writing the options file does not
            // stop the list from being saved.
            this.SaveData(_optionsFileName, optionsData);
            this.SaveData(_listFileName, listData);
        }

        void SaveData(string fileName, Object data)
        {
            try
            {
                AppData.Save(fileName, data);
            }
            catch (Exception ex)
            {
            }
        }
    }

    public class AppData
    {
        public static Object Read(string fileName, Object target)
        {
            Object data = null;

            // The target is used only for its runtime type; its contents are neither read nor
            // changed.
            Type type = target.GetType();
            XmlSerializer serializer = new XmlSerializer(type);

            using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                // OpenOrCreate turns a missing file into an empty one, so the failure shows up in
                // Deserialize rather than here.
                using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(fileName,
                    FileMode.OpenOrCreate, FileAccess.Read, isoStore))
                {
                    using (XmlReader reader = XmlReader.Create(stream))
                    {
                        data = serializer.Deserialize(reader);
                    }
                }
            }
            return data;
        }

        public static void Save(string fileName, Object obj)
        {
            Type type = obj.GetType();
            XmlSerializer serializer = new XmlSerializer(type);

            using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(fileName,
                    FileMode.Create, FileAccess.Write, isoStore))
                {
                    using (XmlWriter writer = XmlWriter.Create(stream))
                    {
                        serializer.Serialize(writer, obj);
                    }
                }
            }
        }
    }
}
