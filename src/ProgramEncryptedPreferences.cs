/*
 * Provides a preferences store that is loaded on first access from an encrypted XML file in the
 * application data folder. The store writes itself back to that file on every change it reports.
 */
using System;
using System.IO;

using Concept.Utils;

namespace OStudioFramework
{
    public static class ProgramEncryptedPreferences
    {
        public const string Root = "Root";
        public const string EncryptePreferenceFileExtension = ".sso";
        private static XmlAdvancedDataStore _xmlAdvancedDataStore;

        public static string FilePath
        {
            // For example, an application name "X" gives ApplicationDataPath combined with
            // "X.sso".
            get { return Path.Combine(ConceptUtilsUtils.ApplicationDataPath, Path.ChangeExtension(ConceptUtilsUtils.ApplicationName, EncryptePreferenceFileExtension)); }
        }

        public static IDataStoreNode EncryptedPreferences
        {
            get
            {
                // The first access loads the store; later accesses return the same instance.
                if (_xmlAdvancedDataStore == null)
                    LoadFromFile();

                return _xmlAdvancedDataStore;
            }
        }

        private static void LoadFromFile()
        {
            // Detaches the old store and clears its Changed flag, so a replaced store no longer
            // writes the file.
            if (_xmlAdvancedDataStore != null)
            {
                _xmlAdvancedDataStore.Change.Event -= XmlAdvancedDataStoreChange;
                _xmlAdvancedDataStore.Changed = false;
            }

            _xmlAdvancedDataStore = new XmlAdvancedDataStore(Root);
            _xmlAdvancedDataStore.EncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";

            // A missing file leaves the new store with only its root; a load failure is logged and
            // not rethrown.
            if (File.Exists(FilePath))
                try { _xmlAdvancedDataStore.LoadFromFile(FilePath); }
                catch (Exception ex) { OStudioUtils.Logger.WriteLine("Failed to open ProgramEncryptedPreferences. Message {0}", ex.ToString()); }

            // Subscribed after loading; every later change event writes the whole store to
            // FilePath.
            _xmlAdvancedDataStore.Change.Event += XmlAdvancedDataStoreChange;
        }

        private static void XmlAdvancedDataStoreChange(object sender, EventArgs e)
        {
            _xmlAdvancedDataStore.SaveToFile(FilePath);
        }
    }
}
