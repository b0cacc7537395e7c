namespace ICE
{
    /// <summary>
    /// Load state for AsyncImage.
    /// </summary>
    public enum AsyncImageState
    {
        /// <summary>
        /// Unloaded has value 0, so an unset state reads as Unloaded.
        /// </summary>
        Unloaded,
        Loading,
        Loaded,
        Failed
    }
}
