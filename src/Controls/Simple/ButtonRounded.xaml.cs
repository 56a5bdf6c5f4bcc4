/*
 * A rounded push button that recolors its background and caption on hover, press and release,
 * using theme colors looked up by resource key. It raises Click only when a left press and its
 * release both happen on the control with no mouse-leave in between. The mouse overrides share
 * _didPress to pair the down and up events. Background colors are resolved in the constructor and
 * again whenever UseRedColor is set, and disabling the control drops its opacity to half.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ZenteRa.Controls.Simple
{
	/// <summary>
	/// Lógica de interacción para ButtonRounded.xaml
	/// </summary>
	public partial class ButtonRounded : UserControl
	{
		// Private variables
		private bool _useRedColor = false;
		/// <summary>
		/// Set on left button down and cleared on leave and on up, so a release counts as a click
		/// only if the press also began here.
		/// </summary>
		private bool _didPress = false;

		// Colors
		private Color _normalColor;
		private Color _hoverColor;
		private Color _pressedColor;
		private readonly Color _textNormalColor;
		private readonly Color _textHoverColor;

		// Events
		public event MouseButtonEventHandler Click;

		// Getters and setters
		[System.ComponentModel.Category("Settings")]
		public ImageSource Icon
		{
			get { return IconImage.Source; }
			set
			{
				IconImage.Source = value;
				// A null source collapses the image so it takes no layout space beside the label.
				IconImage.Visibility = value == null ? Visibility.Collapsed : Visibility.Visible;
			}
		}

		[System.ComponentModel.Category("Settings")]
		public object Label
		{
			get { return TextLabel.Content; }
			set { TextLabel.Content = value; }
		}

		[System.ComponentModel.Category("Settings")]
		public bool UseRedColor
		{
			get { return _useRedColor; }
			set
			{
				_useRedColor = value;
				// Setting this re-reads all three background colors and resets the background to
				// the normal color, even while the pointer is hovering.
				_normalColor = (Color)FindResource(_useRedColor ? "ZenroroRedColor" : "ZenroroBlueColor");
				_hoverColor = (Color)FindResource(_useRedColor ? "ZenroroLightRedColor" : "ZenroroLightBlueColor");
				_pressedColor = (Color)FindResource(_useRedColor ? "ZenroroDarkRedColor" : "ZenroroDarkBlueColor");
				BorderBackground.Background = new SolidColorBrush(_normalColor);
			}
		}

		public ButtonRounded()
		{
			InitializeComponent();

			// Link colors
			_normalColor = (Color)FindResource(_useRedColor ? "ZenroroRedColor" : "ZenroroBlueColor");
			_hoverColor = (Color)FindResource(_useRedColor ? "ZenroroLightRedColor" : "ZenroroLightBlueColor");
			_pressedColor = (Color)FindResource(_useRedColor ? "ZenroroDarkRedColor" : "ZenroroDarkBlueColor");
			_textNormalColor = (Color)FindResource("TextColor");
			_textHoverColor = (Color)FindResource("TextLightColor");
			BorderBackground.Background = new SolidColorBrush(_normalColor);
			TextLabel.Foreground = new SolidColorBrush(_textNormalColor);

			// Subscribed once here, so opacity tracks every later enable or disable.
			IsEnabledChanged += OnEnableDisable;
		}

		protected override void OnMouseEnter(MouseEventArgs e)
		{
			// Hover lightens the background and the caption.
			BorderBackground.Background = new SolidColorBrush(_hoverColor);
			TextLabel.Foreground = new SolidColorBrush(_textHoverColor);
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
			BorderBackground.Background = new SolidColorBrush(_normalColor);
			TextLabel.Foreground = new SolidColorBrush(_textNormalColor);
			_didPress = false;
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			BorderBackground.Background = new SolidColorBrush(_pressedColor);
			TextLabel.Foreground = new SolidColorBrush(_textNormalColor);
			_didPress = true;
			// Marking the event handled stops it from bubbling to ancestor elements.
			e.Handled = true;
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			BorderBackground.Background = new SolidColorBrush(_normalColor);
			// The pointer is still over the control after release, so the caption returns to its
			// hover color while the background returns to normal.
			TextLabel.Foreground = new SolidColorBrush(_textHoverColor);
			if (_didPress)
			{
				// Subscribers receive the button-up event arguments, not the ones from the press.
				Click?.Invoke(this, e);
			}
			_didPress = false;
			e.Handled = true;
		}

		private void OnEnableDisable(object sender, DependencyPropertyChangedEventArgs e)
		{
			Opacity = (bool)e.NewValue ? 1 : 0.5;
		}
	}
}
