using Newtonsoft.Json;

namespace QuariNor
{
    /// <summary>
    /// A language by its iso code and the translation key of its name; stored inside the settings,
    /// so only those two go to JSON.
    /// </summary>
    public class Language
    {
        public string iso { get; set; }
        public string language { get; set; }

        [JsonIgnore]
        private Translation translation;

        public Language()
        {
        }

        public Language(string iso, string language, Translation translation)
        {
            this.iso = iso;
            this.language = language;
            this.translation = translation;
        }

        public static Language GERMAN(Translation translation)
        {
            return new Language("DE", Translation.rGerman, translation);
        }

        public static Language ENGLISH(Translation translation)
        {
            return new Language("EN", Translation.rEnglish, translation);
        }

        /// <summary>
        /// DE, EN, FR and IT by name; any other code, null included, is an unknown language that
        /// keeps the code.
        /// </summary>
        public static Language fromIso(string iso, Translation translation)
        {
            switch (iso)
            {
                case "DE":
                    return GERMAN(translation);
                case "EN":
                    return ENGLISH(translation);
                case "FR":
                    return new Language("FR", Translation.rFrench, translation);
                case "IT":
                    return new Language("IT", Translation.rItalian, translation);
                default:
                    return new Language(iso, Translation.rUnknown, translation);
            }
        }

        /// <summary>
        /// The translated name; the key itself while no translation is known.
        /// </summary>
        public override string ToString()
        {
            return translation != null ? translation.get(language) : language;
        }
    }
}
