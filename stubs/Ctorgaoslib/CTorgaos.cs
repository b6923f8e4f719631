// Stand-in for Ingenico's CT-API library for the Bluetooth ORGA 930 card reader: with no such reader paired
// on this device, every call answers that the terminal cannot be reached.
using Android.Bluetooth;

namespace DE.Ingenico_hc.Ctorgaoslib
{
    public class CTorgaos : Java.Lang.Object
    {
        private const sbyte ErrTrans = -10;

        public CTorgaos(BluetoothSocket socket) => Socket = socket;

        public BluetoothSocket Socket { get; }
        public byte DsaCardterminal => 1;
        public byte DsaIcc1 => 0;
        public byte SdaHost => 2;

        public sbyte CTDEORGT1_init() => ErrTrans;

        public sbyte CTDEORGT1_data(byte[] destinationAddress, byte[] sourceAddress, int commandLength, byte[] command, int[] responseLength, byte[] response)
        {
            responseLength[0] = 0;
            return ErrTrans;
        }

        public sbyte CTDEORGT1_close() => ErrTrans;
    }
}
