/*
 * Each switch turns into a bool by an exact, case-sensitive match against "active", so null or any
 * other value, "Active" included, counts as off.
 */
namespace QuariNor
{
    /// <summary>
    /// Server-side switches for one account; each holds "active" or "inactive".
    /// </summary>
    public class ClientSettings
    {
        /// <summary>
        /// Every switch starts as "inactive", so one that is never set stays off.
        /// </summary>
        public string syncCategories { get; set; } = "inactive";
        public string transferRawMessage { get; set; } = "inactive";
        public string finishMessageButton { get; set; } = "inactive";
        public string languageModelPrediction { get; set; } = "inactive";

        public bool syncCategoriesIsActivated()
        {
            return "active".Equals(syncCategories);
        }

        public bool transferRawMessageIsActivated()
        {
            return "active".Equals(transferRawMessage);
        }

        public bool finishMessageButtonIsActivated()
        {
            return "active".Equals(finishMessageButton);
        }

        public bool languageModelPredictionIsActivated()
        {
            return "active".Equals(languageModelPrediction);
        }
    }
}
