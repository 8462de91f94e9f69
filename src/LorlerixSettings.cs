/*
 * Holds the per-account settings plus the logged-in user and the language, and is serialised as a
 * whole into the application settings. Accounts are matched by exact name. A lookup adds a blank
 * entry when no name matches, while save and remove only change entries that already exist.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace QuariNor
{
    /// <summary>
    /// Entity which contains the settings.
    /// </summary>
    public class LorlerixSettings
    {
        //Mapping between folder and apiKey/ category model
        public List<LorlerixSetting> lorlerixSettings { get; set; } = new List<LorlerixSetting>();
        /// <summary>
        /// Kept in memory here and stored only when the whole object is serialised.
        /// </summary>
        public String loggedInUser { get; set; }
        //Default option for the language

        public Language language { get; set; } = Language.GERMAN(Globals.LorlerixOutlookAddon.translation);

        public LorlerixSettings()
        {
        }

        /// <summary>
        /// True once any single entry has both a category model id and an API token; an empty list
        /// gives false.
        /// </summary>
        public Boolean isConfigured ()
        {
            Boolean isConfigured = false;
            foreach (LorlerixSetting lorlerixSetting in this.lorlerixSettings)
            {
                if (lorlerixSetting.isDefined())
                {
                    isConfigured = true;
                }
            }
            return isConfigured;
        }

        public LorlerixSetting getLorlerixSetting (String accountName)
        {
            LorlerixSetting lorlerixSetting = null;

            // The loop does not stop at a match, so if names repeat, the last matching entry wins.
            foreach (LorlerixSetting setting in this.lorlerixSettings)
            {
                if (setting.accountName.Equals(accountName)) {
                    lorlerixSetting = setting;
                }
            }

            // On a miss a blank entry is added, so callers always get a non-null setting and the
            // list grows by one.
            if (lorlerixSetting == null)
            {
                lorlerixSetting = new LorlerixSetting();
                lorlerixSetting.accountName = accountName;
                this.lorlerixSettings.Add(lorlerixSetting);
            }

            return lorlerixSetting;
        }

        /// <summary>
        /// Copies the token, the model id and four flags onto each entry with the same name; with
        /// no match nothing changes and nothing is added.
        /// </summary>
        public void saveLorlerixSetting(LorlerixSetting newLorlerixSetting)
        {
            foreach (LorlerixSetting lorlerixSetting in this.lorlerixSettings)
            {
                if (lorlerixSetting.accountName.Equals(newLorlerixSetting.accountName))
                {
                    lorlerixSetting.apiToken = newLorlerixSetting.apiToken;
                    lorlerixSetting.categoryModelId = newLorlerixSetting.categoryModelId;
                    lorlerixSetting.searchIsActivated = newLorlerixSetting.searchIsActivated;
                    lorlerixSetting.routingIsActivated = newLorlerixSetting.routingIsActivated;
                    lorlerixSetting.finishMessageDirectory = newLorlerixSetting.finishMessageDirectory;
                    lorlerixSetting.finishMessageButton = newLorlerixSetting.finishMessageButton;
                }
            }
        }

        /// <summary>
        /// The entry stays in the list but is no longer defined, so isConfigured and the parent
        /// lookups treat it as unset.
        /// </summary>
        public void removeLorlerixSetting(String accountName)
        {
            foreach (LorlerixSetting lorlerixSetting in this.lorlerixSettings)
            {
                if (lorlerixSetting.accountName.Equals(accountName))
                {
                    lorlerixSetting.apiToken = "";
                    lorlerixSetting.categoryModelId = "";
                    lorlerixSetting.searchIsActivated = false;
                }
            }
        }
    }
}
