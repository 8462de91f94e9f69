using log4net;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools;
using System;
using System.Net.Http;
using System.Reflection;
using Application = Microsoft.Office.Interop.Outlook.Application;

namespace QuariNor
{
    /// <summary>
    /// The add-in Outlook loads: it makes the settings, the translation, the two task panes and the
    /// ribbon, and loads proposals whenever a compose window or inline response opens.
    /// </summary>
    public class LorlerixOutlookAddon
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Ribbon ribbon;

        public Application Application { get; }
        public CustomTaskPaneCollection CustomTaskPanes { get; } = new CustomTaskPaneCollection();
        public Translation translation { get; private set; }
        public LorlerixSettingsPersister lorlerixSettingsPersister { get; private set; }
        public HttpClient httpClient { get; } = new HttpClient();

        public LorlerixOutlookAddon(Application application)
        {
            Application = application;
        }

        /// <summary>
        /// Called by Outlook once the add-in is loaded. Globals is set first, because the
        /// persister's default language reads the add-in's translation through it.
        /// </summary>
        public void LorlerixOutlookAddon_Startup(object sender, EventArgs e)
        {
            Globals.LorlerixOutlookAddon = this;
            lorlerixSettingsPersister = new LorlerixSettingsPersister();
            translation = new Translation(lorlerixSettingsPersister.lorlerixSettings.language);

            // The ribbon toggles the panes by index: 0 is the proposals pane, 1 the settings pane.
            CustomTaskPanes.Add(new SmartResponseControl(Application, lorlerixSettingsPersister, translation, httpClient),
                translation.get(Translation.smartResponseMainRibbon));
            CustomTaskPanes.Add(new SettingsControl(Application, lorlerixSettingsPersister, httpClient, translation),
                translation.get(Translation.settingsMainRibbon));

            Application.Inspectors.NewInspector += inspector => loadDraftSmartResponses(inspector.CurrentItem);
            Application.ActiveExplorer().InlineResponse += loadDraftSmartResponses;
            LOGGER.Info("Add-in started");
        }

        public IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            ribbon = new Ribbon();
            return ribbon;
        }

        public bool isSmartResponseControlVisible()
        {
            return CustomTaskPanes[0].Visible;
        }

        public bool isSettingControlVisible()
        {
            return CustomTaskPanes[1].Visible;
        }

        private void loadDraftSmartResponses(object item)
        {
            if (ribbon != null && item is MailItem)
            {
                ribbon.reset();
                ribbon.loadSmartResponses(true, false, new DisposableCom<MailItem>(item as MailItem, "MailItem"));
            }
        }
    }
}
