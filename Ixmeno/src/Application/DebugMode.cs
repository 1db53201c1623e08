namespace Ixmeno.Application
{
    /// <summary>What the Controller shows for debugging.</summary>
    public enum DebugMode
    {
        /// <summary>Nothing.</summary>
        None,
        /// <summary>The devices' debug text in the top-left corner of the screen.</summary>
        Text
    }
}
