using System.Windows;
using System.Windows.Controls;

namespace ValriRen.NVR
{
    /// <summary>
    /// A PasswordBox whose Password can be bound (PasswordBox.Password is not a dependency
    /// property). Typing writes the property; setting the property fills the box.
    /// </summary>
    public class BindablePasswordBox : Decorator
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register("Password", typeof(string), typeof(BindablePasswordBox),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, _OnPasswordChanged));

        private bool _is_updating;

        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        public BindablePasswordBox()
        {
            PasswordBox password_box = new PasswordBox();
            password_box.PasswordChanged += _PasswordBox_PasswordChanged;
            Child = password_box;
        }

        private void _PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            _is_updating = true;
            Password = ((PasswordBox)Child).Password;
            _is_updating = false;
        }

        private static void _OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BindablePasswordBox box = (BindablePasswordBox)d;
            if (!box._is_updating)
            {
                ((PasswordBox)box.Child).Password = (string)e.NewValue ?? string.Empty;
            }
        }
    }
}
