/*
 * Reads the list of category tags from the service's categoryTags endpoint, using a bearer token.
 * It then adds every tag missing from the given Outlook store's master category list. Existing
 * categories are never removed or renamed. Each instance is bound to one store. Any failure inside
 * the try block, whether a transport error, an error status or a COM error while adding, is logged
 * with the store's name and not rethrown.
 */
using log4net;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Exception = System.Exception;

namespace QuariNor
{
    /// <summary>
    /// Fetches the category model's tags and adds each one the store lacks to its categories.
    /// </summary>
    public class SyncCategoryTagsBackgroundTask
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private LorlerixSetting lorlerixSetting;
        private HttpClient httpClient;
        private Store store;

        public SyncCategoryTagsBackgroundTask(LorlerixSetting lorlerixSetting, HttpClient httpClient, Store store)
        {
            this.lorlerixSetting = lorlerixSetting;
            this.httpClient = httpClient;
            this.store = store;
        }

        /// <summary>
        /// Nothing waits for this, so a failure is logged and not thrown.
        /// </summary>
        public async Task RunAsync()
        {
            // Resolves against the "api/" base to ".../api/categoryTags".
            Uri uri = new Uri(lorlerixSetting.topicModelBaseUri(), "categoryTags");

            // Building the Uri is outside the try, so only the request and category steps are
            // logged instead of thrown.
            try
            {
                using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri))
                {
                    request.Headers.Add("Authorization", "Bearer " + lorlerixSetting.apiToken);

                    using (HttpResponseMessage response = await httpClient.SendAsync(request))
                    {
                        // An error status is turned into an exception on purpose, so it reaches
                        // the same logging path as a transport failure.
                        if (!response.IsSuccessStatusCode)
                        {
                            string content = await response.Content.ReadAsStringAsync();
                            throw new Exception("Error:" + response.StatusCode + ", Error message: " + content);
                        }

                        // A JSON null body gives a null list, which makes the Where call below
                        // throw; the catch logs it.
                        List<string> categoryTags = await response.Content.ReadAsAsync<List<string>>();
                        // Names are compared with the default case-sensitive string comparer. For
                        // example, if the store has "Rechnung" and "Mahnung" and the service
                        // returns "Mahnung" and "Vertrag", only "Vertrag" is added.
                        HashSet<string> existing = new HashSet<string>(store.Categories.Cast<Category>().Select(category => category.Name));
                        // The set is built once before the loop and is not updated as tags are
                        // added.
                        foreach (string categoryTag in categoryTags.Where(tag => !existing.Contains(tag)))
                        {
                            store.Categories.Add(categoryTag);
                        }
                        // The count logged is the number of tags returned, not the number added.
                        LOGGER.Info("Synchronized " + categoryTags.Count + " category tags for store " + store.DisplayName);
                    }
                }
            }
            catch (Exception e)
            {
                LOGGER.Error("Could not synchronize category tags for store " + store.DisplayName, e);
            }
        }
    }
}
