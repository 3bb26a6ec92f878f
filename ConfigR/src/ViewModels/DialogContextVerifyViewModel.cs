/*
 * Backs a confirmation dialog for an action on a set of toolkit appliances. Initialize reads the
 * mode, the selected appliances and a bundle of parameters to forward, then picks the texts and
 * image for the mode and sizes the dialog from the appliance list. Close goes back with no
 * parameters; Save goes back with the same three keys it received, so the returning page gets the
 * sorted list, the mode and the forwarded bundle. Both commands share the CanNavigate flag from
 * the base class, so only one navigation runs at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Xamarin.Forms;
using ConfigR.Common.Constants;
using ConfigR.Model;
using ConfigR.Resx;

namespace ConfigR.ViewModels
{
	public class DialogContextVerifyViewModel : BaseViewModel
	{
		private string _buttonText;
		private int _height;
		private string _image;
		private eMode _mode;
		/// <summary>
		/// Opaque bundle that this dialog never reads; it is only stored so Save can hand it back
		/// under "paramsToPassOn".
		/// </summary>
		private INavigationParameters _paramsToPassOn;
		private string _title;
		private string _message;
		private List<ToolkitAppliance> _toolkitAppliances;

		public DialogContextVerifyViewModel(INavigationService navigationService) : base(navigationService)
		{
			CloseCommand = new Command(ExecuteCloseCommand);
			SaveCommand = new Command(ExecuteSaveCommand);
		}

		public string Title
		{
			get => _title;
			set => SetProperty(ref _title, value);
		}

		public string Message
		{
			get => _message;
			set => SetProperty(ref _message, value);
		}
		
		public string ButtonText
		{
			get => _buttonText;
			set => SetProperty(ref _buttonText, value);
		}

		public string Image
		{
			get => _image;
			set => SetProperty(ref _image, value);
		}

		public List<ToolkitAppliance> ToolkitAppliances
		{
			get => _toolkitAppliances;
			set => SetProperty(ref _toolkitAppliances, value);
		}

		public int Height
		{
			get => _height;
			set => SetProperty(ref _height, value);
		}

		public ICommand CloseCommand { get; set; }
		public ICommand SaveCommand { get; set; }

		public override void Initialize(INavigationParameters parameters)
		{
			base.Initialize(parameters);

			try
			{
				// Each key is optional; with no "selectedProducts" key, ToolkitAppliances stays
				// null and Height stays 0, which is why the log below uses ?. and a fallback empty
				// list.
				if (parameters.ContainsKey("paramsToPassOn"))
				{
					_paramsToPassOn = parameters.GetValue<INavigationParameters>("paramsToPassOn");
				}

				if (parameters.ContainsKey("mode"))
				{
					_mode = parameters.GetValue<eMode>("mode");
					UpdateTitle();
				}

				if (parameters.ContainsKey("selectedProducts"))
				{
					// Sorted newest DisplayDate first; this sorted list, not the one received, is
					// what Save returns.
					ToolkitAppliances = parameters.GetValue<List<ToolkitAppliance>>("selectedProducts")
					                         .OrderByDescending(x => x.DisplayDate)
					                         .ToList();

					// Linked appliances take 114 units of height and the others 69, so 2 linked
					// and 3 unlinked give 2*114 + 3*69 = 228 + 207 = 435.
					Height = (ToolkitAppliances.Count(a => a.LinkedToWallController) * 114) +
					         (ToolkitAppliances.Count(a => !a.LinkedToWallController) * 69);
				}

				Logger.LogEvent("Displaying confirmation context with mode "
				                + _mode + " Toolkit appliances displayed: " 
				                + string.Join(",", ToolkitAppliances?.Select(x => x.HeaterId).ToList() ?? new List<string>()),
					nameof(Initialize),
					nameof(DialogContextVerifyViewModel));
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, nameof(Initialize), typeof(DialogContextVerifyViewModel).ToString());
			}
		}

		/// <summary>
		/// Modes without a case leave Title, ButtonText and Image unset; only ClaimProduct sets
		/// Message.
		/// </summary>
		private void UpdateTitle()
		{
			switch (_mode)
			{
				case eMode.ClaimProduct:
					Title = LanguageResources.ClaimVerifyTitle;
					Message = LanguageResources.ClaimVerifyMessage;
					ButtonText = LanguageResources.Claim;
					Image = "ic_claim";
					break;
				case eMode.ReleaseProduct:
					Title = LanguageResources.ReleaseVerifyTitle;
					ButtonText = LanguageResources.Release;
					Image = "ic_release";
					break;
				case eMode.RemoveProduct:
					Title = LanguageResources.RemoveVerifyTitle;
					ButtonText = LanguageResources.Remove;
					Image = "ic_delete";
					break;

				case eMode.PowerLoading:
					Title = LanguageResources.PowerLoadingConfirmationDesc;
					ButtonText = LanguageResources.PowerLoadingButtonTitle;
					Image = "ic_tick";
					break;
			}
		}

		private async void ExecuteCloseCommand(object obj)
		{
			// A second tap while a navigation is still awaited returns here at once.
			if (!CanNavigate)
				return;

			CanNavigate = false;

			try
			{
				Logger.LogEvent(
					$"User pressed the cancel button.  Closing confirmation context.  Mode: {_mode}.",
					nameof(ExecuteSaveCommand),
					nameof(DialogContextVerifyViewModel));

				await NavigationService.GoBackAsync();
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, nameof(ExecuteCloseCommand), typeof(DialogContextVerifyViewModel).ToString());
			}
			finally
			{
				// Reset in finally so the dialog stays usable even when GoBackAsync throws.
				CanNavigate = true;
			}
		}

		private async void ExecuteSaveCommand(object obj)
		{
			if (!CanNavigate)
				return;

			CanNavigate = false;

			try
			{
				// The keys match those read in Initialize, so the caller receives back exactly
				// what it sent, plus the appliance order used on screen.
				NavigationParameters param = new NavigationParameters {
					{ "selectedProducts", ToolkitAppliances },
					{ "mode", _mode },
					{ "paramsToPassOn", _paramsToPassOn }
				};

				Logger.LogEvent(
					$"User confirmed. Closing confirmation context.  Mode: {_mode}.  Toolkit appliances: {string.Join(",", ToolkitAppliances?.Select(x => x.HeaterId).ToList() ?? new List<string>())}",
					nameof(ExecuteSaveCommand),
					nameof(DialogContextVerifyViewModel));

				await NavigationService.GoBackAsync(param);
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, nameof(ExecuteSaveCommand), typeof(DialogContextVerifyViewModel).ToString());
			}
			finally
			{
				CanNavigate = true;
			}
		}
	}
}
