/*
 * Holds a raw command byte array that is passed through unchanged in both directions.
 */
namespace ConfigR.Model.BluetoothParameters
{
    /// <summary>
    /// Represents the Command character.
    /// </summary>
    public class CommandParameter : BluetoothParameter
    {
        private byte[] _command;
        public CommandParameter() : base("00060001-F8CE-11E4-ABF4-0002A5D5C51C", "0001", "00060000-F8CE-11E4-ABF4-0002A5D5C51C", 266, false, true, false, false)
        {

        }
        public byte[] Command
        {
            get
            {
                return _command;
            }
            set
            {
                SetProperty(ref _command, value);
            }
        }

        /// <summary>
        /// Null data is ignored and the previous Command is kept.
        /// </summary>
        public override void SetObjectFromBytes(byte[] data)
        {
            if (data != null)
            {
                try
                {
                    Command = data;
                }
                catch
                {
                    // Fallback is a one-byte array.
                    Command = new byte[1];
                }
            }
        }

        public override byte[] GetBytesFromObject()
        {
            // Returns the stored array as is, so it is null until something assigns Command.
            return Command;
        }
    }
}
