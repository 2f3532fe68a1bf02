/*
 * Wraps a PasswordBox as its only child and keeps the box's Password and PasswordProperty in step
 * both ways. Typing writes the dependency property, and a new bound value writes back into the
 * box.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValriRen.NVR
{
    /// <summary>
    /// A PasswordBox whose password can be bound through PasswordProperty (PasswordBox.Password is
    /// not a dependency property). Used by PasswordTextEditor.
    /// </summary>
    public class BindablePasswordBox : Decorator
    {
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.Register("Password", typeof(string), typeof(BindablePasswordBox),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordChanged));

        readonly PasswordBox _box = new PasswordBox();

        public BindablePasswordBox()
        {
            Child = _box;
            _box.PasswordChanged += (s, e) => SetValue(PasswordProperty, _box.Password);
        }

        static void OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = ((BindablePasswordBox)d)._box;
            // This check ends the loop: typing sets the property, and its callback would otherwise
            // assign the same password back into the box.
            if (box.Password != (string)e.NewValue)
                box.Password = (string)e.NewValue ?? string.Empty;
        }
    }
}
