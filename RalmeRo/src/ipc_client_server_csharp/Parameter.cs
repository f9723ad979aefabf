namespace ipc_client_server_csharp
{
    /// <summary>
    /// One DSP parameter of one channel: 0 left, 1 right.
    /// </summary>
    public class Parameter
    {
        public int channel;
        public string name;
        public float value;

        public Parameter(int channel, string name, float value)
        {
            this.channel = channel;
            this.name = name;
            this.value = value;
        }
    }
}
