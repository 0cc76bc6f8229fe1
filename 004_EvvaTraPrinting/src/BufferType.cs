namespace EvvaTra.Printing
{
    /// <summary>
    /// What one buffered print line is: text placed left, right, centred or split left/right, a
    /// vertical gap, a rule or an image. Never stored, so the numbers carry no meaning.
    /// </summary>
    public enum BufferType
    {
        LeftText,
        RightText,
        CenterText,
        LeftRightText,
        Break,
        Line,
        Image
    }
}
