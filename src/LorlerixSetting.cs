using QuariNor.Properties;
using System;

namespace QuariNor
{
    /// <summary>
    /// One account or folder path's connection; defined only with both a category model id and an
    /// API token.
    /// </summary>
    public class LorlerixSetting
    {
        public String accountName { get; set; }
        public String categoryModelId { get; set; }
        public String apiToken { get; set; }
        public Boolean searchIsActivated { get; set; }
        public Boolean syncCategoriesIsActivated { get; set; }
        public Boolean routingIsActivated { get; set; }
        public Boolean finishMessageDirectory { get; set; }
        public Boolean finishMessageButton { get; set; }
        public Boolean transferRawMessageIsActivated { get; set; }
        public Boolean languageModelPredictionStatus { get; set; }
        public LorlerixSetting()
        {
            // Empty instead of null, so Length checks elsewhere do not throw on fresh settings.
            this.apiToken = "";
            this.categoryModelId = "";
        }

        /// <summary>
        /// Same base for every account; accountName plays no part.
        /// </summary>
        public Uri topicModelBaseUri ()
        {
            return new Uri(Settings.Default.lorlerixBaseUrl + "api/");
        }

        public Boolean isDefined ()
        {
            return this.categoryModelId != null && this.categoryModelId.Length > 0 && this.apiToken != null && this.apiToken.Length > 0;
        }

        public override String ToString ()
        {
            // Contains the API token in plain text, so it should be kept out of logs.
            return "LorlerixSettings(account: " + this.accountName + ", key: " + this.apiToken + ", url: " + topicModelBaseUri() + ")";
        }

        /// <summary>
        /// Copies server-side flags and saves only when one has changed. Saving goes through
        /// saveLorlerixSetting, which copies none of these four flags, so the change stays only on
        /// this object unless it is the instance already in the list.
        /// </summary>
        public void setAndSaveClientSettings(ClientSettings clientSettings, LorlerixSettingsPersister lorlerixSettingsPersister)
        {
            bool needsSave = false;

            /* sync categories */
            if (clientSettings.syncCategoriesIsActivated() != this.syncCategoriesIsActivated)
            {
                this.syncCategoriesIsActivated = clientSettings.syncCategoriesIsActivated();
                needsSave = true;
            }

            /* transfer raw message to backend */
            if (clientSettings.transferRawMessageIsActivated() != this.transferRawMessageIsActivated)
            {
                this.transferRawMessageIsActivated = clientSettings.transferRawMessageIsActivated();
                needsSave = true;
            }

            /* enable finish message button */
            if (clientSettings.finishMessageButtonIsActivated() != this.finishMessageButton)
            {
                this.finishMessageButton = clientSettings.finishMessageButtonIsActivated();
                needsSave = true;
            }

            /* prediction based on language model of backend */
            if (clientSettings.languageModelPredictionIsActivated() != this.languageModelPredictionStatus)
            {
                this.languageModelPredictionStatus = clientSettings.languageModelPredictionIsActivated();
                needsSave = true;
            }

            /* only if a change happend persist (needsSave = true) */
            if (needsSave)
                lorlerixSettingsPersister.saveLorlerixSetting(this);

        }
    }
}
