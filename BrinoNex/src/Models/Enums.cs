namespace BrinoNex.Models
{
    public enum SessionStates
    {
        None,
        Login,
        Subscribe,
        Ready,
        Offline,
        Problem,
        NotConnected
    }

    public enum LoginProgress
    {
        NotStarted,
        InProgress,
        End
    }

    public enum ChannelType
    {
        Left,
        Right
    }

    public enum ParameterType
    {
        Comfort,
        Boost,
        Fullness,
        RichPinched,
        Vowels,
        Consonants,
        SharpMuffleds
    }
}
