/*
 * Talks to a USB smart card reader through the Android USB host API. GetFirstAvailable picks a
 * device with a CCID-class interface. ConnectAsync then asks for USB permission through a
 * broadcast, opens the device, claims the interface and finds its bulk endpoints. It sends four
 * escape usage hints and waits for a slot status answer to confirm the device speaks CCID.
 * SendAsync and ReceiveAsync move raw bytes over the bulk OUT and IN endpoints. Dispose ejects any
 * connected card and then releases the USB handles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Hardware.Usb;
using Android.OS;
using MelveMex.SmartCard.Core.Exceptions;
using MelveMex.SmartCard.Core.Protocols.RawCcid;
using Application = Android.App.Application;

namespace CalmeTor.Droid.SmartCard
{
    public class UsbCcidDevice : AbstractCcidDevice, IDisposable
    {
        /// <summary>
        /// Readers with this vendor ID are preferred when several CCID devices are attached.
        /// </summary>
        private const int ScmVendorId = 0x04E6;
        /// <summary>
        /// Used both for the pending intent and the receiver filter, so the receiver only reacts to
        /// replies to this permission request.
        /// </summary>
        private const string ActionUsbPermission = "de.melvemex.galdetix.USB_PERMISSION";
        private readonly Context _context;
        private UsbDevice _usbDevice;
        private UsbInterface _usbInterface;
        private UsbEndpoint _endpointOut;
        private UsbEndpoint _endpointIn;
        private UsbDeviceConnection _connection;

        public UsbCcidDevice(Context context, UsbDevice usbDevice, UsbInterface usbInterface)
        {
            _context = context;
            _usbDevice = usbDevice;
            _usbInterface = usbInterface;
        }

        public static UsbCcidDevice GetFirstAvailable(Context context)
        {
            var usbManager = (UsbManager)context.GetSystemService(Context.UsbService);

            var deviceList = usbManager.DeviceList.Values;
            var usbCcidInterfacesByDevice = new List<Tuple<UsbDevice, UsbInterface>>();
            foreach (var device in deviceList)
            {
                // Only the first CCID-class interface of each device is considered.
                var ccidInterface = Enumerable.Range(0, device.InterfaceCount)
                    .Select(device.GetInterface)
                    .Where(i => i.InterfaceClass == UsbClass.Cscid)
                    .FirstOrDefault();

                if (ccidInterface is not null)
                {
                    usbCcidInterfacesByDevice.Add(new Tuple<UsbDevice, UsbInterface>(device, ccidInterface));
                }
            }

            // E.g. two readers where the second has vendor 0x04E6: the second is chosen; with no
            // vendor match the first found is used; with none at all the result is null.
            var deviceInterface = usbCcidInterfacesByDevice.FirstOrDefault(c => c.Item1.VendorId == ScmVendorId)
                                  ?? usbCcidInterfacesByDevice.FirstOrDefault();

            if (deviceInterface is not null)
            {
                return new UsbCcidDevice(context, deviceInterface.Item1, deviceInterface.Item2);
            }

            return null;
        }

        public override async Task ConnectAsync()
        {
            var usbManager = (UsbManager)_context.GetSystemService(Context.UsbService);

            // Permission has to be granted before OpenDevice can return a connection.
            var permissionGranted = await RequestPermission(_context, usbManager, _usbDevice);
            if (!permissionGranted)
            {
                throw new TerminalErrorException("Berechtigung für USB-Gerät wurde nicht erteilt.");
            }

            // Any earlier connection is closed first so repeated connects don't leave one open.
            _connection?.Close();
            _connection = usbManager.OpenDevice(_usbDevice);

            // A null connection with the device still listed under its name is an error; if the
            // name is gone, the device is looked up afresh and ConnectAsync repeats for it, asking
            // permission again.
            if (_connection is null)
            {
                // Device has not been disconnected
                if (usbManager.DeviceList.ContainsKey(_usbDevice.DeviceName))
                {
                    throw new TerminalErrorException("Verbindung zu USB-Gerät konnte nicht geöffnet werden.");
                }

                // Device needs to look for new one
                var usbCcid = GetFirstAvailable(_context)
                    ?? throw new TerminalNotFoundException("Das Terminal konnte nicht gefunden werden.");

                _usbDevice = usbCcid._usbDevice;
                _usbInterface = usbCcid._usbInterface;

                await ConnectAsync();
                return;
            }

            // Force is true, so the interface is claimed even if a kernel driver holds it.
            _connection.ClaimInterface(_usbInterface, true);

            var usbEndpoints = Enumerable.Range(0, _usbInterface.EndpointCount)
                .Select(i => _usbInterface.GetEndpoint(i))
                .ToArray();

            // Only bulk endpoints are used; the first OUT and first IN bulk endpoint are taken.
            _endpointOut = usbEndpoints.FirstOrDefault(e => e.Direction == UsbAddressing.Out && e.Type == UsbAddressing.XferBulk);
            _endpointIn = usbEndpoints.FirstOrDefault(e => e.Direction == UsbAddressing.In && e.Type == UsbAddressing.XferBulk);

            if (_endpointIn is null || _endpointOut is null)
            {
                throw new TerminalErrorException("Kann nicht mit Kartenterminal kommunizieren.");
            }

            // The four hints are sent in this order, each blocking until written, before the CCID
            // check.
            WriteUsageHint(Usage.Vendor);
            WriteUsageHint(Usage.DisplayAndKeyboardInput);
            WriteUsageHint(Usage.Mifare);
            WriteUsageHint(Usage.DisplayInput);

            // Frames ahead of the slot status, such as the escape answers, are skipped by the
            // check.
            await BeginCcidConfirmation();
        }

        /// <summary>
        /// Only ejects a connected card; the USB connection itself stays open until Dispose.
        /// </summary>
        public override async Task DisconnectAsync()
        {
            if (IsCardConnected)
            {
                await EjectCardAsync();
            }
        }

        protected override async Task SendAsync(byte[] data)
        {
            // Bulk transfers may write less than asked, so each pass sends the remaining tail; a
            // timeout of 0 waits without limit.
            var bytesSent = 0;

            while (bytesSent < data.Length)
            {
                var sent = await _connection.BulkTransferAsync(_endpointOut, data.Skip(bytesSent).ToArray(), data.Length - bytesSent, 0);

                // A negative count means the transfer failed.
                if (sent < 0)
                {
                    throw new TerminalErrorException("Konnte keine Daten an Kartenterminal senden.");
                }

                bytesSent += sent;
            }
        }

        protected override async Task<byte[]> ReceiveAsync()
        {
            // Reads at most one packet per call, waiting up to 100 ms; a timeout or error returns
            // an empty array instead of throwing.
            var receiveBuffer = new byte[_endpointIn.MaxPacketSize];
            var amountRead = await _connection.BulkTransferAsync(_endpointIn, receiveBuffer, receiveBuffer.Length, 100);

            if (amountRead < 0)
            {
                amountRead = 0;
            }

            return receiveBuffer.Take(amountRead).ToArray();
        }

        private static async Task<bool> RequestPermission(Context context, UsbManager usbManager, UsbDevice usbDevice)
        {
            // Already granted permission skips the system dialog and the broadcast round trip.
            if (usbManager.HasPermission(usbDevice))
            {
                return true;
            }

            // From Android 12 on a mutability flag is required; Mutable lets the system add the
            // device and result extras to the intent.
            var flags = Build.VERSION.SdkInt >= BuildVersionCodes.S
                ? PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Mutable
                : PendingIntentFlags.UpdateCurrent;

            var permissionIntent = PendingIntent.GetBroadcast(context, 0, new Intent(ActionUsbPermission), flags);
            var filter = new IntentFilter(ActionUsbPermission);
            var broadcastReceiver = new UsbPermissionReceiver();
            // The receiver is registered before the request so the reply can't be missed, and
            // unregistered in finally even when the task faults.
            context.RegisterReceiver(broadcastReceiver, filter);
            usbManager.RequestPermission(usbDevice, permissionIntent);

            try
            {
                return await broadcastReceiver.Task;
            }
            finally
            {
                context.UnregisterReceiver(broadcastReceiver);
            }
        }

        private sealed class UsbPermissionReceiver : BroadcastReceiver
        {
            /// <summary>
            /// One receiver per request; its task completes once with the user's answer.
            /// </summary>
            private readonly TaskCompletionSource<bool> _taskCompletionSource = new TaskCompletionSource<bool>();

            public Task<bool> Task => _taskCompletionSource.Task;

            public override void OnReceive(Context context, Intent intent)
            {
                if (intent.Action != ActionUsbPermission)
                {
                    return;
                }

                try
                {
#pragma warning disable CS0618
                    // Keys match UsbManager's device and permission-granted extras; the
                    // deprecation warning for this overload is suppressed.
                    var usbDevice = intent.GetParcelableExtra("device") as UsbDevice;
                    var permissionGranted = intent.GetBooleanExtra("permission", false);
#pragma warning restore CS0618
                    // True only when permission was granted and a device came with the reply.
                    _taskCompletionSource.SetResult(permissionGranted && usbDevice != null);
                }
                catch (Exception e)
                {
                    // A failure faults the awaited task instead of escaping OnReceive.
                    _taskCompletionSource.SetException(e);
                }
            }
        }

        /// <summary>Features of the reader that the app uses, announced to it by a vendor escape command.</summary>
        private enum Usage : byte
        {
            /// <summary>
            /// Each value is a single bit, and each is sent as its own escape command.
            /// </summary>
            Vendor = 0x01,
            DisplayAndKeyboardInput = 0x02,
            Mifare = 0x04,
            DisplayInput = 0x08,
        }

        private void WriteUsageHint(Usage usage)
        {
            // PC_to_RDR_Escape with the usage as its one data byte; the answer is dropped before the first card request.
            SendAsync(new byte[] { 0x6B, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, (byte)usage }).GetAwaiter().GetResult();
        }

        /// <summary>Confirms that the device answers CCID: PC_to_RDR_GetSlotStatus must be answered by RDR_to_PC_SlotStatus.</summary>
        private async Task BeginCcidConfirmation()
        {
            // 10-byte header: message type, 4-byte length of zero, slot 0, sequence 0 and reserved
            // bytes.
            await SendAsync(new byte[] { 0x65, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
            var received = new List<byte>();
            // Up to 50 reads of at most 100 ms each, so about 5 seconds when nothing arrives.
            for (var attempt = 0; attempt < 50; attempt++)
            {
                received.AddRange(await ReceiveAsync());
                while (received.Count >= 10)
                {
                    // Length is little-endian in bytes 1 to 4, e.g. 05 00 00 00 gives 5, so that
                    // frame spans 15 bytes.
                    var length = received[1] | received[2] << 8 | received[3] << 16 | received[4] << 24;
                    if (received[0] == 0x81)
                    {
                        return;
                    }
                    // Drops one non-matching frame, header plus data, or everything received so
                    // far if less has arrived.
                    received.RemoveRange(0, Math.Min(received.Count, 10 + length));
                }
            }
            // Reached after 50 reads without a slot status frame.
            throw new TerminalErrorException("Kann nicht mit Kartenterminal kommunizieren.");
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The card is ejected before the USB handles are released; fields are nulled so a second
        /// call has nothing left to release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisconnectAsync().GetAwaiter().GetResult();

                _endpointOut?.Dispose();
                _endpointIn?.Dispose();
                _connection?.Close();
                _connection?.Dispose();
                _usbDevice?.Dispose();
                _usbInterface?.Dispose();

                _endpointOut = null;
                _endpointIn = null;
                _connection = null;
                _usbDevice = null;
                _usbInterface = null;
            }
        }
    }
}
