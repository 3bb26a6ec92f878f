using Xunit;

namespace ConfigR.Tests
{
    public class StartTests
    {
        /// <summary>With no user signed in before, the app starts through its loading page to the login page.</summary>
        [Fact]
        public void StartWithoutUserShowsLogin()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartApp();
            app.WaitFor("(LoadingPage)");
            var screen = app.WaitFor("(LoginSignupPage)");
            Assert.Contains("SIGN IN", screen);
        }

        /// <summary>A seed user signs in on the browser page, sees the intro cards, then the main tabs.</summary>
        [Fact]
        public void SignInReachesMainTabs()
        {
            using var server = AppSession.StartServer();
            using var app = AppSession.StartAtMainTabs();
            Assert.Contains("Tab: Account", app.Screen);
        }
    }
}
