using System;

namespace YTDLUI
{
    public class OptionsData
    {
        public string SaveFolder { get; set; }

        public void SetDefaultValues()
        {
            SaveFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
        }
    }
}
