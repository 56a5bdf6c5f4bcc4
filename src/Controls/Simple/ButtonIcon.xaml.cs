/*
 * Image-only button that dims its icon at rest, brightens it on hover and press, and raises Click
 * only when a left press and release both happen over it. Leaving the control cancels a pending
 * press.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;

namespace ZenteRa.Controls.Simple;

/// <summary>
/// Logica di interazione per ButtonIcon.xaml
/// </summary>
public partial class ButtonIcon : UserControl
{
    private double _defaultOpacity = 0.5;
    /// <summary>
    /// Set by a left press and cleared on release or mouse leave, so Click needs both down and up
    /// with no leave in between.
    /// </summary>
    private bool _didPress = false;

    [Category("Appearance")]
    public ImageSource Icon
    {
        get => ImageIcon.Source;
        set => ImageIcon.Source = value;
    }

    [Category("Appearance")]
    public double DefaultOpacity
    {
        get => _defaultOpacity;
        set
        {
            _defaultOpacity = value;
            ImageIcon.Opacity = _defaultOpacity;
        }
    }

    public event MouseButtonEventHandler Click;

    public ButtonIcon()
    {
        InitializeComponent();
    }

    protected override void OnMouseEnter(MouseEventArgs e)
    {
        ImageIcon.Opacity = 1;
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
        ImageIcon.Opacity = _defaultOpacity;
        _didPress = false;
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        ImageIcon.Opacity = 0.9;
        _didPress = true;
        e.Handled = true;
    }

    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        ImageIcon.Opacity = 1;
        if(_didPress)
            Click?.Invoke(this, e);
        _didPress = false;
        e.Handled = true;
    }

}
