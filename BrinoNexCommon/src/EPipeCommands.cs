namespace BrinoNex
{
    /// <summary>
    /// The bytes sent over the "BrinoNex" pipe, one per connection: by a second instance (Show) and by
    /// SelectDevices while it puts the plug-in on all devices.
    /// </summary>
    public enum EPipeCommands : byte
    {
        None = 0,
        Show = 1,
        Hide,
        EnableProcessingEFX,
        EnableProcessingGFX,
        EnableProcessingMFX,
        EnableProcessingOffMFX,
        EnableProcessingFailure,
        EnableProcessingSuccess
    }
}
