using IXVEVO.BRCU.Utils;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;

namespace IXVEVO.BRCU
{
    /// <summary>
    /// LocaleMessages class that retrieves the xaml translation file
    /// </summary>
    public class LocaleMessages
    {
        #region members
        Logger _logger;
        public ResourceDictionary _dictionary;
        #endregion
        #region properties
        public string Language { get; private set; }
        public ResourceDictionary Dictionary { get { return _dictionary; } }
        #endregion

        #region public methods
        public LocaleMessages(Logger logger)
        {
            _logger = logger;
            //Load the language based on registry or current culture
            SetLanguageDictionary();
        }
      
        /// <summary>
        /// Sets the language dictionary based on test language or current culture
        /// </summary>
        private void SetLanguageDictionary()
        {
            string dictionaryName = null;
            const string fileExtension = ".xaml";
            string dictionaryPrefix = null;

            try
            {
                // Created before anything that can throw, so the fallback below can always set
                // Source.
                _dictionary = new ResourceDictionary();
                
                dictionaryPrefix = @"..\Resources\LocaleMessages\StringResources.";

                // Get the test language from the registry
                dictionaryName = getTestLanguage();
                if (dictionaryName == null)
                {
                   // Culture names such as "en-US" are lowercased to match file names like
                   // "StringResources.en-us.xaml".
                   dictionaryName = Thread.CurrentThread.CurrentUICulture.ToString();
                }
                dictionaryName = dictionaryPrefix + dictionaryName.ToLower() + fileExtension;
                // Setting Source loads the file at once, so a missing language file throws here
                // and the English file is used in its place.
                _dictionary.Source = new Uri(dictionaryName, UriKind.Relative);
            }
            catch(Exception ex)
            {
                dictionaryName = dictionaryPrefix + "en-us" + fileExtension;
                // If the English file is also missing this throws out of the constructor.
                _dictionary.Source = new Uri(dictionaryName, UriKind.Relative);
                _logger.Log("SetLanguageDictionary", ex);
            }
            // Holds the full relative path of the loaded file, not just the culture name.
            Language = dictionaryName;
        }

        /// <summary>
        /// Returns the registry override or null; null makes the caller use the UI culture.
        /// </summary>
        private string getTestLanguage()
        {
            // Get the test language from the registry
            string testLanguage = CommonUtils.GetTestLanguageFromRegistry();
            
            if (testLanguage != null)
            {
                return testLanguage;
            }
            //Default language
            return null;
        }
        #endregion
    }
}
