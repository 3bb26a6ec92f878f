/*
 * Platform hook that hides the on-screen keyboard.
 */
namespace ConfigR.Common.DependancyService
{
    public interface IKeyboardHelper
    {
        void HideKeyboard();

    }
}
