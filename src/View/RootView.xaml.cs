/*
 * Hosts the setup window. It takes a RootViewModel as its data context, closes the engine's splash
 * screen once loaded and shuts down the UI dispatcher when closed. While open, it places images on
 * a canvas according to the installation state. Each cloud image gets its own 120-second looping
 * storyboard, with start delays spread across that loop by the order in which the clouds finish
 * loading. Closing is refused while the installation is Applying, Uninstalling or Checking, and
 * End lets other threads close the window through the dispatcher.
 */
using Prism.Setup.UX.ViewModel;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Prism.Setup.UX.View
{
    /// <summary>
    /// Interaction logic for RootView.xaml
    /// </summary>
    public partial class RootView : Window
    {
        /// <summary>
        /// Length in seconds of one cloud loop (two 60-second legs), and the span over which cloud
        /// start delays are spread.
        /// </summary>
        public const double LEG = 120;
        private int _cloudsInitiated = 0;
        /// <summary>
        /// Counts the clouds whose Loaded handler has run; each cloud reads it right after
        /// incrementing it, so the value is that cloud's 1-based load order.
        /// </summary>
        public int CloudsInitated
        {
            get { return _cloudsInitiated; }
            private set { _cloudsInitiated = value; }
        }
        public int CountClouds
        {
            get
            {
                if (_canvas == null ||
                    _canvas.Children == null) return 0;

                // Counts every Image child of the canvas minus one, so one Image is left out of
                // the cloud count used for delays.
                return _canvas.Children.OfType<Image>().Count() - 1;
            }
        }

        public RootView(RootViewModel viewModel)
        {
            // Set before InitializeComponent so bindings created while the XAML loads already see
            // the view model.
            DataContext = viewModel;

            Loaded += (sender, e) => WixUx.Model.Engine.CloseSplashScreen();
            // Ending the dispatcher stops this thread's message loop, so closing the window ends
            // the UI thread.
            Closed += (sender, e) => Dispatcher.InvokeShutdown();

            InitializeComponent();
        }

        public void Run()
        {
            Show();
        }
        /// <summary>
        /// Safe to call from a non-UI thread; Invoke blocks the caller until Close has run on the
        /// UI thread.
        /// </summary>
        public void End()
        {
            // Invoke operation on UI thread.
            Dispatcher.Invoke(new Action(() => Close()));
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Image_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var img = sender as Image;
            if (img == null ||
                !img.IsLoaded) return;

            // Places the image horizontally. While Checking, its right edge sits 30 px from the
            // canvas's right edge; while Uninstall, 52 px; otherwise it is centered. For example,
            // a 600 canvas and a 200 image give 370, 348 or 200.
            if (e.WidthChanged &&
                e.NewSize.Width > 0)
            {
                if (DataContext is RootViewModel && (DataContext as RootViewModel).InstallationViewModel != null)
                {
                    var state = (DataContext as RootViewModel).InstallationViewModel.State;
                    if (state == InstallationState.Checking)
                    {
                        Canvas.SetLeft(img, (_canvas.ActualWidth - 30) - img.ActualWidth);
                        return;
                    }
                    else if (state == InstallationState.Uninstall)
                    {
                        Canvas.SetLeft(img, (_canvas.ActualWidth - 52) - img.ActualWidth);
                        return;
                    }
                }

                Canvas.SetLeft(img, (_canvas.ActualWidth - img.ActualWidth) * .5);
            }
        }

        private void Cloud_Loaded(object sender, RoutedEventArgs e)
        {
            // Phase one (0–60 s) drifts the cloud from the right edge to center while it descends
            // and grows. Phase two (60–120 s) carries it off the left edge while it rises and
            // shrinks. It fades in over the first 5 s.
            var cloud = sender as Image;
            if (cloud == null) return;

            CloudsInitated++;

            var width = cloud.ActualWidth;
            var height = cloud.ActualHeight;

            var canvasW = _canvas.ActualWidth;
            var canvasH = _canvas.ActualHeight;

            var initialScaleValue = .6;
            var finalScaleValue = 1;
            // The transform must be assigned here because the scale animations target
            // RenderTransform.ScaleX and ScaleY by path; it starts at 0.6 to match their From
            // value.
            var scale = new ScaleTransform(initialScaleValue, initialScaleValue, 1, 1);
            cloud.RenderTransformOrigin = new Point(0.5, 0.5);
            cloud.RenderTransform = scale;

            // Moves from the canvas width (just past the right edge) to the centered position; for
            // example, a canvas of 800 and a cloud of 100 give 800 to 350.
            var animL = new DoubleAnimation()
            {
                BeginTime = TimeSpan.FromSeconds(0),
                From = canvasW,
                To = (canvasW - width) * .5,
                RepeatBehavior = new RepeatBehavior(1),
                AutoReverse = false,
                Duration = TimeSpan.FromSeconds(60),
                EasingFunction = new ExponentialEase() { EasingMode = EasingMode.EaseIn }
            };

            // Starts half a cloud height above the canvas and sinks to 12% of the canvas height.
            var animT = new DoubleAnimation()
            {
                BeginTime = TimeSpan.FromSeconds(0),
                From = -height * .5,
                To = canvasH * .12,
                RepeatBehavior = new RepeatBehavior(1),
                AutoReverse = false,
                Duration = TimeSpan.FromSeconds(60),
                EasingFunction = new ExponentialEase() { EasingMode = EasingMode.EaseOut }
            };

            var fadein = new DoubleAnimation()
            {
                BeginTime = TimeSpan.FromSeconds(0),
                From = 0,
                To = 1,
                RepeatBehavior = new RepeatBehavior(1),
                AutoReverse = false,
                Duration = TimeSpan.FromSeconds(5)
            };

            var scaleUp = new DoubleAnimation()
            {
                BeginTime = TimeSpan.FromSeconds(0),
                From = initialScaleValue,
                To = finalScaleValue,
                RepeatBehavior = new RepeatBehavior(1),
                AutoReverse = false,
                Duration = animT.Duration,
                EasingFunction = new ExponentialEase() { EasingMode = EasingMode.EaseIn }
            };
            // One animation drives one property, so the clone drives ScaleY while the original
            // drives ScaleX.
            var scaleUp2 = scaleUp.Clone();

            var left = TimeSpan.FromSeconds(60);
            // Starts when the first leg ends and continues from its end value to minus the cloud
            // width, fully off the left edge (for example, 350 to -100).
            var animL2 = new DoubleAnimation()
            {
                BeginTime = left,
                From = animL.To,
                To = -width,
                RepeatBehavior = new RepeatBehavior(1),
                AutoReverse = false,
                Duration = TimeSpan.FromSeconds(60),
                EasingFunction = new ExponentialEase() { EasingMode = EasingMode.EaseOut }
            };

            var top = TimeSpan.FromSeconds(60);
            var animT2 = new DoubleAnimation()
            {
                BeginTime = top,
                From = animT.To,
                To = animT.From,
                RepeatBehavior = new RepeatBehavior(1),
                AutoReverse = false,
                Duration = TimeSpan.FromSeconds(60),
                EasingFunction = new ExponentialEase() { EasingMode = EasingMode.EaseIn }
            };

            // Begins at 115 s so the 5-second fade ends exactly when the 120-second timeline ends,
            // with the cloud off screen.
            var fadeout = new DoubleAnimation()
            {
                BeginTime = TimeSpan.FromSeconds(115),
                From = 1,
                To = 0,
                RepeatBehavior = new RepeatBehavior(1),
                AutoReverse = false,
                Duration = TimeSpan.FromSeconds(5)
            };

            var scaleDown = new DoubleAnimation()
            {
                BeginTime = animT2.BeginTime,
                From = finalScaleValue,
                To = initialScaleValue,
                RepeatBehavior = new RepeatBehavior(1),
                AutoReverse = false,
                Duration = animT2.Duration,
                EasingFunction = new ExponentialEase() { EasingMode = EasingMode.EaseOut }
            };
            var scaleDown2 = scaleDown.Clone();

            Storyboard.SetTarget(animL, cloud);
            Storyboard.SetTarget(animL2, cloud);
            Storyboard.SetTarget(animT, cloud);
            Storyboard.SetTarget(animT2, cloud);
            Storyboard.SetTarget(fadein, cloud);
            Storyboard.SetTarget(fadeout, cloud);
            Storyboard.SetTarget(scaleUp, cloud);
            Storyboard.SetTarget(scaleUp2, cloud);
            Storyboard.SetTarget(scaleDown, cloud);
            Storyboard.SetTarget(scaleDown2, cloud);

            Storyboard.SetTargetProperty(animL, new PropertyPath(Canvas.LeftProperty));
            Storyboard.SetTargetProperty(animL2, new PropertyPath(Canvas.LeftProperty));
            Storyboard.SetTargetProperty(animT, new PropertyPath(Canvas.TopProperty));
            Storyboard.SetTargetProperty(animT2, new PropertyPath(Canvas.TopProperty));
            Storyboard.SetTargetProperty(fadein, new PropertyPath(OpacityProperty));
            Storyboard.SetTargetProperty(fadeout, new PropertyPath(OpacityProperty));
            Storyboard.SetTargetProperty(scaleUp, new PropertyPath("RenderTransform.ScaleX"));
            Storyboard.SetTargetProperty(scaleUp2, new PropertyPath("RenderTransform.ScaleY"));
            Storyboard.SetTargetProperty(scaleDown, new PropertyPath("RenderTransform.ScaleX"));
            Storyboard.SetTargetProperty(scaleDown2, new PropertyPath("RenderTransform.ScaleY"));
            // Staggers clouds across one loop by load order; LEG is a double, so nothing
            // truncates. For example, with 4 counted clouds the third one loaded waits 120*(3-1)/4
            // = 60 s, and the first starts at once.
            var delaySec = (LEG * (CloudsInitated - 1) / CountClouds);
            // BeginTime delays only the first run; after that, the 120-second timeline repeats
            // forever without the delay.
            var s = new Storyboard()
            {
                BeginTime = TimeSpan.FromSeconds(delaySec),
                RepeatBehavior = RepeatBehavior.Forever
            };
            s.Children.Add(animL);
            s.Children.Add(animL2);
            s.Children.Add(animT);
            s.Children.Add(animT2);
            s.Children.Add(fadein);
            s.Children.Add(fadeout);
            s.Children.Add(scaleUp);
            s.Children.Add(scaleUp2);
            s.Children.Add(scaleDown);
            s.Children.Add(scaleDown2);

            s.Begin();
        }

        /// <summary>
        /// Cancels the close while Applying, Uninstalling or Checking; without a view model or
        /// installation view model, any cancel value already set is kept.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            var vm = DataContext as RootViewModel;
            if (vm != null &&
                vm.InstallationViewModel != null)
                e.Cancel = vm.InstallationViewModel.State == InstallationState.Applying ||
                           vm.InstallationViewModel.State == InstallationState.Uninstalling ||
                           vm.InstallationViewModel.State == InstallationState.Checking;

            base.OnClosing(e);
        }
    }
}
