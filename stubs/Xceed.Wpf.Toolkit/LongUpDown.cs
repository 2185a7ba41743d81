// Stand-in for the Extended WPF Toolkit (Xceed.Wpf.Toolkit), which the package registry does not serve:
// LongUpDown, a numeric box that shows its value and takes typed input within Minimum..Maximum, with only
// the members that AD9864_74SpiGui uses.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Xceed.Wpf.Toolkit.Primitives;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit.Primitives
{
  /// <summary>
  /// A text box that holds a value within Minimum..Maximum and raises ValueChanged when it changes.
  /// </summary>
  public abstract class UpDownBase<T> : TextBox where T : struct, IComparable<T>
  {
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
        "Value", typeof(T?), typeof(UpDownBase<T>), new FrameworkPropertyMetadata(null, OnValueChanged, CoerceValue));

    public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
        "ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(UpDownBase<T>));

    public T? Minimum { get; set; }

    public T? Maximum { get; set; }

    public T? Value
    {
      get { return (T?)GetValue(ValueProperty); }
      set { SetValue(ValueProperty, value); }
    }

    public event RoutedPropertyChangedEventHandler<object> ValueChanged
    {
      add { AddHandler(ValueChangedEvent, value); }
      remove { RemoveHandler(ValueChangedEvent, value); }
    }

    protected abstract bool TryParse(string text, out T value);

    /// <summary>
    /// Takes typed input as the value, held within Minimum..Maximum.
    /// </summary>
    protected override void OnTextChanged(TextChangedEventArgs e)
    {
      base.OnTextChanged(e);
      T value;
      if (TryParse(Text, out value))
        Value = value;
    }

    /// <summary>
    /// Shows the value again in place of input that was out of range or not a number.
    /// </summary>
    protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
      base.OnLostKeyboardFocus(e);
      Text = Convert.ToString(Value);
    }

    private static object CoerceValue(DependencyObject d, object baseValue)
    {
      var box = (UpDownBase<T>)d;
      var value = (T?)baseValue;
      if (value.HasValue && box.Minimum.HasValue && value.Value.CompareTo(box.Minimum.Value) < 0)
        return box.Minimum;
      if (value.HasValue && box.Maximum.HasValue && value.Value.CompareTo(box.Maximum.Value) > 0)
        return box.Maximum;
      return value;
    }

    private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var box = (UpDownBase<T>)d;
      box.Text = Convert.ToString(e.NewValue);
      box.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
    }
  }
}

namespace Xceed.Wpf.Toolkit
{
  /// <summary>
  /// A numeric box for a long value.
  /// </summary>
  public class LongUpDown : UpDownBase<long>
  {
    protected override bool TryParse(string text, out long value)
    {
      return long.TryParse(text, out value);
    }
  }
}
