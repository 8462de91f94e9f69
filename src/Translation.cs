/*
 * Maps text keys to German or English display texts. The constructor picks one of two static
 * tables once from the language's iso code. get looks the key up and falls back to the key itself.
 * The add-in creates its Translation once at startup from the stored language, so a language
 * change only takes effect after Outlook restarts, which is what the rLanguageChanged text tells
 * the user. Both tables hold every key declared here.
 */
using System.Collections.Generic;

namespace QuariNor
{
    /// <summary>
    /// The add-in's texts in German and English. The language's iso code picks the table; German
    /// is the default.
    /// </summary>
    public class Translation
    {
        /// <summary>
        /// Each key's value equals its own name. So a key missing from a table shows up on screen
        /// as that name, never as null.
        /// </summary>
        public const string srAccountNotConnected = "srAccountNotConnected";
        public const string srActions = "srActions";
        public const string srBlacklistedFolder = "srBlacklistedFolder";
        public const string srCopyMessageId = "srCopyMessageId";
        public const string srDraftCurrentlyOpen = "srDraftCurrentlyOpen";
        public const string srMarkAsFinished = "srMarkAsFinished";
        public const string srMessageNotProcessed = "srMessageNotProcessed";
        /// <summary>
        /// The text ends in a colon and a space, so anything appended to it needs no separator.
        /// </summary>
        public const string srMessageType = "srMessageType";
        /// <summary>
        /// The text starts with a space, so it can be appended directly to other text.
        /// </summary>
        public const string srMessages = "srMessages";
        public const string srMultipleMessages = "srMultipleMessages";
        public const string srNoSmartResponseAvailable = "srNoSmartResponseAvailable";
        public const string srOldMessage = "srOldMessage";
        public const string srSalutation = "srSalutation";
        public const string srSalutationLanguage = "srSalutationLanguage";
        public const string srUpdateSmartResponses = "srUpdateSmartResponses";
        public const string srUserActionWithoutAttachment = "srUserActionWithoutAttachment";
        public const string scAbsentAccountsLabel = "scAbsentAccountsLabel";
        public const string scAccountLabel = "scAccountLabel";
        public const string scCategoryModelLabels = "scCategoryModelLabels";
        public const string scConnectEmailBoxes = "scConnectEmailBoxes";
        /// <summary>
        /// The folder name "Erledigt" stays German in both tables, because it names a folder rather
        /// than describing one.
        /// </summary>
        public const string scFinishMessageDirectoryLabel = "scFinishMessageDirectoryLabel";
        public const string scLoad = "scLoad";
        public const string scLoginButton = "scLoginButton";
        public const string scLoginNotSuccessful = "scLoginNotSuccessful";
        public const string scPasswordLabel = "scPasswordLabel";
        public const string scReconnectLabel = "scReconnectLabel";
        public const string scRoutingIsActivatedLabel = "scRoutingIsActivatedLabel";
        public const string scSave = "scSave";
        public const string scSaveNotSuccessful = "scSaveNotSuccessful";
        public const string scSavedSettings = "scSavedSettings";
        public const string scUsernameLabel = "scUsernameLabel";
        public const string settingsMainRibbon = "settingsMainRibbon";
        public const string smartResponseMainRibbon = "smartResponseMainRibbon";
        public const string fieldInputFormCancel = "fieldInputFormCancel";
        public const string fieldInputFormConfirm = "fieldInputFormConfirm";
        public const string fieldInputFormTitle = "fieldInputFormTitle";
        public const string rEnglish = "rEnglish";
        public const string rFrench = "rFrench";
        public const string rGerman = "rGerman";
        public const string rItalian = "rItalian";
        public const string rUnknown = "rUnknown";
        public const string rLanguage = "rLanguage";
        /// <summary>
        /// The restart hint matches how this class works: the table is chosen in the constructor
        /// and never switched afterwards.
        /// </summary>
        public const string rLanguageChanged = "rLanguageChanged";
        public const string rLanguageChangedError = "rLanguageChangedError";
        public const string rNoLabel = "rNoLabel";
        public const string rReload = "rReload";
        public const string rSmartResponseMenu = "rSmartResponseMenu";

