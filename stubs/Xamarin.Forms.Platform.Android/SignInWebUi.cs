// Stand-in for the phone's browser during sign-in: MSAL hands it the B2C authorize URL; it shows the
// sign-in page on the text screen (TextScreen.Overlay), posts what the user typed to that URL (the
// server stand-in's authorize endpoint) and gives MSAL the redirect it answers with (code or error).
// Cancel or back gives MSAL's user-cancel error.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensibility;

[assembly: Xamarin.Forms.Dependency(typeof(Xamarin.Forms.Platform.Android.SignInWebUi))]

namespace Xamarin.Forms.Platform.Android
{
    public class SignInWebUi : ICustomWebUi
    {
        sealed class SignInPage : ContentPage
        {
            public Action Cancelled;

            protected override bool OnBackButtonPressed()
            {
                Cancelled();
                return true;
            }
        }

        /// <summary>
        /// redirectUri is not used: the Location header of the single answer to the POST is
        /// returned as it is, while a browser would follow redirects until it reaches the redirect
        /// URI.
        /// </summary>
        public async Task<Uri> AcquireAuthorizationCodeAsync(Uri authorizationUri, Uri redirectUri, CancellationToken cancellationToken)
        {
            // The B2C policy in the URL tells which page this is.
            var path = authorizationUri.AbsolutePath;
            var reset = path.IndexOf("PasswordReset", StringComparison.OrdinalIgnoreCase) >= 0;
            var phone = path.IndexOf("ChangePhoneNumber", StringComparison.OrdinalIgnoreCase) >= 0;

            var result = new TaskCompletionSource<Dictionary<string, string>>();
            var email = new Entry { Placeholder = "E-mail", Keyboard = Keyboard.Email };
            var password = new Entry { Placeholder = reset ? "New password" : "Password", IsPassword = true };
            var phoneNumber = new Entry { Placeholder = "New phone number", Keyboard = Keyboard.Telephone, IsVisible = phone };
            var submit = new Button { Text = reset ? "Continue" : phone ? "Change phone number" : "Sign in" };
            var forgot = new Button { Text = "Forgot your password?", IsVisible = !reset && !phone };
            var cancel = new Button { Text = "Cancel" };
            submit.Clicked += (s, e) => result.TrySetResult(new Dictionary<string, string>
            {
                ["email"] = email.Text ?? "", ["password"] = password.Text ?? "", ["phone"] = phoneNumber.Text ?? ""
            });
            forgot.Clicked += (s, e) => result.TrySetResult(new Dictionary<string, string> { ["action"] = "forgot" });
            cancel.Clicked += (s, e) => result.TrySetResult(null);

            var page = new SignInPage
            {
                Title = authorizationUri.Authority + " - " + (reset ? "Reset password" : phone ? "Change phone number" : "Sign in"),
                Content = new StackLayout { Children = { email, password, phoneNumber, submit, forgot, cancel } },
                Cancelled = () => result.TrySetResult(null)
            };

            using (cancellationToken.Register(() => result.TrySetResult(null)))
            {
                // Only the text screen shows this page; no browser or web view loads the authorize
                // URL, so its HTML, scripts and cookies play no part.
                Device.BeginInvokeOnMainThread(() => TextScreen.Overlay = page);
                try
                {
                    var form = await result.Task;
                    if (form == null)
                    {
                        throw new MsalClientException(MsalError.AuthenticationCanceledError, "User canceled authentication.");
                    }

                    using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
                    using (var response = await client.PostAsync(authorizationUri, new FormUrlEncodedContent(form), cancellationToken))
                    {
                        return response.Headers.Location
                            ?? throw new MsalClientException(MsalError.AuthenticationUiFailedError, $"The sign-in page answered {(int)response.StatusCode} {response.ReasonPhrase}.");
                    }
                }
                finally
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (TextScreen.Overlay == page) TextScreen.Overlay = null;
                    });
                }
            }
        }
    }
}
