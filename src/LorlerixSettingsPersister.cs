/*
 * Loads the settings object from JSON held in the application settings, finds the setting for an
 * Outlook folder or account name, and writes changes back. For public folders, the folder path is
 * mapped to a settings key and the lookup climbs to parent folders until it finds a defined entry.
 * For other stores, the store name goes to the name lookup, which climbs the '/'-separated name
 * instead. The save methods first change the in-memory LorlerixSettings and then serialise all of
 * it into the settings store.
 */
using log4net;
using QuariNor;
using QuariNor.Properties;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Reflection;

namespace QuariNor
{
    public class LorlerixSettingsPersister
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public LorlerixSettings lorlerixSettings { get; set; }
        public static String publicFolder = "";

        public LorlerixSettingsPersister()
        {
            // Upgrade runs once: the flag is cleared and saved right after, so later starts skip
            // it.
            if (Settings.Default.callUpgrade)
            {
                Settings.Default.Upgrade();
                Settings.Default.callUpgrade = false;
                Settings.Default.Save();
            }
            // With login disabled, the built-in default JSON is used instead of the stored
            // parameters.
            if (Settings.Default.enableLogin)
            {
                lorlerixSettings = JsonConvert.DeserializeObject<LorlerixSettings>(Settings.Default.lorlerixConnectionParameters);
            } else
            {
                LOGGER.Debug("Use default connection parameters: "+ Settings.Default.lorlerixConnectionParametersDefault);
                lorlerixSettings = JsonConvert.DeserializeObject<LorlerixSettings>(Settings.Default.lorlerixConnectionParametersDefault);
            }
            
            // Throws if the deserialized JSON has no lorlerixSettings list.
            if (LOGGER.IsDebugEnabled)
                LOGGER.Debug("Available accounts: " + string.Join(", ", lorlerixSettings.lorlerixSettings.Select(setting => setting.accountName)));
        }

        /// <summary>
        /// Writes the whole settings object, not just the changed entry, so earlier in-memory
        /// changes such as the logged-in user are saved along with it.
        /// </summary>
        internal void saveLorlerixSettings()
        {
            String lorlerixConnectionParameters = JsonConvert.SerializeObject(lorlerixSettings);
            Settings.Default.lorlerixConnectionParameters = lorlerixConnectionParameters;
            Settings.Default.Save();
        }

        internal LorlerixSetting loadLorlerixSettings(MAPIFolder currentFolder)
        {
            using (DisposableCom<Store> store = new DisposableCom<Store>(currentFolder.Store, "store"))
            {
                LOGGER.Debug("Load account for folder " + currentFolder.Name + ", Store: " + store.resource.DisplayName + ", path: " + currentFolder.FolderPath);
                LOGGER.Debug("Store type: " + store.resource.ExchangeStoreType + " for store " + store.resource.DisplayName);
                // Only Exchange public folders use the folder path as the key; all other stores
                // use the store's display name.
                if (store.resource.ExchangeStoreType.Equals(OlExchangeStoreType.olExchangePublicFolder))
                {
                    // Example: path \\Public Folders\Sales\EU in store Public Folders, with
                    // publicFolder empty, becomes \\\Sales\EU and then Sales\EU.
                    var replacePath = currentFolder.FolderPath.Replace(store.resource.DisplayName, publicFolder).Replace(@"\\\", "");
                    LOGGER.Debug("olExchangePublicFolder - Folder path: " + string.Join("/", replacePath));
                    // getLorlerixSetting adds an empty entry for every path it misses, so walking
                    // up the tree leaves undefined entries behind.
                    LorlerixSetting lorlerixSetting = lorlerixSettings.getLorlerixSetting(replacePath);
                    try
                    {
                        // An undefined entry sends the search to the parent folder; at the top,
                        // where Parent is null, the undefined entry is returned.
                        if (!lorlerixSetting.isDefined())
                            using (var parent = new DisposableCom<dynamic>(currentFolder.Parent, "parent"))
                                if (parent.resource != null)
                                    return loadLorlerixSettings(parent.resource);
                        LOGGER.Debug("Found setting for path: " + string.Join("/", replacePath) + ", setting: " + lorlerixSetting.accountName + ", key defined: " + (lorlerixSetting.apiToken.Length > 0));
                        return lorlerixSetting;
                    }
                    catch (System.Exception) {
                        return lorlerixSetting;
                    }
                } else
                {
                    LOGGER.Debug("Not olExchangePublicFolder: " + store.resource.DisplayName);
                    return loadLorlerixSettings(store.resource.DisplayName);
                }
            }
        }

        internal LorlerixSetting loadLorlerixSettings(string accountName)
        {
            LOGGER.Debug("Load account for account name " + accountName);

            LorlerixSetting lorlerixSetting = lorlerixSettings.getLorlerixSetting(accountName);
            // Example: if a/b/c is undefined, a/b is tried, then a; a name without '/' stops after
            // one lookup, whether or not it is defined.
            string[] pathArray = accountName.Split('/');

            // Each miss on the way up adds a blank entry for that name through getLorlerixSetting.
            if (!lorlerixSetting.isDefined() && pathArray.Length > 1)
                return loadLorlerixSettings(string.Join("/", pathArray.Take(pathArray.Length - 1)));
            
            LOGGER.Debug("Found setting for account: "+accountName + ", setting: "+lorlerixSetting.accountName +", key defined: "+ (lorlerixSetting.apiToken.Length > 0));
            return lorlerixSetting;
        }

        /// <summary>
        /// Merges the entry into the list, then persists everything.
        /// </summary>
        internal void saveLorlerixSetting(LorlerixSetting lorlerixSetting)
        {
            lorlerixSettings.saveLorlerixSetting(lorlerixSetting);
            saveLorlerixSettings();
        }

        internal void removeLorlerixSetting(string accountName)
        {
            lorlerixSettings.removeLorlerixSetting(accountName);
            saveLorlerixSettings();
        }

        public Boolean isConfigured()
        {
            return lorlerixSettings.isConfigured();
        }

        internal string loadLoggedInUser ()
        {
            return lorlerixSettings.loggedInUser;
        }

        /// <summary>
        /// Only changes memory; it is persisted on the next saveLorlerixSettings.
        /// </summary>
        internal void saveLoggedInUser (String loggedInUser)
        {
            lorlerixSettings.loggedInUser = loggedInUser;
        }
    }
}
