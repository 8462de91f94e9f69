using System.Collections.Generic;

namespace QuariNor
{
    /// <summary>
    /// The category models open to the logged-in user.
    /// </summary>
    public class AvailableScopes
    {
        public List<CategoryModel> categoryModels { get; set; } = new List<CategoryModel>();
    }
}
