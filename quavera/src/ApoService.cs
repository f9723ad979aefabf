using System;
using System.Collections.Generic;
using System.Linq;
using BrinoNex.Common.SolutionEnvironment;
using ipc_client_server_csharp;
using NLog;
using RalmeRo;

namespace quavera
{
    /// <summary>
    /// Serves the APOs through the IPC server. Each APO gets the whole current configuration on its
    /// first message, and after that the changes queued for it since its last message, always with
    /// the enabled flag.
    /// </summary>
    public class ApoService
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>An APO counts as active this long after its last message.</summary>
        private static readonly TimeSpan ActiveTimeout = TimeSpan.FromSeconds(5);

        public delegate ConfigurationStereo GetCurrentConfigurationDelegate();

        private class ApoState
        {
            public DateTime LastMessage;
            public bool HasConfiguration;
            public ConfigurationStereo Pending;
        }

        private readonly object sync = new object();
        private readonly Dictionary<string, ApoState> apos = new Dictionary<string, ApoState>();
        private IpcServer server;
        private bool enabled;

        public GetCurrentConfigurationDelegate GetCurrentConfiguration { get; set; }

        public ApoService()
        {
            StartServer();
        }

        private void StartServer()
        {
            server = new IpcServer(AddressSettings.ApoPort, HandleMessage);
            server.Start();
            logger.Debug("APO server listening on port " + server.Port);
        }

        public bool ApoActive
        {
            get
            {
                lock (sync)
                {
                    return apos.Values.Any(a => DateTime.Now - a.LastMessage < ActiveTimeout);
                }
            }
        }

        /// <summary>
        /// Queues a whole or partial configuration for every known APO, merged with what each has
        /// not had yet. After Stop it starts the server again.
        /// </summary>
        public void SetConfigurationForAll(ConfigurationStereo configuration)
        {
            lock (sync)
            {
                if (server == null) StartServer();
                enabled = configuration.enabled;
                foreach (var apo in apos.Values.Where(a => a.HasConfiguration))
                {
                    apo.Pending = apo.Pending ?? new ConfigurationStereo();
                    Merge(configuration, apo.Pending);
                }
            }
        }

        /// <summary>
        /// Ends processing for the APOs: the server stops and forgets them, so each gets the whole
        /// configuration when the next one starts it again. A second Stop does nothing.
        /// </summary>
        public void Stop()
        {
            IpcServer stopping;
            lock (sync)
            {
                stopping = server;
                server = null;
                apos.Clear();
            }
            stopping?.Stop();
        }

        private Message HandleMessage(string apoId, Message message)
        {
            lock (sync)
            {
                if (!apos.TryGetValue(apoId, out var apo))
                {
                    logger.Debug("New APO: " + apoId);
                    apos[apoId] = apo = new ApoState();
                }
                apo.LastMessage = DateTime.Now;

                ConfigurationStereo toSend;
                if (!apo.HasConfiguration)
                {
                    toSend = GetCurrentConfiguration?.Invoke();
                    if (toSend != null)
                    {
                        enabled = toSend.enabled;
                        apo.HasConfiguration = true;
                    }
                }
                else
                {
                    toSend = apo.Pending;
                }
                apo.Pending = null;

                var reply = new Message { ApoId = apoId, Enabled = enabled };
                if (toSend != null)
                {
                    toSend.parametersLock.EnterReadLock();
                    try
                    {
                        reply.Parameters.Add(toSend.ParametersLeft.Select(p => new DspParameter { Channel = 0, Name = p.Key, Value = p.Value.value }));
                        reply.Parameters.Add(toSend.ParametersRight.Select(p => new DspParameter { Channel = 1, Name = p.Key, Value = p.Value.value }));
                    }
                    finally
                    {
                        toSend.parametersLock.ExitReadLock();
                    }
                }
                return reply;
            }
        }

        /// <summary>Copies the values, since the sliders change their parameters in place.</summary>
        private static void Merge(ConfigurationStereo from, ConfigurationStereo into)
        {
            from.parametersLock.EnterReadLock();
            try
            {
                foreach (var p in from.ParametersLeft)
                {
                    into.AddParameter(0, new Parameter(0, p.Key, p.Value.value));
                }
                foreach (var p in from.ParametersRight)
                {
                    into.AddParameter(1, new Parameter(1, p.Key, p.Value.value));
                }
            }
            finally
            {
                from.parametersLock.ExitReadLock();
            }
        }
    }
}
