/*
 * Base tree node for data views: a display name plus an overridable collection of child nodes.
 */
using System.Collections.ObjectModel;

namespace CobraMote.DataViews
{
    public abstract class AbstractDataView
    {
        public string DisplayName { get; set; }

        public virtual ObservableCollection<AbstractDataView> Children { get; set; }
    }
}
