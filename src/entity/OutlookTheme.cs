/*
 * Chooses a set of UI colors that match the current Office theme. The constructor calls
 * getRegistryOfficeTheme, which uses getOutlookVersion to build a per-user Office registry path
 * and reads the theme number stored there. A switch maps that number to border, text, background,
 * button and warning colors. Any error while reading falls back to the white palette.
 */
using Microsoft.Win32;
using System;
using System.Drawing;
using System.Linq;

namespace QuariNor.entity
{
    class OutlookTheme
    {
        private string OfficeThemeValueName = "UI Theme";

        /// <summary>
        /// These are the theme numbers the code expects in the registry value; any other number
        /// uses the white palette.
        /// </summary>
        public const int COLORFUL = 0;
        public const int DARKGREY = 3;
        public const int BLACK = 4;
        public const int WHITE = 5;
                
        private static readonly log4net.ILog LOGGER = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public Color backgroundColor { get; }
        public Color borderColor { get; }
        public Color textForeColor { get; }
        public Color buttonColor { get; }
        public Color warnColor { get; }

        public OutlookTheme()
        {
            // The registry is read once here, so the colors do not change if the Office theme
            // changes after this object is built.
            switch (getRegistryOfficeTheme())
            {
                case COLORFUL:
                    borderColor = Color.FromArgb(32, 69, 167);
                    textForeColor = Color.Black;
                    backgroundColor = Color.FromArgb(230, 230, 230);
                    buttonColor = Color.FromArgb(214, 225, 255);
                    warnColor = Color.DarkRed;
                    break;
                case DARKGREY:
                    borderColor = Color.FromArgb(214, 225, 255);
                    textForeColor = Color.White;
                    backgroundColor = Color.FromArgb(102, 102, 102);
                    buttonColor = Color.FromArgb(32, 69, 167);
                    warnColor = Color.Yellow;
                    break;
                case BLACK:
                    borderColor = Color.FromArgb(214, 225, 255);
                    textForeColor = Color.White;
                    backgroundColor = Color.FromArgb(38, 38, 38);
                    buttonColor = Color.FromArgb(32, 69, 167);
                    warnColor = Color.Yellow;
                    break;
                case WHITE:
                // Unlisted values reach this branch, including 1, the default that
                // getRegistryOfficeTheme returns when the value is missing.
                default:
                    borderColor = Color.FromArgb(32, 69, 167);
                    textForeColor = Color.Black;
                    backgroundColor = Color.White;
                    buttonColor = Color.FromArgb(214, 225, 255);
                    warnColor = Color.DarkRed;
                    break;
            }
        }

        public string getOutlookVersion()
        {
            // This keeps the first two dot-separated parts of the version, so "16.0.1234.1000"
            // becomes "16.0".
            return string.Join(".", Globals.LorlerixOutlookAddon.Application.Version.Split('.').ToList().Take(2));
        }

        public int getRegistryOfficeTheme()
        {
            try
            {
                String version = getOutlookVersion();
                String subKey = @"Software\Microsoft\Office\" + version + @"\Common";
                using (RegistryKey commonKey = Registry.CurrentUser.OpenSubKey(subKey, false))
                {
                    // If the key is absent, OpenSubKey returns null and this call throws. A stored
                    // value that is not an int makes the cast throw. Both errors end in the catch
                    // below.
                    return (int)commonKey.GetValue(OfficeThemeValueName, 1);
                }
            }
            catch (Exception err)
            {
                LOGGER.Error("Could not load color scheme", err);
                return WHITE;
            }
        }
    }
}
