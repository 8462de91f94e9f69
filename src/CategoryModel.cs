namespace QuariNor
{
    /// <summary>
    /// A category model the logged-in user may link a mailbox to; shown by its label.
    /// </summary>
    public class CategoryModel
    {
        public string categoryModelId { get; set; }
        public string label { get; set; }

        public override string ToString()
        {
            return label;
        }
    }
}
