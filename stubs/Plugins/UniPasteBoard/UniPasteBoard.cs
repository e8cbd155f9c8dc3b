// Stand-in for UniPasteBoard (Unity clipboard plugin): the clipboard is a static string in memory.
public static class UniPasteBoard
{
    static string clipboard = string.Empty;

    public static void SetClipBoardString(string text) => clipboard = text ?? string.Empty;

    /// <summary>What was last copied (read by tests and the host).</summary>
    public static string GetClipBoardString() => clipboard;
}
