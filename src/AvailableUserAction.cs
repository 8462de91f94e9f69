using System.Collections.Generic;

namespace QuariNor
{
    /// <summary>
    /// An action the service can run for a message, with the field ids it needs as input.
    /// </summary>
    public class AvailableUserAction
    {
        public string actionId { get; set; }
        public string actionLabel { get; set; }
        public List<string> actionInputFields { get; set; } = new List<string>();
    }
}
