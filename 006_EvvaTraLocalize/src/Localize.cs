using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace EvvaTra.Localize
{
    public class Localize
    {
        private string filepath = "";
        /// <summary>
        /// The path is only read on the first translate call, not here.
        /// </summary>
        public Localize(string JsonFIlePath)
        {
            this.filepath = JsonFIlePath;
        }

        public string transilate(string Word2BeTransilate, bool ToLocal = true)
        {
            if (!ToLocal)
                return Word2BeTransilate;
            // A missing file is looked for again on the next call. A file that does not load shows
            // its error once and leaves the list empty, so English is shown from then on.
            if (LanguageBuffer.TransilatorList == null)
                LoadJsonTransilations();
            if (LanguageBuffer.TransilatorList == null)
                return Word2BeTransilate; //display english
            foreach (Transilator transilator in LanguageBuffer.TransilatorList)
            {
                // Matching ignores case and surrounding spaces, and the first match in file order
                // wins when entries repeat.
                if (transilator.English.ToUpper().Trim() == Word2BeTransilate.ToUpper().Trim())  // translate string
                    return transilator.Local; 

            }
            return Word2BeTransilate; //display english

        }


        private void LoadJsonTransilations()
        {
            try
            {
                if (System.IO.File.Exists(filepath))
                    using (StreamReader stream = new System.IO.StreamReader(filepath))
                    {
                        LanguageBuffer.TransilatorList = JsonConvert.DeserializeObject<List<Transilator>>(stream.ReadToEnd());
                    }
                else
                    LanguageBuffer.TransilatorList = null;
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); LanguageBuffer.TransilatorList = new List<Transilator>(); }
        }
    }

    public class Transilator
    {
        public string English;
        public string Local;

    }

    /// <summary>
    /// One list shared by every Localize instance: whichever instance loads first decides the file
    /// used by all.
    /// </summary>
    public static class LanguageBuffer
    {
        public static List<Transilator> TransilatorList = null;
    }
}
