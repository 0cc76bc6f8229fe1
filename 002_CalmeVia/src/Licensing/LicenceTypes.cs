namespace CalmeVia.Licensing
{
    /// <summary>
    /// The licence states a licence check can report.
    /// </summary>
    public enum LicenceState
    {
        Trial,
        Active,       // Active
        EndingSoon,   // Warning days before expiry
        Grace,        // Grace period after expiry
        Expired,
        TrialEnded,
        Suspended,
        Invalid,
        ClockBack,    // System time went backwards
        TerminalLimit  // Terminal exceeded
    }


    /// <summary>
    /// How serious a licence message is, from none up to danger.
    /// </summary>
    public enum LicenceSeverity
    {
        None,
        Info,
        Warning,
        Danger
    }
}
