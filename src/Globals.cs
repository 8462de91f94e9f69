namespace QuariNor
{
    /// <summary>
    /// The running add-in, as VSTO's Globals class exposes it to the add-in's own classes.
    /// </summary>
    public static class Globals
    {
        public static LorlerixOutlookAddon LorlerixOutlookAddon { get; internal set; }
    }
}
