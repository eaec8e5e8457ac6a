/*
 * Looks up localized strings by tag from translation data, loading it lazily from a per-version
 * cache file or a bundled default asset. When the data is marked parsed, a save is scheduled and
 * runs on the next lookup, writing the data to the cache file. The static flags _isParsed,
 * _saveToFile and _isSaving set the order of that work. Cache files from other versions are
 * deleted on load.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Resources;
using Tornelia.Stone.Utils;
using Newtonsoft.Json;
using UnityEngine;

namespace Questland
{
    public class Translation : Tornelia.Stone.Network.DataObject<TranslationData>
    {
        private static bool _isParsed;
        
        private static bool _saveToFile = false;
        private static bool _isSaving;
        
        public Translation() {}

        private const string FILE_NAME = "localization.dat";
        private const string DEFAULT_NAME = "Localization/default";
        
        /// <summary>
        /// The bundle version is appended directly to the base name, giving one cache file per
        /// build.
        /// </summary>
        private static string FileName => FILE_NAME + GameMaster.BundleVersion;
        
        public static bool TestKeys;
        
        public static bool IsParsed
        {
            get => _isParsed;
            // Setting true also schedules a save to the cache file on the next lookup.
            set
            {
                _isParsed = value;
                if (_isParsed)
                    _saveToFile = true;
            }
        }
        
        private Dictionary<string, string> Translations => Data.Translations;
        
        public string Get(LexiconTags tag)
        {
            return GetByTextTag(tag.ToString());
        }

        /// <summary>
        /// A lookup made during a save goes straight to the data, so it cannot start another save
        /// or load. Otherwise any pending save runs first, then a load if the data is not parsed
        /// yet.
        /// </summary>
        public string GetByTextTag(string textTag)
        {
            if (_isSaving)
                return GetFromData(textTag, false);

            if (_saveToFile)
                SaveToFile();
            
            if (!_isParsed)
                ReadFromFile();

            return GetFromData(textTag, true);
        }

        /// <summary>
        /// Found keys return their text, or "###" for all of them when TestKeys is set. If
        /// Translations is null, the result is the empty starting value of key, or "###". Missing
        /// keys return the tag itself, with a warning only after parsing and when errors are
        /// requested.
        /// </summary>
        private string GetFromData(string textTag, bool notifyError)
        {
            string key = string.Empty;
            if (Translations == null || Translations.TryGetValue(textTag, out key))
                return TestKeys ? "###" : key;

            if (IsParsed && notifyError)
                GLog.Warning("no localisation for key " + textTag);
            return textTag;
        }

        /// <summary>
        /// Drops the parsed state and base data, then reloads from the cache file or the bundled
        /// default.
        /// </summary>
        public override void Clean()
        {
            _isParsed = false;
            
            base.Clean();
            
            ReadFromFile();
        }

        private void SaveToFile()
        {
            if (!_saveToFile || _isSaving)
                return;
            
            string text = null;
            try
            {
                text = JsonConvert.SerializeObject(Data);
            }
            catch { }

            // A failed or empty serialization writes nothing but still clears the pending-save
            // flag.
            if (!string.IsNullOrEmpty(text))
            {
                _isSaving = true;
                FileStorage.Default.SaveFile(FileName, text);
                _isSaving = false;
            }

            _saveToFile = false;
        }
        
        private void ReadFromFile()
        {
            if (_isParsed)
                return;
            
            RemoveOldFiles();

            string json = FileStorage.Default.LoadText(FileName);
            
            // Falls back to the bundled default when the cache file is missing or empty.
            if (string.IsNullOrEmpty(json))
            {
                TextAsset data = Resources.Load<TextAsset>(DEFAULT_NAME);
                if (data != null)
                    json = data.text;
            }
            
            if (string.IsNullOrEmpty(json))
            {
                GLog.Error("cannot read localization file: " + FILE_NAME);
                // Leaves _isParsed false, so the next lookup tries to load again.
                return;
            }

            TranslationData translationData = null;
            try
            {
                translationData = JsonConvert.DeserializeObject<TranslationData>(json);
            }
            catch { }
            
            // Unparsable JSON gives empty data, yet it still counts as parsed, so lookups return
            // their tags.
            UpdateData(translationData ?? new TranslationData());

            _isParsed = true;
        }

        /// <summary>
        /// Deletes every root storage file whose name starts with the base name, except the current
        /// version's file.
        /// </summary>
        private static void RemoveOldFiles()
        {
            HashSet<string> files = new HashSet<string>(FileStorage.Default.GetFilesForDirectory(string.Empty));
            string currentFileName = FileName;
            foreach (string filePath in files)
            {
                if (!filePath.StartsWith(FILE_NAME) || filePath == currentFileName)
                    continue;

                FileStorage.Default.RemoveFile(filePath);
            }
        }
    }
}
