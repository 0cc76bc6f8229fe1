namespace EvvaTra.MyEnums
{
    /// <summary>
    /// All is zero and works as a filter value, not as a real sub-state: a print job mapping set
    /// to All does not filter on the sub-state.
    /// Every live line is Normal, whether it is new (not yet saved) or saved; enOrderState tells
    /// the two apart. Receipts print and reports count only Normal lines.
    /// </summary>
    public enum enOrderSubState
    {
        All = 0,
        Normal = 1,
        /// <summary>
        /// A voided or cancelled line. Printing marks it [CANCELLED].
        /// </summary>
        Void = 2
    }
}
