namespace QuariNor
{
    /// <summary>
    /// A field the service knows for a topic: how it is typed and where the client shows it.
    /// </summary>
    public class AvailableField
    {
        public const string INACTIVE = "inactive";

        public string fieldNameId { get; set; }
        public string fieldNameLabel { get; set; } = "";
        public string fieldType { get; set; } = "String";
        public string displayInClientStatus { get; set; } = INACTIVE;

        /// <summary>
        /// A plain text field for a placeholder the service does not describe; it is asked for in
        /// the input dialog and not shown in the pane.
        /// </summary>
        public static AvailableField defaultField(string fieldName)
        {
            return new AvailableField { fieldNameId = fieldName };
        }
    }
}
