// Stand-in for the hosts' VideoOS.Platform SDK: the WPF control a view item shows.
using System.Windows.Controls;

namespace VideoOS.Platform.Client
{
    /// <summary>The host calls Init once the control is placed and Close before it drops it.</summary>
    public class ViewItemWpfUserControl : UserControl
    {
        public virtual void Init()
        {
        }

        public virtual void Close()
        {
        }
    }
}
