// Stand-in for the AiForms.Effects library: the AddCommand effect's attached properties; RaiseTap runs the command as a tap would.
using System.Windows.Input;
using Xamarin.Forms;

namespace AiForms.Effects
{
    public static class AddCommand
    {
        public static readonly BindableProperty OnProperty =
            BindableProperty.CreateAttached("On", typeof(bool?), typeof(AddCommand), null);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(AddCommand), null);

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(AddCommand), null);

        public static bool? GetOn(BindableObject view) => (bool?)view.GetValue(OnProperty);

        public static void SetOn(BindableObject view, bool? value) => view.SetValue(OnProperty, value);

        public static ICommand GetCommand(BindableObject view) => (ICommand)view.GetValue(CommandProperty);

        public static void SetCommand(BindableObject view, ICommand value) => view.SetValue(CommandProperty, value);

        public static object GetCommandParameter(BindableObject view) => view.GetValue(CommandParameterProperty);

        public static void SetCommandParameter(BindableObject view, object value) => view.SetValue(CommandParameterProperty, value);

        // The effect is attached only while On is true; then a tap executes Command with CommandParameter.
        public static bool RaiseTap(BindableObject view)
        {
            if (GetOn(view) != true)
                return false;
            var command = GetCommand(view);
            var parameter = GetCommandParameter(view);
            if (command == null || !command.CanExecute(parameter))
                return false;
            command.Execute(parameter);
            return true;
        }
    }
}
