/*
 * Decodes a three-byte version record in which byte 0 names a component (controller, UI or RF) and
 * bytes 1 and 2 give its main and sub numbers. Each read fills only the named component's pair.
 * Feeding records for several components into the same object therefore accumulates all three
 * versions. The string properties format the stored pairs for display, and GetBytesFromObject
 * rebuilds a record for whichever component ComponentId currently names.
 */
using ConfigR.Common.Constants;
using MobileControls.Common.Base;
using MobileControls.Common.Utils;
using System.Linq;

namespace ConfigR.Model.BluetoothParameters
{
    public class SwVersionParameter : BluetoothParameter
    {
        /// <summary>
        /// Main/sub pairs for each component, plus the id of the component last read or about to be
        /// written.
        /// </summary>
        private short ccMain;
        private short ccSub;
        private short componentId;
        private short rfMain;
        private short rfSub;
        private short uiMain;
        private short uiSub;

        public SwVersionParameter() : base(
               "00002001-0000-1000-8000-00805F9B34FB",
               "2001",
               "00000000-0003-1000-8000-00805F9B34FB",
               3,
               true, false, false, true)
        {
        }

        public short ComponentId
        {
            get { return componentId; }
            set { SetProperty(ref componentId, value); }
        }

        public short CcMain
        {
            get { return ccMain; }
            set { SetProperty(ref ccMain, value); }
        }

        public short CcSub
        {
            get { return ccSub; }
            set { SetProperty(ref ccSub, value); }
        }

        public short UiMain
        {
            get { return uiMain; }
            set { SetProperty(ref uiMain, value); }
        }

        public short UiSub
        {
            get { return uiSub; }
            set { SetProperty(ref uiSub, value); }
        }

        public string UIVersion
        {
            get
            {
                // Always shows the sub number, so UiMain 1 with UiSub 0 gives "1.0", whereas
                // SwSummary shows "1" for the same values.
                var ui = string.Format("{0}.{1}", UiMain, UiSub);

                return ui;
            }
        }

        public string AccVersion
        {
            get
            {
                // Appends the sub number only when it is non-zero: CcMain 3 with CcSub 0 gives
                // "3", and CcSub 2 gives "3.2".
                var acc = string.Format("{0}", CcMain);

                if (CcSub != 0)
                {
                    acc += string.Format(".{0}", CcSub);
                }

                return acc;
            }
        }

        /// <summary>
        /// Applies the same rule as AccVersion to the RF pair.
        /// </summary>
        public string RfVersion
        {
            get
            {
                var rf = string.Format("{0}", RfMain);

                if (RfSub != 0)
                {
                    rf += string.Format(".{0}", RfSub);
                }

                return rf;
            }
        }

        public short RfMain
        {
            get { return rfMain; }
            set { SetProperty(ref rfMain, value); }
        }

        public short RfSub
        {
            get { return rfSub; }
            set { SetProperty(ref rfSub, value); }
        }

        public string SwSummary
        {
            get
            {
                var acc = string.Format("{0}", CcMain);

                if (CcSub != 0)
                {
                    acc += string.Format(".{0}", CcSub);
                }


                var ui = string.Format("{0}", UiMain);
                if (UiSub != 0)
                {
                    ui += string.Format(".{0}", UiSub);
                }

                var rf = string.Format("{0}", RfMain);

                if (RfSub != 0)
                {
                    rf += string.Format(".{0}", RfSub);
                }

                // Example: CC 3.0, UI 1.2 and RF 4.1 yield "CC:3 UI:1.2 RF:4.1".
                return "CC:" + acc + " UI:" + ui + " RF:" + rf;
            }
        }


        public override void SetObjectFromBytes(byte[] data)
        {
            if (data != null && data.Length == ParameterSize)
            {
                // ComponentId is stored even when it matches no case; all version pairs then keep
                // their previous values.
                ComponentId = (short)data[0];

                switch (ComponentId)
                {
                    case (short)ESwVersionComponent.CC: //Appliance Controller
                        CcMain = (short)data[1];
                        CcSub = (short)data[2];
                        break;
                    case (short)ESwVersionComponent.UI: //UI
                        UiMain = (short)data[1];
                        UiSub = (short)data[2];
                        break;
                    case (short)ESwVersionComponent.RF: //Rf
                        RfMain = (short)data[1];
                        RfSub = (short)data[2];
                        break;
                }
            }
        }

        public override byte[] GetBytesFromObject()
        {
            var component = ByteArrayHelper.GetBytesConfigR(ComponentId);
            // Each defaults to one zero byte for a ComponentId that matches no component, so the
            // record still has three parts.
            byte[] first = new byte[1];
            byte[] second = new byte[1];

            switch (ComponentId)
            {
                case (short)ESwVersionComponent.CC: //Appliance Controller
                    first = ByteArrayHelper.GetBytesConfigR(CcMain);
                    second = ByteArrayHelper.GetBytesConfigR(CcSub);
                    break;
                case (short)ESwVersionComponent.UI: //UI
                    first = ByteArrayHelper.GetBytesConfigR(UiMain);
                    second = ByteArrayHelper.GetBytesConfigR(UiSub);
                    break;
                case (short)ESwVersionComponent.RF: //Rf
                    first = ByteArrayHelper.GetBytesConfigR(RfMain);
                    second = ByteArrayHelper.GetBytesConfigR(RfSub);
                    break;
            }

            // The layout mirrors the read side: component id, then main, then sub.
            return component.Concat(first).Concat(second).ToArray();
        }


    }
}
