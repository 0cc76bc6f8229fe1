/*
 * Translates UI text through a localize.json file in the application folder, using
 * Settings.IsLocalLanguage to choose the direction.
 */
using System;
using EvvaTra.Localize;


namespace CalmeVia.Global
{
    public static class Transilator
    {
        static string path = AppDomain.CurrentDomain.BaseDirectory + "\\localize.json";
        static Localize localize=new Localize(path);

        public static string Transilate(string text)
        {
            try
            {
                return localize.transilate(text, Settings.IsLocalLanguage);
            }
            catch(Exception)
            {
                // Any failure falls back to showing the untranslated text.
                return text;
            }
           
        }
        
    }
}
