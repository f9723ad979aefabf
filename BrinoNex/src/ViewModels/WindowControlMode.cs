namespace BrinoNex.ViewModels
{
    /// <summary>
    /// Which of the minimize, maximize and close buttons a child window shows.
    /// </summary>
    public enum WindowControlMode
    {
        NoResize,
        CanMinimize,
        CanResize,
        NoButtons
    }
}
