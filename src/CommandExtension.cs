/*
 * Lets XAML give a MenuItem a command through an attached InputCommand property, and also shows
 * that command's keyboard shortcut. Setting the property runs InputCommandChanged. That method
 * looks for an InputBinding for the command, first on the client zone and then on the main window.
 * It copies that binding's key gesture text into the menu item and then assigns the command.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Concept.Utils.Wpf;

namespace OStudioFramework
{
    public class CommandExtension
    {
        public static readonly DependencyProperty InputCommandProperty =
            DependencyProperty.RegisterAttached("InputCommand", typeof(ICommand), typeof(CommandExtension),
                new UIPropertyMetadata(null, InputCommandChanged));

        public static ICommand GetInputCommand(Control target)
        {
            return (ICommand)target.GetValue(InputCommandProperty);
        }

        public static void SetInputCommand(Control target, ICommand value)
        {
            target.SetValue(InputCommandProperty, value);
        }

        private static void InputCommandChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            ICommand command = e.NewValue as ICommand;
            MenuItem menuItem = target as MenuItem;

            // Controls that are not MenuItems, and null commands, are ignored: the value is stored
            // but nothing is wired.
            if (menuItem != null && command != null)
            {
                InputBinding inputBinding = FindInputBinding(command);
                // Bindings whose gesture is not a KeyGesture leave InputGestureText untouched; the
                // text is formatted for the current culture.
                if (inputBinding != null && inputBinding.Gesture is KeyGesture)
                    menuItem.InputGestureText = (inputBinding.Gesture as KeyGesture).GetDisplayStringForCulture(System.Globalization.CultureInfo.CurrentCulture);
                menuItem.Command = command;
            }
        }

        private static InputBinding FindInputBinding(ICommand command)
        {
            // Commands are matched by reference. Client zone bindings win over main window
            // bindings, and null comes back when neither has one.
            return OStudioUtils.ClientZone.InputBindings.Cast<InputBinding>().FirstOrDefault(inputBinding => inputBinding.Command == command)
            ??
            ConceptUtilsWpfUtils.MainWindow.InputBindings.Cast<InputBinding>().FirstOrDefault(inputBinding => inputBinding.Command == command);
        }
    }
}
