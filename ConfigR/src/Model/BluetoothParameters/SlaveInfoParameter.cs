/*
 * Builds the 74-byte record that registers a linked device by concatenating, in this order, the
 * index, the Gdid bytes, a four-byte passkey, the encryption key, the authentication key and a
 * padded identifier. Reading is empty, so data only flows outward through GetBytesFromObject.
 */
using MobileControls.Common.Base;
using MobileControls.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ConfigR.Model.BluetoothParameters
{
    public class SlaveInfoParameter : BluetoothParameter
    {
        public SlaveInfoParameter() : base(
               "00001034-0000-1000-8000-00805F9B34FB",
               "1034",
               "00000000-0002-1000-8000-00805F9B34FB",
               74,
               true, true, false, false)
        {
            // Starts both keys as 16 zero bytes and both strings as empty, so a write before
            // assignment still yields full key blocks. Passkey stays null, which Convert.ToUInt32
            // turns into 0.
            EncKey = new byte[16];
            AuthKey = new byte[16];
            BleIdentifier = string.Empty;
            Gdid = string.Empty;
        }

        private short _index;

        public short Index
        {
            get { return _index; }
            set { SetProperty(ref _index, value); }
        }

        private string _gdid;

        public string Gdid
        {
            get { return _gdid; }
            set { SetProperty(ref _gdid, value); }
        }

        private string _passkey;

        public string Passkey
        {
            get { return _passkey; }
            set { SetProperty(ref _passkey, value); }
        }

        private byte[] _encKey;

        public byte[] EncKey
        {
            get { return _encKey; }
            set { SetProperty(ref _encKey, value); }
        }

        private byte[] _authKey;

        public byte[] AuthKey
        {
            get { return _authKey; }
            set { SetProperty(ref _authKey, value); }
        }

        private string _bleIdentifier;

        public string BleIdentifier
        {
            get { return _bleIdentifier; }
            set { SetProperty(ref _bleIdentifier, value); }
        }



        public override void SetObjectFromBytes(byte[] data)
        {
        }


        public override byte[] GetBytesFromObject()
        {
            var b1 = ByteArrayHelper.GetBytesConfigR(Index);
            var b2 = ByteArrayHelper.StringToByteArray(Gdid);

            //Passkey
            byte[] b3 = new byte[4];                                          //4 bytes
            // Passkey is a decimal string. Non-numeric text throws FormatException, and values
            // above uint.MaxValue throw OverflowException.
            uint passkey = Convert.ToUInt32(Passkey);
            // Splits the number little-endian, low byte first: 123456 (0x0001E240) becomes 0x40,
            // 0xE2, 0x01, 0x00.
            b3[0] = (byte)(passkey & 0x000000FF);
            b3[1] = (byte)((passkey & 0x0000FF00) >> 8);
            b3[2] = (byte)((passkey & 0x00FF0000) >> 16);
            b3[3] = (byte)((passkey & 0xFF000000) >> 24);

            // Both keys are appended exactly as stored, so their lengths pass straight into the
            // record.
            var b4 = EncKey;                                                     //16 bytes
            var b5 = AuthKey;                                                    //16 bytes
            // Characters outside ASCII encode as '?'. An identifier longer than 31 characters
            // makes the CopyTo below throw ArgumentException, and shorter ones are zero-padded to
            // 31 bytes.
            var b6 = Encoding.ASCII.GetBytes(BleIdentifier);                            //up to 31 bytes
            byte[] b7 = new byte[31];
            b6.CopyTo(b7, 0);

            var b = b1.Concat(b2).Concat(b3).Concat(b4).Concat(b5).Concat(b7).ToArray();

            return b;
        }

    }
}