        /// <summary>
        /// The default table. It is used for every language other than exactly "EN", and also when
        /// no language is given.
        /// </summary>
        private static readonly Dictionary<string, string> GERMAN_TEXTS = new Dictionary<string, string>
        {
            { srAccountNotConnected, "Dieses Postfach ist nicht mit Lorlerix verbunden. Bitte in den Einstellungen verbinden." },
            { srActions, "Aktionen" },
            { srBlacklistedFolder, "Nachrichten in diesem Ordner werden nicht verarbeitet." },
            { srCopyMessageId, "Nachrichten-ID kopieren" },
            { srDraftCurrentlyOpen, "Zu dieser Nachricht ist bereits ein Entwurf geöffnet." },
            { srMarkAsFinished, "Als erledigt markieren" },
            { srMessageNotProcessed, "Die Nachricht konnte nicht verarbeitet werden." },
            { srMessageType, "Dieser Elementtyp wird nicht unterstützt: " },
            { srMessages, " Nachrichten" },
            { srMultipleMessages, "Bitte genau eine Nachricht auswählen." },
            { srNoSmartResponseAvailable, "Kein Antwortvorschlag verfügbar." },
            { srOldMessage, "Die Antwort gehört zu einer anderen Nachricht." },
            { srSalutation, "Sehr geehrte Damen und Herren," },
            { srSalutationLanguage, "Anrede und Sprache" },
            { srUpdateSmartResponses, "Antwortvorschläge bearbeiten" },
            { srUserActionWithoutAttachment, "Die Aktion wurde ohne die Originalnachricht ausgeführt." },
            { scAbsentAccountsLabel, "Noch keine Postfächer verbunden." },
            { scAccountLabel, "Postfach:" },
            { scCategoryModelLabels, "Kategoriemodell:" },
            { scConnectEmailBoxes, "Verbundene Postfächer" },
            { scFinishMessageDirectoryLabel, "Ordner \"Erledigt\" verwenden" },
            { scLoad, "Laden" },
            { scLoginButton, "Anmelden" },
            { scLoginNotSuccessful, "Anmeldung nicht erfolgreich." },
            { scPasswordLabel, "Passwort:" },
            { scReconnectLabel, "Zum Ändern bitte erneut anmelden." },
            { scRoutingIsActivatedLabel, "Verschieben aktivieren" },
            { scSave, "Speichern" },
            { scSaveNotSuccessful, "Einstellungen konnten nicht gespeichert werden." },
            { scSavedSettings, "Einstellungen gespeichert." },
            { scUsernameLabel, "Benutzername:" },
            { settingsMainRibbon, "Einstellungen" },
            { smartResponseMainRibbon, "Antwortvorschläge" },
            { fieldInputFormCancel, "Abbrechen" },
            { fieldInputFormConfirm, "Übernehmen" },
            { fieldInputFormTitle, "Fehlende Angaben" },
            { rEnglish, "Englisch" },
            { rFrench, "Französisch" },
            { rGerman, "Deutsch" },
            { rItalian, "Italienisch" },
            { rUnknown, "Unbekannt" },
            { rLanguage, "Sprache" },
            { rLanguageChanged, "Die Sprache wurde geändert. Sie gilt nach einem Neustart von Outlook." },
            { rLanguageChangedError, "Die Sprache konnte nicht geändert werden." },
            { rNoLabel, "Ohne Bezeichnung" },
            { rReload, "Neu laden" },
            { rSmartResponseMenu, "Antwortvorschläge" },
        };

        /// <summary>
        /// Holds the same 47 keys in the same order as the German table, so either table can answer
        /// for any declared key.
        /// </summary>
        private static readonly Dictionary<string, string> ENGLISH_TEXTS = new Dictionary<string, string>
        {
            { srAccountNotConnected, "This mailbox is not connected to Lorlerix. Please connect it in the settings." },
            { srActions, "Actions" },
            { srBlacklistedFolder, "Messages in this folder are not processed." },
            { srCopyMessageId, "Copy message id" },
            { srDraftCurrentlyOpen, "A draft for this message is already open." },
            { srMarkAsFinished, "Mark as finished" },
            { srMessageNotProcessed, "The message could not be processed." },
            { srMessageType, "This item type is not supported: " },
            { srMessages, " messages" },
            { srMultipleMessages, "Please select exactly one message." },
            { srNoSmartResponseAvailable, "No reply proposal available." },
            { srOldMessage, "The answer belongs to another message." },
            { srSalutation, "Dear Sir or Madam," },
            { srSalutationLanguage, "Salutation and language" },
            { srUpdateSmartResponses, "Edit reply proposals" },
            { srUserActionWithoutAttachment, "The action was run without the original message." },
            { scAbsentAccountsLabel, "No mailboxes connected yet." },
            { scAccountLabel, "Mailbox:" },
            { scCategoryModelLabels, "Category model:" },
            { scConnectEmailBoxes, "Connected mailboxes" },
            { scFinishMessageDirectoryLabel, "Use the \"Erledigt\" folder" },
            { scLoad, "Load" },
            { scLoginButton, "Log in" },
            { scLoginNotSuccessful, "Login not successful." },
            { scPasswordLabel, "Password:" },
            { scReconnectLabel, "Log in again to make changes." },
            { scRoutingIsActivatedLabel, "Enable routing" },
            { scSave, "Save" },
            { scSaveNotSuccessful, "The settings could not be saved." },
            { scSavedSettings, "Settings saved." },
            { scUsernameLabel, "User name:" },
            { settingsMainRibbon, "Settings" },
            { smartResponseMainRibbon, "Reply proposals" },
            { fieldInputFormCancel, "Cancel" },
            { fieldInputFormConfirm, "Apply" },
            { fieldInputFormTitle, "Missing information" },
            { rEnglish, "English" },
            { rFrench, "French" },
            { rGerman, "German" },
            { rItalian, "Italian" },
            { rUnknown, "Unknown" },
            { rLanguage, "Language" },
            { rLanguageChanged, "The language was changed. It applies after Outlook is restarted." },
            { rLanguageChangedError, "The language could not be changed." },
            { rNoLabel, "Without label" },
            { rReload, "Reload" },
            { rSmartResponseMenu, "Reply proposals" },
        };

        /// <summary>
        /// Holds a reference to one of the two shared static tables. Every Translation with the
        /// same choice reads the same dictionary.
        /// </summary>
        private readonly Dictionary<string, string> texts;

        public Translation(Language language)
        {
            // The comparison is exact and case-sensitive. "EN" selects English, while "en", "FR",
            // "IT" or a null language all select German. So French and Italian, though offered for
            // proposals, show German texts here.
            texts = language != null && "EN".Equals(language.iso) ? ENGLISH_TEXTS : GERMAN_TEXTS;
        }

        /// <summary>
        /// The text for the key; a key without text, such as a field label from the service, comes
        /// back as it is.
        /// </summary>
        public string get(string key)
        {
            // A null key returns null. A key found in neither table is returned unchanged, so a
            // field label from the service displays as sent.
            return key != null && texts.TryGetValue(key, out string text) ? text : key;
        }
    }
}
