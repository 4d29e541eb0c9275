namespace CALRIDEX.PRIRORIO.CELL
{
    /// <summary>
    /// Tells the host which row buttons the current row allows: 1 or 3 add and delete, 0 or 2
    /// add only, -1 neither.
    /// </summary>
    public delegate void NotifyEditButtonEnableHandler(int state);
}
