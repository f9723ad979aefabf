/*
 * Keeps track of which plug-in type is installed on each active playback endpoint and changes it.
 * NAudio lists the endpoints. The 64-bit HKLM registry view holds each endpoint's FxProperties,
 * where a type counts as installed when its value equals the plug-in's CLSID. Applying has a fixed
 * order: pick the devices whose selection differs from the installed type, write them on a pool
 * thread, restart the Windows audio service, save every device through SettingsStorage, then
 * re-read the list. Messages and IsApoLoaded are static and shared by every instance, and the UI
 * follows both through the events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;
using BrinoNex.Common.Models;
using BrinoNex.Common.Settings;
using BrinoNex.Common.SolutionEnvironment;
using Microsoft.Win32;
using NAudio.CoreAudioApi;
using NLog;
using MessageBox = BrinoNex.Views.MessageBox;

namespace SelectDevices.Models
{
    /// <summary>
    /// The playback devices and the audio plug-in (the APO) on each: reads which plug-in type an
    /// endpoint has in its FX properties and writes or removes it there.
    /// </summary>
    public class DeviceManager
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Comes last in ApoTypes and is what ReadApoType returns when no FX value holds the CLSID.
        /// It is not a key of FxPropertyIds, so writing it only removes the plug-in.
        /// </summary>
        public const string NoApo = "None";

        private const string RenderEndpoints = @"SOFTWARE\Microsoft\Windows\CurrentVersion\MMDevices\Audio\Render\";
        private const string AudioProcessingObjects = @"AudioEngine\AudioProcessingObjects";
        /// <summary>
        /// Each registry value name is this prefix followed by the number from FxPropertyIds, so
        /// EFX is read from the value named FxFormat + "7".
        /// </summary>
        private const string FxFormat = "{d04e05a6-594b-4fb6-a80d-01af5eed7d1d},";

        /// <summary>The FX property of an endpoint that holds each plug-in type's CLSID.</summary>
        private static readonly Dictionary<string, int> FxPropertyIds = new Dictionary<string, int>
        {
            { "EFX", 7 },
            { "GFX", 2 },
            { "MFX", 6 },
            { "Offload MFX", 12 },
        };

        /// <summary>The plug-in types a device can take, in the order they are tried.</summary>
        public static List<string> ApoTypes { get; } = FxPropertyIds.Keys.Concat(new[] { NoApo }).ToList();

        /// <summary>
        /// Static, so messages from every DeviceManager, and from the pool thread during apply, go
        /// into one collection.
        /// </summary>
        public static ObservableCollection<Message> Messages { get; set; } = new ObservableCollection<Message>();

        public static bool IsApoLoaded { get; private set; }

        public static event Action OnMessagesChanged;
        public static event Action OnApoLoadedStatusChanged;

        public event Action OnDevicesChanged;
        /// <summary>Raised when refreshing or applying starts and when it stops.</summary>
        public event Action OnDevicesRefresh;

        private readonly SettingsStorage storage = new SettingsStorage("");
        /// <summary>
        /// Cached by FindApoClsid once found. A failed search leaves it null, so the next call
        /// searches and may run regsvr32 again.
        /// </summary>
        private string apoClsid;

        public ObservableCollection<Device> Devices { get; set; } = new ObservableCollection<Device>();

        public bool IsRefreshingDevices { get; private set; }

        public bool IsApplyingChanges { get; private set; }

        /// <summary>
        /// Read once at the start of ApplyButton_ClickAsync, so changing it mid-apply has no effect
        /// on that run.
        /// </summary>
        public bool DisableOtherAPOs { get; set; }

        public DeviceManager()
        {
            // Only checks that the DLL search gives a path. Whether the DLL is registered is
            // settled later by FindApoClsid.
            IsApoLoaded = !string.IsNullOrEmpty(Product.DefaultApoDllSearch());
            OnApoLoadedStatusChanged?.Invoke();
            AddMessage(IsApoLoaded ? "Audio plug-in found: " + Product.DefaultApoDllSearch() : "Audio plug-in (sc-apo.dll) was not found.", !IsApoLoaded);
        }

        public static void AddMessage(string body, bool isError = false)
        {
            if (isError) logger.Error(body); else logger.Debug(body);
            var message = new Message(body, isError);
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            // With no WPF application (no dispatcher), or when already on the UI thread, the
            // message is added directly.
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                Messages.Add(message);
            }
            else
            {
                // Invoke blocks the pool thread until the UI thread has added the message, so
                // messages keep their order.
                dispatcher.Invoke(() => Messages.Add(message));
            }
            // Raised on the caller's thread, which can be the pool thread during apply.
            OnMessagesChanged?.Invoke();
        }

        /// <summary>
        /// Lists the active render endpoints, each with the plug-in type it has installed, selected.
        /// </summary>
        public async Task RefreshDeviceListAsync()
        {
            SetRefreshing(true);
            try
            {
                // The endpoints and registry are read off the caller's thread. Devices is only
                // touched after the await, so when ReadDevices throws, the previous list stays.
                var devices = await Task.Run(() => ReadDevices());
                // New Device objects replace the old ones, so selections that were not applied are
                // lost.
                Devices.Clear();
                foreach (var device in devices)
                {
                    Devices.Add(device);
                }
                AddMessage("Found " + devices.Count + " playback device(s).");
                OnDevicesChanged?.Invoke();
            }
            catch (Exception e)
            {
                AddMessage("Failed to list the playback devices: " + e.Message, true);
            }
            finally
            {
                SetRefreshing(false);
            }
        }

        /// <summary>
        /// Writes every changed selection, restarts the audio service, saves the devices and
        /// refreshes. False when any step failed.
        /// </summary>
        public async Task<bool> ApplyButton_ClickAsync()
        {
            // Set directly rather than through SetRefreshing, but listeners get the same
            // OnDevicesRefresh event.
            IsApplyingChanges = true;
            OnDevicesRefresh?.Invoke();
            bool success = true;
            try
            {
                // Taken on the caller's thread before Task.Run. For example, a device with ApoType
                // "None" and SelectedApoType "EFX" is in the list, while one with both "GFX" is
                // not.
                var changed = Devices.Where(d => d.SelectedApoType != d.ApoType).ToList();
                // Copied so the pool thread uses the value as it was at the start.
                var disableOthers = DisableOtherAPOs;
                success = await Task.Run(() =>
                {
                    bool ok = true;
                    foreach (var device in changed)
                    {
                        // A failure is caught for each device, so the remaining devices are still
                        // written and the method ends with false.
                        try
                        {
                            WriteApoType(device, device.SelectedApoType, disableOthers);
                            AddMessage(device.Name + ": " + device.SelectedApoType + " applied.");
                        }
                        catch (Exception e)
                        {
                            ok = false;
                            AddMessage(device.Name + ": failed to apply " + device.SelectedApoType + ": " + e.Message, true);
                        }
                    }
                    // The service restarts whenever anything was attempted, even if every write
                    // failed. With nothing changed there is no restart.
                    if (changed.Count > 0)
                    {
                        ok &= RestartAudioService();
                    }
                    return ok;
                });
                // Saves every device with its selected type, not only the changed ones. A device
                // ID without a GUID after its last '.' makes EndpointGuid throw, and the catch
                // below reports that as a failure.
                storage.SaveDeviceSettings(Devices.Select(d => new ScAudioDevice(d.Name, EndpointGuid(d.ID), d.SelectedApoType, d.IsDefault)).ToList());
            }
            catch (Exception e)
            {
                success = false;
                AddMessage("Failed to apply the changes: " + e.Message, true);
            }
            finally
            {
                IsApplyingChanges = false;
                OnDevicesRefresh?.Invoke();
            }
            // Runs after IsApplyingChanges is cleared. It re-reads the registry, so ApoType and
            // SelectedApoType show what is actually installed.
            await RefreshDeviceListAsync();
            return success;
        }

        /// <summary>
        /// Selects the type each device gets (the current one when choose gives null) and applies.
        /// </summary>
        public async Task<bool> ApplyToDevicesAsync(Func<Device, string> choose)
        {
            // Refreshing first makes ApoType current, so the changed-device check in
            // ApplyButton_ClickAsync compares against the registry as it is now.
            await RefreshDeviceListAsync();
            foreach (var device in Devices)
            {
                // A null from choose makes the selection equal to ApoType, so that device is
                // skipped by the apply.
                device.SelectedApoType = choose(device) ?? device.ApoType;
            }
            return await ApplyButton_ClickAsync();
        }

        /// <summary>Selects, for each device, the type saved with SettingsStorage.</summary>
        public Task<bool> RestoreSavedSettingsAsync()
        {
            var saved = storage.RestoreDevicesSettings();
            // Devices are matched by Name, and the first saved entry wins. A device with no saved
            // entry gets null and keeps its type.
            return ApplyToDevicesAsync(d => saved.FirstOrDefault(s => s.Name == d.Name)?.ApoType);
        }

        /// <summary>
        /// Puts the plug-in on all devices (or the default ones), trying each type in turn until one
        /// applies; applying tells which type is being tried.
        /// </summary>
        public async Task<bool> EnableAsync(bool defaultOnly, Action<string> applying = null)
        {
            // Each attempt refreshes twice and restarts the audio service. It stops at the first
            // type whose writes and restart succeed, which does not prove the sound changed.
            foreach (var type in FxPropertyIds.Keys)
            {
                applying?.Invoke(type);
                // Parsed as (!defaultOnly || d.IsDefault) ? type : null. With defaultOnly set, a
                // non-default device gets null and keeps its current type.
                if (await ApplyToDevicesAsync(d => !defaultOnly || d.IsDefault ? type : null))
                {
                    return true;
                }
            }
            return false;
        }

        public void HowToUseDialog()
        {
            MessageBox.Create(
                "1. Pick the plug-in type for each playback device you listen with (try EFX first; GFX, MFX or Offload MFX when it has no effect).\n" +
                "2. Press Apply: the audio service restarts with the new settings.\n" +
                "3. Press the play button to hear the test sound, then move the sliders in EvdaBex; the sound should change.\n" +
                "4. Tick \"Disable other APOs\" if another sound enhancement on the device interferes.",
                "How to use Select Devices", "", false).ShowDialog();
        }

        private void SetRefreshing(bool refreshing)
        {
            IsRefreshingDevices = refreshing;
            OnDevicesRefresh?.Invoke();
        }

        private List<Device> ReadDevices()
        {
            using (var enumerator = new MMDeviceEnumerator())
            {
                string defaultId = null;
                try
                {
                    // The default is taken for the Multimedia role only. If there is none, the
                    // catch leaves defaultId null and no device is marked default.
                    defaultId = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia).ID;
                }
                catch (Exception e)
                {
                    AddMessage("No default playback device: " + e.Message, true);
                }
                // Can run regsvr32 on this pool thread. When it still gives null, every device
                // reads as NoApo.
                var clsid = FindApoClsid();
                var devices = new List<Device>();
                foreach (var endpoint in enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active))
                {
                    var apoType = ReadApoType(endpoint.ID, clsid);
                    devices.Add(new Device
                    {
                        Name = endpoint.FriendlyName,
                        ID = endpoint.ID,
                        ApoType = apoType,
                        SelectedApoType = apoType,
                        IsDefault = endpoint.ID == defaultId
                    });
                }
                return devices;
            }
        }

        /// <summary>"{0.0.0.00000000}.{guid}" gives the guid, the endpoint's registry key.</summary>
        private static Guid EndpointGuid(string endpointId)
        {
            // Takes the text after the last '.', so "{0.0.0.00000000}.{guid}" gives the braced
            // guid, which Guid.Parse accepts. An ID with no guid there throws FormatException.
            return Guid.Parse(endpointId.Substring(endpointId.LastIndexOf('.') + 1));
        }

        private static RegistryKey OpenFxProperties(string endpointId, bool writable)
        {
            var path = RenderEndpoints + EndpointGuid(endpointId).ToString("B") + @"\FxProperties";
            // The 64-bit view keeps a 32-bit process from being redirected to WOW6432Node, so it
            // reaches the same keys as the audio engine.
            var view = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            // For writing, CreateSubKey opens the key or creates it. For reading, OpenSubKey gives
            // null when FxProperties is missing, which ReadApoType allows for.
            return writable ? view.CreateSubKey(path) : view.OpenSubKey(path);
        }

        private static string ReadApoType(string endpointId, string clsid)
        {
            if (clsid == null) return NoApo;
            using (var fx = OpenFxProperties(endpointId, false))
            {
                // A missing key or a non-matching value leaves FirstOrDefault with a default pair
                // whose Key is null, which becomes NoApo. If the CLSID sits under several
                // properties, the first key of FxPropertyIds wins.
                return FxPropertyIds.FirstOrDefault(p => string.Equals(fx?.GetValue(FxFormat + p.Value) as string, clsid, StringComparison.OrdinalIgnoreCase)).Key ?? NoApo;
            }
        }

        /// <summary>
        /// Removes the plug-in from every FX property of the endpoint and writes it into the one of
        /// the type; with disableOthers, other plug-ins' CLSIDs are removed too.
        /// </summary>
        private void WriteApoType(Device device, string apoType, bool disableOthers)
        {
            // The exception is caught per device in ApplyButton_ClickAsync and reported as that
            // device's failure.
            var clsid = FindApoClsid() ?? throw new InvalidOperationException("the audio plug-in is not registered");
            using (var fx = OpenFxProperties(device.ID, true))
            {
                // The plug-in's CLSID is first cleared from all four properties, so afterwards it
                // is held under at most one type. With disableOthers, any string value found there
                // is removed as well.
                foreach (var id in FxPropertyIds.Values)
                {
                    var name = FxFormat + id;
                    var value = fx.GetValue(name) as string;
                    if (value != null && (disableOthers || string.Equals(value, clsid, StringComparison.OrdinalIgnoreCase)))
                    {
                        fx.DeleteValue(name, false);
                    }
                }
                // Fails for NoApo, so that type leaves the endpoint with the removals only.
                if (FxPropertyIds.TryGetValue(apoType, out var propertyId))
                {
                    fx.SetValue(FxFormat + propertyId, clsid, RegistryValueKind.String);
                }
            }
        }

        /// <summary>
        /// The CLSID under which the plug-in DLL is registered as an audio processing object,
        /// registering it with regsvr32 when it is not yet.
        /// </summary>
        private string FindApoClsid()
        {
            if (apoClsid != null) return apoClsid;
            var dll = Product.DefaultApoDllSearch();
            if (string.IsNullOrEmpty(dll)) return null;
            apoClsid = SearchApoClsid(dll);
            if (apoClsid == null)
            {
                AddMessage("Registering the audio plug-in " + dll);
                // The /s switch runs regsvr32 without dialogs. Its exit code is not read; a second
                // registry search decides whether registration worked.
                using (var regsvr = Process.Start(new ProcessStartInfo("regsvr32.exe", "/s \"" + dll + "\"") { UseShellExecute = false }))
                {
                    regsvr.WaitForExit();
                }
                apoClsid = SearchApoClsid(dll);
            }
            return apoClsid;
        }

        /// <summary>
        /// Looks up each CLSID listed under AudioProcessingObjects and returns the first whose
        /// InprocServer32 default value has the same file name as the DLL. The directory is
        /// ignored, so a same-named DLL elsewhere also matches.
        /// </summary>
        private static string SearchApoClsid(string dll)
        {
            using (var apos = Registry.ClassesRoot.OpenSubKey(AudioProcessingObjects))
            {
                foreach (var clsid in apos?.GetSubKeyNames() ?? new string[0])
                {
                    using (var server = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + clsid + @"\InprocServer32"))
                    {
                        var path = server?.GetValue(null) as string;
                        if (path != null && string.Equals(Path.GetFileName(path), Path.GetFileName(dll), StringComparison.OrdinalIgnoreCase))
                        {
                            return clsid;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Needs rights to control the service. A 30-second wait that runs out throws, which the
        /// catch turns into false with a message.
        /// </summary>
        private static bool RestartAudioService()
        {
            try
            {
                using (var audio = new ServiceController("Audiosrv"))
                {
                    AddMessage("Restarting the audio service...");
                    // A stopped service is only started, since stopping it again would throw.
                    if (audio.Status != ServiceControllerStatus.Stopped)
                    {
                        audio.Stop();
                        audio.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                    }
                    audio.Start();
                    audio.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                    AddMessage("The audio service is running.");
                    return true;
                }
            }
            catch (Exception e)
            {
                AddMessage("Failed to restart the audio service: " + e.Message, true);
                return false;
            }
        }
    }
}
