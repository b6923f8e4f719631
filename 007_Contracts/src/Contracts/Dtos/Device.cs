/*
 * Device record sent inside RegisterDeviceRequest and listed by RightsRestClient.GetDevicesAsync;
 * LastAccessAt is nullable and may be left unset.
 */
using System;

namespace SyncServer.Contracts.Dtos
{
    public class Device
    {
        public Guid Id { get; set; }
        public Guid UserId { get; set; }
        public DateTime RegistrationAt { get; set; }
        public DateTime? LastAccessAt { get; set; }
        public string DeviceName { get; set; }
        public string DeviceType { get; set; }
    }
}
