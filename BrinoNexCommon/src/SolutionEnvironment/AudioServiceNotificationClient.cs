/*
 * Receives Windows audio endpoint notifications through NAudio and raises each one again as an
 * event without parameters, dropping device ids and details. Callbacks can start as soon as the
 * constructor registers the instance. Default-device changes run on the thread pool behind a
 * non-blocking lock; the other callbacks raise their events directly on the calling thread. Static
 * helpers find the Audiosrv service to check or wait on its state.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using System.Threading.Tasks;

namespace BrinoNex.Common.SolutionEnvironment
{
    public class AudioServiceNotificationClient : IMMNotificationClient
    {
        public MMDeviceEnumerator DeviceEnum { get; set; } = new MMDeviceEnumerator();


        public event Action OnDefaultDeviceChangedEvent;
        public event Action OnDeviceAddedEvent;
        public event Action OnDeviceRemovedEvent;
        public event Action OnDeviceStateChangedEvent;

        public event Action OnPropertyValueChangedEvent;

        public AudioServiceNotificationClient()
        {

            // Windows Vista is major version 6; older systems throw before registration.
            if (Environment.OSVersion.Version.Major < 6) // Vista or higher
            {
                throw new NotSupportedException("This functionality is only supported on Windows Vista or newer.");
            }

            DeviceEnum.RegisterEndpointNotificationCallback(this);
        }


        public async void OnDefaultDeviceChanged(DataFlow dataFlow, Role deviceRole, string defaultDeviceId)
        {
            await Task.Run(() => { 
              // TryEnter with a zero timeout drops a change that arrives while another is being
              // handled, rather than queuing it.
              if (Monitor.TryEnter(this, 0))
              {
                  try
                  {
                      // When Audiosrv is not running, waits a fixed 4 seconds before raising the
                      // event and keeps the lock held, so changes in that window are also dropped.
                      if (!IsAudioServiceRunning())
                      {
                          Thread.Sleep(4000);
                      }

                      Console.WriteLine(@"OnDefaultDeviceChanged --> DataFlow: {0} DeviceRole: {1} DefaultDeviceId: {2}", dataFlow, deviceRole, defaultDeviceId);
                      OnDefaultDeviceChangedEvent?.Invoke();
                  }
                  finally
                  {
                      Monitor.Exit(this);
                  }
              }
              else
              {
                  Console.WriteLine(@"InitializeSystemVolume --> ignored");
                  return;
              }
            });
            
        }


        public void OnDeviceAdded(string deviceId)
        {
            Console.WriteLine(@"OnDeviceAdded --> DeviceId: {0}", deviceId);
            OnDeviceAddedEvent?.Invoke();
        }

        public void OnDeviceRemoved(string deviceId)
        {
            Console.WriteLine(@"OnDeviceRemoved --> DeviceId: {0}", deviceId);
            OnDeviceRemovedEvent?.Invoke();
        }

        public void OnDeviceStateChanged(string deviceId, DeviceState newState)
        {
            Console.WriteLine(@"OnDeviceStateChanged Device Id -->{0} : Device State {1}", deviceId, newState);
            OnDeviceStateChangedEvent?.Invoke();
        }

        public void OnPropertyValueChanged(string deviceId, PropertyKey propertyKey)
        {
            Console.WriteLine(@"OnPropertyValueChanged: formatId --> {0}  propertyId --> {1}",
                                propertyKey.formatId.ToString(), propertyKey.propertyId.ToString());
            OnPropertyValueChangedEvent?.Invoke();
        }

        public static bool IsAudioServiceRunning()
        {
            // False both when the service is missing and when it is in any state other than
            // Running.
            var audioService = findAudiosrv();
            return  audioService != null &&  audioService.Status == ServiceControllerStatus.Running;
        }

        public static void WaitForAudioServiceToRestart()
        {
            // Blocks with no timeout until the service is seen stopped and then running again;
            // returns at once if Audiosrv is not found.
            var audioService = findAudiosrv();
            if (audioService != null)
            {
                audioService.WaitForStatus(ServiceControllerStatus.Stopped);
                audioService.WaitForStatus(ServiceControllerStatus.Running);
            }
        }

        private static ServiceController findAudiosrv()
        {
            // Scans every service for the exact name Audiosrv; the switch acts as a single
            // equality test.
            foreach (ServiceController service in ServiceController.GetServices())
            {
                switch (service.ServiceName)
                {
                    case "Audiosrv":
                        return service;
                }
            }
            return null;
        }
    }
}
