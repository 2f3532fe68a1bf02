// A stand-in for the Extended WPF Toolkit's TimePicker: a text box that edits the time of day of Value.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
  public class TimePicker : TextBox
  {
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register("Value", typeof(DateTime?), typeof(TimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

    public DateTime? Value
    {
      get { return (DateTime?)GetValue(ValueProperty); }
      set { SetValue(ValueProperty, value); }
    }

    private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var picker = (TimePicker)d;
      var value = (DateTime?)e.NewValue;
      // Always HH:mm:ss here; the toolkit's default format is the culture's short time.
      picker.Text = value.HasValue ? value.Value.ToString("HH:mm:ss") : string.Empty;
    }

    protected override void OnLostFocus(RoutedEventArgs e)
    {
      base.OnLostFocus(e);
      TimeSpan time;
      if (TimeSpan.TryParse(Text, out time))
        Value = (Value ?? DateTime.Today).Date + time;
      else
        Text = Value.HasValue ? Value.Value.ToString("HH:mm:ss") : string.Empty;
    }
  }
}
