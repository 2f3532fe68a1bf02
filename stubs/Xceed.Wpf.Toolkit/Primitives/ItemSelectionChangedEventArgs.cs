// A stand-in for the Extended WPF Toolkit's ItemSelectionChangedEventArgs (raised by the stand-in CheckComboBox).
using System;

namespace Xceed.Wpf.Toolkit.Primitives
{
  public class ItemSelectionChangedEventArgs : EventArgs
  {
  }
}
