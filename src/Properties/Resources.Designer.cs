using System.Drawing;
using System.Reflection;

namespace QuariNor.Properties
{
    /// <summary>
    /// The ribbon's icons, read from the PNG files embedded in the assembly.
    /// </summary>
    internal class Resources
    {
        private static Bitmap icon(string name)
        {
            return new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("QuariNor.Resources." + name + ".png"));
        }

        internal static Bitmap smartResponseIcon => icon("smartResponseIcon");
        internal static Bitmap languageIcon => icon("languageIcon");
        internal static Bitmap settingsIcon => icon("settingsIcon");
        internal static Bitmap standardIcon => icon("standardIcon");
        internal static Bitmap smartResponsesIcon => icon("smartResponsesIcon");
        internal static Bitmap salutationIcon => icon("salutationIcon");
        internal static Bitmap refreshIcon => icon("refreshIcon");
    }
}
