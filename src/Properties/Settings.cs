using System.Configuration;

namespace QuariNor.Properties
{
    internal sealed partial class Settings
    {
        public Settings()
        {
            // Mono's settings provider writes a user setting that still holds its default as an
            // empty value, so each one is set to its current value before saving.
            this.SettingsSaving += (sender, e) =>
            {
                foreach (SettingsProperty property in Properties)
                {
                    this[property.Name] = this[property.Name];
                }
            };
        }
    }
}
