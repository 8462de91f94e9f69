// Stand-in for Microsoft.Office.Core, the Office ribbon layer (office.dll), which can't be had
// here: the ribbon interfaces and the command bars an explorer reports, nothing more.
namespace Microsoft.Office.Core
{
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonUI
    {
        void Invalidate();
    }

    public interface IRibbonControl
    {
        string Id { get; }
        string Tag { get; }
    }

    public class CommandBar
    {
        public int Height { get; set; } = 120;
    }

    public class CommandBars
    {
        private readonly System.Collections.Generic.Dictionary<string, CommandBar> bars =
            new System.Collections.Generic.Dictionary<string, CommandBar>();

        public CommandBar this[string name]
        {
            get
            {
                if (!bars.TryGetValue(name, out CommandBar bar))
                    bars[name] = bar = new CommandBar();
                return bar;
            }
        }
    }
}
