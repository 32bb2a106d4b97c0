/*
 * Covers the whole virtual screen with an overlay on which the user drags a rectangle, and returns
 * that rectangle in physical screen pixels through SelectedRegion. Bounds are first set in DIPs
 * from SystemParameters. Once the window handle exists, they are reset to the given pixel
 * rectangle and the monitor DPI scale is read. Mouse down captures the mouse and starts the drag,
 * moves redraw the selection and size label, and mouse up converts the drag to pixels, clamps it
 * and ends the dialog. Esc, a drag under 8 DIPs, or an empty result after clamping cancel, leaving
 * SelectedRegion null.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using ScreenRecorder.Core.Models;
using ScreenRecorder.Core.Native;

namespace ScreenRecorder.App.Views
{
    /// <summary>
    /// Полноэкранный прозрачный овлей для выбора произвольной области записи.
    /// Пользователь тянет мышью прямоугольник, получая результат в виде ScreenRect
    /// в экранных координатах.
    /// Esc — отмена.
    /// </summary>
    public partial class RegionSelectorWindow : Window
    {
        /// <summary>
        /// Drags narrower or shorter than this many DIPs count as a click and cancel the selection.
        /// </summary>
        private const double MinSelectionDip = 8;

        private readonly ScreenRect _virtualScreen;
        /// <summary>
        /// Both scale factors stay 1.0 unless a positive DPI is read in OnSourceInitialized.
        /// </summary>
        private double _dpiScaleX = 1.0;
        private double _dpiScaleY = 1.0;
        private Point _startPoint;
        private bool _isDragging;

        public RegionSelectorWindow(ScreenRect virtualScreen)
        {
            _virtualScreen = virtualScreen;
            InitializeComponent();
            ApplyBoundsFromSystemParameters();
            PreviewKeyDown += OnPreviewKeyDown;
        }

        /// <summary>
        /// Выбранная область в экранных координатах; null если отменено.
        /// </summary>
        public ScreenRect? SelectedRegion { get; private set; }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            try
            {
                // The window handle exists only from this point, so DPI lookup and pixel
                // positioning happen here rather than in the constructor; if GetDpi throws
                // InvalidOperationException, the 1.0 defaults remain.
                var dpi = VisualTreeHelper.GetDpi(this);
                if (dpi.DpiScaleX > 0 && dpi.DpiScaleY > 0)
                {
                    _dpiScaleX = dpi.DpiScaleX;
                    _dpiScaleY = dpi.DpiScaleY;
                }
            }
            catch (InvalidOperationException)
            {
            }

            ApplyBoundsFromVirtualScreen();
        }

        protected override void OnClosed(EventArgs e)
        {
            PreviewKeyDown -= OnPreviewKeyDown;
            base.OnClosed(e);
        }

        private void ApplyBoundsFromSystemParameters()
        {
            WindowState = WindowState.Normal;
            Left = SystemParameters.VirtualScreenLeft;
            Top = SystemParameters.VirtualScreenTop;
            Width = SystemParameters.VirtualScreenWidth;
            Height = SystemParameters.VirtualScreenHeight;
        }

        // Ставит окно точно поверх виртуального экрана в физических пикселях.
        private void ApplyBoundsFromVirtualScreen()
        {
            // The null insert-after handle is ignored because of SWP_NOZORDER; SWP_NOACTIVATE
            // keeps activation unchanged.
            NativeMethods.SetWindowPos(new WindowInteropHelper(this).Handle, IntPtr.Zero,
                _virtualScreen.X, _virtualScreen.Y, _virtualScreen.Width, _virtualScreen.Height,
                NativeMethods.SWP_NOZORDER | NativeMethods.SWP_NOACTIVATE);
        }

        /// <summary>
        /// Maps a window-relative DIP point to screen pixels by scaling it and offsetting from the
        /// virtual screen origin; with origin X -1920 and scale 1.5, DIP X 100 becomes -1770.
        /// </summary>
        private Point DipToScreen(Point dip) =>
            new(_virtualScreen.X + dip.X * _dpiScaleX, _virtualScreen.Y + dip.Y * _dpiScaleY);

        /// <summary>
        /// Intersects the rectangle with the virtual screen; with no overlap the width or height
        /// comes out zero or negative, which the caller treats as a cancel.
        /// </summary>
        private ScreenRect ClampToVirtualScreen(ScreenRect r)
        {
            int left = Math.Max(r.X, _virtualScreen.X);
            int top = Math.Max(r.Y, _virtualScreen.Y);
            int right = Math.Min(r.X + r.Width, _virtualScreen.X + _virtualScreen.Width);
            int bottom = Math.Min(r.Y + r.Height, _virtualScreen.Y + _virtualScreen.Height);
            return new ScreenRect(left, top, right - left, bottom - top);
        }

        private Point CurrentMouseDip()
        {
            var pos = Mouse.GetPosition(this);
            // Clamping keeps the drag endpoints inside the window even when the captured mouse
            // leaves it.
            return new Point(
                Math.Clamp(pos.X, 0, Math.Max(0, ActualWidth)),
                Math.Clamp(pos.Y, 0, Math.Max(0, ActualHeight)));
        }

        private void OnOverlayMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _startPoint = CurrentMouseDip();
            _isDragging = true;
            // Capture keeps move and button-up events coming to this window while the pointer is
            // outside the overlay element.
            CaptureMouse();
            SelectionBorder.Visibility = Visibility.Visible;
            SizeLabel.Visibility = Visibility.Visible;
            UpdateSelectionVisual(_startPoint);
            e.Handled = true;
        }

        private void OnOverlayMouseMove(object sender, MouseEventArgs e)
        {
            if (!_isDragging)
            {
                return;
            }

            UpdateSelectionVisual(CurrentMouseDip());
        }

        private void OnOverlayMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_isDragging)
            {
                return;
            }

            _isDragging = false;
            ReleaseMouseCapture();
            e.Handled = true;

            var endPoint = CurrentMouseDip();
            double w = Math.Abs(endPoint.X - _startPoint.X);
            double h = Math.Abs(endPoint.Y - _startPoint.Y);
            // For example, a 5×200 DIP drag ends here as a cancel.
            if (w < MinSelectionDip || h < MinSelectionDip)
            {
                Finish(canceled: true);
                return;
            }

            // Using the min and max corners makes the result independent of drag direction.
            var startScreen = DipToScreen(new Point(
                Math.Min(_startPoint.X, endPoint.X),
                Math.Min(_startPoint.Y, endPoint.Y)));
            var endScreen = DipToScreen(new Point(
                Math.Max(_startPoint.X, endPoint.X),
                Math.Max(_startPoint.Y, endPoint.Y)));

            var region = new ScreenRect(
                (int)Math.Round(startScreen.X),
                (int)Math.Round(startScreen.Y),
                (int)Math.Round(endScreen.X - startScreen.X),
                (int)Math.Round(endScreen.Y - startScreen.Y));

            // Normalize flips any negative width or height before clamping.
            region = Normalize(region);
            region = ClampToVirtualScreen(region);

            if (region.Width <= 0 || region.Height <= 0)
            {
                Finish(canceled: true);
                return;
            }

            SelectedRegion = region;
            Finish(canceled: false);
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                Finish(canceled: true);
            }
        }

        private void UpdateSelectionVisual(Point current)
        {
            var left = Math.Min(_startPoint.X, current.X);
            var top = Math.Min(_startPoint.Y, current.Y);
            var width = Math.Abs(current.X - _startPoint.X);
            var height = Math.Abs(current.Y - _startPoint.Y);

            SelectionBorder.Margin = new Thickness(left, top, 0, 0);
            SelectionBorder.Width = width;
            SelectionBorder.Height = height;

            // The label shows physical pixels: a 200 DIP width at scale 1.25 reads 250.
            int physicalW = (int)Math.Round(width * _dpiScaleX);
            int physicalH = (int)Math.Round(height * _dpiScaleY);
            SizeText.Text = $"{physicalW}×{physicalH}";

            // The label sits 10 DIPs beyond the selection's bottom-right corner, but no closer
            // than 8 DIPs to the window's right and bottom edges.
            double labelLeft = Math.Min(left + width + 10, Math.Max(0, ActualWidth - SizeLabel.ActualWidth - 8));
            double labelTop = Math.Min(top + height + 10, Math.Max(0, ActualHeight - SizeLabel.ActualHeight - 8));
            SizeLabel.Margin = new Thickness(labelLeft, labelTop, 0, 0);
        }

        private static ScreenRect Normalize(ScreenRect r)
        {
            int x1 = Math.Min(r.X, r.X + r.Width);
            int y1 = Math.Min(r.Y, r.Y + r.Height);
            int x2 = Math.Max(r.X, r.X + r.Width);
            int y2 = Math.Max(r.Y, r.Y + r.Height);
            return new ScreenRect(x1, y1, x2 - x1, y2 - y1);
        }

        private void Finish(bool canceled)
        {
            SelectionBorder.Visibility = Visibility.Collapsed;
            SizeLabel.Visibility = Visibility.Collapsed;
            if (_isDragging)
            {
                _isDragging = false;
                ReleaseMouseCapture();
            }

            try
            {
                // Setting DialogResult closes a window shown with ShowDialog; for a window not
                // shown modally it throws InvalidOperationException, and the window is closed
                // directly instead.
                DialogResult = !canceled;
            }
            catch (InvalidOperationException)
            {
                Close();
            }
        }
    }
}
