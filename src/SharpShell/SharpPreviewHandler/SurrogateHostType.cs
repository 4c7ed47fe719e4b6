namespace SharpShell.SharpPreviewHandler
{
    /// <summary>
    /// Defines the preview handler surrogate host type.
    /// </summary>
    public enum SurrogateHostType
    {
        /// <summary>
        /// The dedicated prevhost.
        /// </summary>
        DedicatedPrevhost,

        /// <summary>
        /// The prevhost.
        /// </summary>
        Prevhost,

        /// <summary>
        /// The 32 bit prevhost on a 64 bit operating system. 
        /// </summary>
        Prevhost32On64
    }
}
