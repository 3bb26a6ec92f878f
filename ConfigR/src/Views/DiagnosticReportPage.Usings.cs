using ConfigR.Services;
using ConfigR.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    public partial class DiagnosticReportPage : ContentPage
    {
    }
}
