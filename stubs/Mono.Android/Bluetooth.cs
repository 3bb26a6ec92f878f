// Stand-in for Android.Bluetooth.BluetoothDevice of Mono.Android: a remote device with Android's bonding
// flow. CreateBond moves None -> Bonding and shows Android's pairing dialog asking for the PIN; the
// device's PIN typed into it bonds, anything else or Cancel goes back to None. The public ctor is the
// stand-in's own (the Plugin.BLE stand-in makes one per simulated heater).
using Android.App;
using Android.Widget;

namespace Android.Bluetooth
{
    public enum Bond { None = 10, Bonding = 11, Bonded = 12 }

    public class BluetoothDevice : Java.Lang.Object
    {
        readonly string pin;
        volatile Bond bondState = Bond.None;

        public BluetoothDevice(string address, string name, string pin)
        {
            Address = address;
            Name = name;
            this.pin = pin;
        }

        public string Address { get; }
        public string Name { get; }
        public Bond BondState => bondState;

        public bool CreateBond()
        {
            if (bondState != Bond.None) return false;
            bondState = Bond.Bonding;
            var pinField = new EditText(Application.Context) { Hint = "PIN" };
            var dialog = new AlertDialog
            {
                Title = "Bluetooth pairing request",
                Message = "Type the PIN to pair with " + Name + " (usually 0000 or 1234)",
                Input = pinField,
                Canceled = () => bondState = Bond.None
            };
            dialog.Buttons.Add(new System.Collections.Generic.KeyValuePair<string, System.Action>("Cancel", () => bondState = Bond.None));
            dialog.Buttons.Add(new System.Collections.Generic.KeyValuePair<string, System.Action>("OK",
                () => bondState = pinField.Text == pin ? Bond.Bonded : Bond.None));
            dialog.Show();
            return true;
        }

        /// <summary>Hidden Android API (reached through Java reflection): forgets the pairing.</summary>
        bool removeBond()
        {
            if (bondState == Bond.None) return false;
            bondState = Bond.None;
            return true;
        }
    }
}
