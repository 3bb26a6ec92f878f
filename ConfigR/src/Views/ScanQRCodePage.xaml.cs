/*
 * Hosts a ZXing camera scanner for QR codes on a Prism-navigated page with no navigation bar. The
 * constructor builds and configures one scanner view that the page keeps for its lifetime.
 * OnAppearing adds that view to stkScannerView and starts scanning, and OnDisappearing stops it
 * and removes it again. When a code is read, scanning stops on the main thread and the result goes
 * to the view model's ScanCommand. Initialize hands the view model two actions, so it can restart
 * the scanner or switch the torch, and the torch frame's opacity shows the torch state.
 */
using System;
using System.Collections.Generic;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Mobile;

namespace ConfigR.Views
{
    [ XamlCompilation( XamlCompilationOptions.Compile ) ]
    public partial class ScanQRCodePage : ContentPage, IInitialize
    {
        /// <summary>
        /// One instance is reused across every appear and disappear cycle. OnAppearing and
        /// RefocusCamera re-add this same view rather than creating a new one.
        /// </summary>
        private ZXing.Net.Mobile.Forms.ZXingScannerView _scannerView;

        public ScanQRCodePage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar( this, false );

            //
            // Create a scanner view widget
            //
            _scannerView = new ZXing.Net.Mobile.Forms.ZXingScannerView();
            // Decoding is limited to QR codes on the rear camera. TryHarder and TryInverted trade
            // speed for reading difficult or light-on-dark codes.
            _scannerView.Options = new MobileBarcodeScanningOptions
            {
                UseFrontCameraIfAvailable = false,

                PossibleFormats = new List<BarcodeFormat>
                {
                    BarcodeFormat.QR_CODE
                },

                TryHarder = true,
                AutoRotate = false,
                TryInverted = true,

                DelayBetweenAnalyzingFrames = 5, // Delay between interval

                DelayBetweenContinuousScans = 5, //After scan delay
            };
        }

        public virtual void Initialize( INavigationParameters parameters )
        {
            try
            {
                // If the binding context is null or of another type, no actions are wired and the
                // torch and refocus calls never reach this page.
                var vm = BindingContext as ViewModels.ScanQRCodePageViewModel;
                if( vm != null )
                {
                    vm.RefocusScanningAction = new Action( RefocusCamera );
                    vm.ToggleTorchAction = new Action( ToggleTorch );
                }
            }
            catch( Exception e )
            {
                Logger.LogException( e, this );
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _scannerView.HorizontalOptions = LayoutOptions.FillAndExpand;
            _scannerView.VerticalOptions = LayoutOptions.FillAndExpand;
            // The handler is detached in OnDisappearing, so each appearance leaves exactly one
            // subscription.
            _scannerView.OnScanResult += ScannerView_OnScanResult;
            stkScannerView.Children.Add( _scannerView );
            _scannerView.IsScanning = true;
            _scannerView.IsAnalyzing = true;
            _scannerView.AutoFocus();
        }

        protected override void OnDisappearing()
        {
            _scannerView.OnScanResult -= ScannerView_OnScanResult;
            _scannerView.IsScanning = false;
            _scannerView.IsAnalyzing = false;
            // RemoveAt(0) relies on the scanner being the first child of stkScannerView, as added
            // in OnAppearing.
            stkScannerView.Children.RemoveAt( 0 );
            base.OnDisappearing();
        }

        protected void ScannerView_OnScanResult( ZXing.Result result )
        {
            // The result event may be raised off the main thread, so view changes and the command
            // are marshalled to it. Scanning stops before the command runs, so one code is not
            // delivered again and again; RefocusCamera starts it again.
            Device.BeginInvokeOnMainThread( () =>
             {
                 _scannerView.IsAnalyzing = false;
                 _scannerView.IsScanning = false;

                 var vm = BindingContext as ViewModels.ScanQRCodePageViewModel;
                 if( vm != null )
                 {
                     vm.ScanCommand?.Execute( result );
                 }
             } );
        }

        private void RefocusCamera()
        {
            try
            {
                // This runs the same steps as OnDisappearing followed by OnAppearing on the same
                // view, which restarts the camera and triggers autofocus.
                _scannerView.OnScanResult -= ScannerView_OnScanResult;
                _scannerView.IsScanning = false;
                _scannerView.IsAnalyzing = false;
                stkScannerView.Children.RemoveAt( 0 );
                _scannerView.HorizontalOptions = LayoutOptions.FillAndExpand;
                _scannerView.VerticalOptions = LayoutOptions.FillAndExpand;
                _scannerView.OnScanResult += ScannerView_OnScanResult;
                stkScannerView.Children.Add( _scannerView );
                _scannerView.IsScanning = true;
                _scannerView.IsAnalyzing = true;
                _scannerView.AutoFocus();
            }
            catch( Exception exc )
            {
                Logger.LogException( exc, "RefocusCamera", "ScanQRCodePage" );
            }
        }

        private void ToggleTorch()
        {
            try
            {
                _scannerView.ToggleTorch();
                // The torch state is read after toggling, so the opacity reflects the new state: 1
                // when the torch is on, 0.5 when it is off.
                if( _scannerView.IsTorchOn )
                {
                    frmToggleTorch.Opacity = 1;
                }
                else
                {
                    frmToggleTorch.Opacity = 0.5;
                }
            }
            catch( Exception exc )
            {
                Logger.LogException( exc, "ToggleTorch", "ScanQRCodePage" );
            }
        }
    }
}
