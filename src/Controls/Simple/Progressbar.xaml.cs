/*
 * Shows an indeterminate bar whose inner element's width bounces between 30 and 196 forever. The
 * animation starts on Loaded and restarts on a size change only when none is running. SetProgress
 * just stores its value in a field.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ZenteRa.Controls.Simple
{
	/// <summary>
	/// Lógica de interacción para Progressbar.xaml
	/// </summary>
	public partial class Progressbar : UserControl
	{
		// Private
		private double _progress;

		public Progressbar()
		{
			InitializeComponent();
			Loaded += OnLoaded;
		}

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			// Checking for a running animation keeps each resize from restarting the bounce.
			if(!Bouncer.HasAnimatedProperties)
				AnimateBounce();
		}

		public void SetProgress(double progress)
		{
			_progress = progress;
		}

		private void AnimateBounce()
		{
			// Make it bounce
			DoubleAnimation animation = new DoubleAnimation()
			{
				Duration = TimeSpan.FromSeconds(0.5),
				RepeatBehavior = RepeatBehavior.Forever,
				AutoReverse = true,
				From = 30,
				To = 196
			};
			// With AutoReverse each 0.5 second leg runs once each way, so one grow-and-shrink
			// cycle takes 1 second.
			Bouncer.BeginAnimation(WidthProperty, animation);
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			AnimateBounce();
		}
	}
}
