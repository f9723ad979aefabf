using System.Collections.Generic;
using System.Threading;

namespace ipc_client_server_csharp
{
    /// <summary>
    /// The parameters of both channels, keyed by name, and whether processing is enabled.
    /// </summary>
    public class ConfigurationStereo
    {
        public bool enabled;
        public ReaderWriterLockSlim parametersLock = new ReaderWriterLockSlim();
        public Dictionary<string, Parameter> ParametersLeft = new Dictionary<string, Parameter>();
        public Dictionary<string, Parameter> ParametersRight = new Dictionary<string, Parameter>();

        public void AddParameterLeft(Parameter parameter)
        {
            AddParameter(0, parameter);
        }

        public void AddParameterRight(Parameter parameter)
        {
            AddParameter(1, parameter);
        }

        /// <summary>
        /// Sets or replaces the entry of that name; channel 0 is left, any other right.
        /// </summary>
        public void AddParameter(int channel, Parameter parameter)
        {
            parametersLock.EnterWriteLock();
            try
            {
                (channel == 0 ? ParametersLeft : ParametersRight)[parameter.name] = parameter;
            }
            finally
            {
                parametersLock.ExitWriteLock();
            }
        }
    }
}
