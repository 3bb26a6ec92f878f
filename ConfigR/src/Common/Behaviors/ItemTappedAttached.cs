/*
 * Lets a ListView run an ICommand when one of its items is tapped, through an attached bindable
 * property. Setting the property on a ListView hooks its ItemTapped event. The handler reads the
 * command back from the same property and runs it with the tapped item, but only if CanExecute
 * allows it.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace ConfigR.Common.Behaviors
{
    public class ItemTappedAttached
    {
        public static readonly BindableProperty CommandProperty =
        BindableProperty.CreateAttached(
            "Command",
            typeof(ICommand),
            typeof(ListView),
            null,
            propertyChanged: OnItemTappedChanged);

        public static ICommand GetItemTapped(BindableObject bindable)
        {
            return (ICommand)bindable.GetValue(CommandProperty);
        }

        public static void SetItemTapped(BindableObject bindable, ICommand value)
        {
            bindable.SetValue(CommandProperty, value);
        }

        public static void OnItemTappedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var listView = bindable as ListView;

            if (listView != null)
            {
                // Removing the handler before adding it keeps a single subscription when the
                // command is set again. Targets that are not a ListView are ignored.
                listView.ItemTapped -= OnItemTapped;
                listView.ItemTapped += OnItemTapped;
            }
        }

        static void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            var listView = sender as ListView;
            // The command is read at tap time, so a later change to the property takes effect
            // without hooking the event again.
            var command = GetItemTapped(listView);
            if (command != null)
            {
                if (command.CanExecute(e.Item))
                {
                    command.Execute(e.Item);
                }
            }
        }
    }
}
