using System.Collections.Generic;
using System.Linq;

namespace QuariNor
{
    /// <summary>
    /// The topic tree of all proposals a draft can use.
    /// </summary>
    public class AvailableSmartResponses
    {
        public List<TopicTreeNode> topics { get; set; } = new List<TopicTreeNode>();

        /// <summary>
        /// Every node of the tree, each before its children.
        /// </summary>
        public List<TopicTreeNode> flattenTopics()
        {
            IEnumerable<TopicTreeNode> flatten(TopicTreeNode node) =>
                new[] { node }.Concat(node.children.SelectMany(flatten));
            return topics.SelectMany(flatten).ToList();
        }

        /// <summary>
        /// The fields of the topic with that id; none when it is not in the tree.
        /// </summary>
        public List<AvailableField> searchAvailableFields(string topicId)
        {
            TopicTreeNode topic = flattenTopics().FirstOrDefault(node => node.id == topicId);
            return topic != null ? topic.availableFields.ToList() : new List<AvailableField>();
        }
    }
}
