/*
 * Handles a three-byte record in which byte 0 picks element 1 or 2 and byte 1 carries that
 * element's on flag; byte 2 is not read. Both element flags live on one object, so successive
 * reads for each element build up the full state.
 */
using MobileControls.Common.Base;
using MobileControls.Common.Utils;
using System.Linq;
using System.Text;

namespace ConfigR.Model.BluetoothParameters
{
    public class TracParameter : BluetoothParameter
    {
        public TracParameter() : base(
               "00000002-0000-1000-8000-00805F9B34FB",
               "0002",
               "00000000-0001-1000-8000-00805F9B34FB",
               3,
               true, false, false, true)
        {
        }



        private short _tracNumber;

        public short TracNumber
        {
            get { return _tracNumber; }
            set { SetProperty(ref _tracNumber, value); }
        }

        private bool _element1Active;

        public bool Element1Active
        {
            get { return _element1Active; }
            set { SetProperty(ref _element1Active, value); }
        }

        private bool _element2Active;

        public bool Element2Active
        {
            get { return _element2Active; }
            set { SetProperty(ref _element2Active, value); }
        }


        public override void SetObjectFromBytes(byte[] data)
        {
            if (data != null && data.Length == ParameterSize)
            {
                // The byte widens to short without a cast. A number other than 1 or 2 is still
                // stored, but neither element flag changes.
                TracNumber = data[0];
                switch (TracNumber)
                {
                    case 1:
                        Element1Active = ByteArrayHelper.ReadBool(data[1]);
                        break;
                    case 2:
                        Element2Active = ByteArrayHelper.ReadBool(data[1]);
                        break;

                }
            }
        }


        public override byte[] GetBytesFromObject()
        {
            var tracN = ByteArrayHelper.GetBytesConfigR(TracNumber);
            // Stays a single zero byte when TracNumber is neither 1 nor 2, which keeps the
            // record's three-part layout.
            byte[] element = new byte[1];
            switch (TracNumber)
            {
                case 1:
                    element = ByteArrayHelper.GetBytes(Element1Active);
                    break;
                case 2:
                    element = ByteArrayHelper.GetBytes(Element2Active);
                    break;

            }
            // Zero filler for the third position, which the read side ignores.
            var extraBytes = ByteArrayHelper.GetBytesConfigR((short)0); ;

            var b = tracN.Concat(element).Concat(extraBytes).ToArray();

            return b;
        }


    }
}
