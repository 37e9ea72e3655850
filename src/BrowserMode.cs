namespace NetworkBrowserControl
{
    /// <summary>
    /// Layout of the network browser: the full page or the narrow navigation side bar.
    /// </summary>
    public enum BrowserMode
    {
        Full,
        Navigation
    }
}
