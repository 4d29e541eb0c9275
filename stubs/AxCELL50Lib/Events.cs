// Stand-in for the event argument classes and delegate types of the spreadsheet ActiveX's
// interop wrapper (AxCELL50Lib). Only the events the program subscribes to are here.
namespace AxCELL50Lib
{
    /// <summary>
    /// Left mouse click on a cell.
    /// </summary>
    public class _DCell2000Events_MouseLClickEvent
    {
        public int col;
        public int row;

        public _DCell2000Events_MouseLClickEvent(int col, int row)
        {
            this.col = col;
            this.row = row;
        }
    }

    /// <summary>
    /// Right mouse click on a cell; raised before the pop-up menu is built.
    /// </summary>
    public class _DCell2000Events_MouseRClickEvent
    {
        public int col;
        public int row;

        public _DCell2000Events_MouseRClickEvent(int col, int row)
        {
            this.col = col;
            this.row = row;
        }
    }

    /// <summary>
    /// The pop-up menu is about to open; section 1 is the cell area.
    /// </summary>
    public class _DCell2000Events_MenuStartEvent
    {
        public int section;

        public _DCell2000Events_MenuStartEvent(int section)
        {
            this.section = section;
        }
    }

    /// <summary>
    /// A pop-up menu item added with AddPopMenu was chosen.
    /// </summary>
    public class _DCell2000Events_MenuCommandEvent
    {
        public int itemid;

        public _DCell2000Events_MenuCommandEvent(int itemid)
        {
            this.itemid = itemid;
        }
    }

    /// <summary>
    /// An item was chosen in a drop-down cell.
    /// </summary>
    public class _DCell2000Events_DropCellSelectedEvent
    {
        public int col;
        public int row;

        public _DCell2000Events_DropCellSelectedEvent(int col, int row)
        {
            this.col = col;
            this.row = row;
        }
    }

    public delegate void _DCell2000Events_MouseLClickEventHandler(object sender, _DCell2000Events_MouseLClickEvent e);

    public delegate void _DCell2000Events_MouseRClickEventHandler(object sender, _DCell2000Events_MouseRClickEvent e);

    public delegate void _DCell2000Events_MenuStartEventHandler(object sender, _DCell2000Events_MenuStartEvent e);

    public delegate void _DCell2000Events_MenuCommandEventHandler(object sender, _DCell2000Events_MenuCommandEvent e);

    public delegate void _DCell2000Events_DropCellSelectedEventHandler(object sender, _DCell2000Events_DropCellSelectedEvent e);
}
