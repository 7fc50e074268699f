/// <summary>
/// The debug overlay's log settings.
/// </summary>
public static class DebugGUI {

    /// <summary>
    /// The tag of the scenario thread that logs next.
    /// </summary>
    public static string LogTag { get; set; }
}
