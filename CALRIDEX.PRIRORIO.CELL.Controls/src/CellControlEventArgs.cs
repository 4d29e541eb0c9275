/*
 * Event data that hands the control's ValidCell grid to subscribers.
 */
using System;

namespace CALRIDEX.PRIRORIO.CELL.Controls
{
    public class CellControlEventArgs : EventArgs
    {
        public ValidCell cell { get; set; }

    }

}
