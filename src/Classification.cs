/*
 * Plain data holder for a classification's label, topic id and confidence.
 */
namespace QuariNor
{
    public class Classification
    {
        public string label { get; set; }

        public string topicId { get; set; }

        public double confidence { get; set; }
    }
}
