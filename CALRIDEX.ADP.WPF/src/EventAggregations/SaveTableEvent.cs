using Microsoft.Practices.Prism.Events;

namespace CALRIDEX.PRIRORIO.WPF.EventAggregations
{
    /// <summary>
    /// 报表保存事件: published when a form was saved (or, with RefreshAll, when every open form
    /// should reload). It may be published from a worker thread; subscribers run on that thread.
    /// </summary>
    public class SaveTableEvent : CompositePresentationEvent<TableArg>
    {
    }
}
