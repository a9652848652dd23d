/*
 * Reads localized strings from the running WPF application's merged resource dictionaries and
 * loads language files into them. Add appends a file as a new dictionary, Reload moves a loaded
 * one to the end of the list, and GetString looks up a key. Add and Reload need
 * Application.Current, while GetString falls back to the key itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace GarvaNor
{
    public class LangHelper
    {
        public static string GetString(string key)
        {
            try
            {
                // FindResource throws for a missing key, and this line also fails when
                // Application.Current is null or the resource isn't a string. Each of these cases
                // returns the key, so the caller sees the key text in place of a translation.
                return (string)System.Windows.Application.Current.FindResource(key);
            }
            catch
            {
                return key;
            }
        }

        /// <summary>
        /// 取得微軟語系名稱
        /// </summary>
        public static string SystemCultureName
        {
            get { return System.Globalization.CultureInfo.InstalledUICulture.Name; }
        }

        /// <summary>
        /// 取得語系
        /// </summary>
        public static string SystemLanguageName
        {
            get { return System.Globalization.CultureInfo.InstalledUICulture.TwoLetterISOLanguageName; }
        }

        public static void Reload(string langFile)
        {
            List<ResourceDictionary> list = new List<ResourceDictionary>();
            foreach (ResourceDictionary d in System.Windows.Application.Current.Resources.MergedDictionaries)
            {
                list.Add(d);
            }

            // Inline dictionaries have no Source; a file that is not loaded is left alone.
            ResourceDictionary dict = list.FirstOrDefault(d => d.Source != null && string.Compare(d.Source.OriginalString, langFile, true) == 0);
            if (dict == null)
                return;
            // Removing and re-adding puts the dictionary last. In WPF, later merged dictionaries
            // win for the same key, so its strings take precedence again.
            System.Windows.Application.Current.Resources.MergedDictionaries.Remove(dict);
            System.Windows.Application.Current.Resources.MergedDictionaries.Add(dict);
        }

        /// <summary>
        /// 載入語系
        /// </summary>
        /// <param name="langFile"></param>
        public static void Add(string langFile)
        {
            ResourceDictionary dict = new ResourceDictionary()
            {
                Source = new Uri(langFile, UriKind.RelativeOrAbsolute)
            };
            // Earlier dictionaries stay loaded, and the new one goes last, so its keys override
            // theirs. Setting Source loads the file at once, so a bad path throws here.
            System.Windows.Application.Current.Resources.MergedDictionaries.Add(dict);
        }
    }
}
