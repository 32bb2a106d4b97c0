/*
 * Hosts the main view: it creates MainWindowViewModel as the data context and runs the view
 * model's asynchronous initialization after the first render. It then hands the view model the
 * window's HotkeyManager and offers first-run shortcuts. The view model can veto closing; once the
 * window is closed, hotkeys are disposed and the view model is cleaned up. A mouse-wheel handler
 * scrolls the recordings list sideways.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using ScreenRecorder.Core.Services;
using ScreenRecorder.App.Services;
using ScreenRecorder.App.ViewModels;

namespace ScreenRecorder.App
{
    public partial class MainWindow : Window
    {
        private readonly HotkeyManager _hotkeys;

        public MainWindow()
        {
            // The data context is assigned before InitializeComponent, so the view model already
            // exists when the markup loads.
            DataContext = new MainWindowViewModel();

            InitializeComponent();

            _hotkeys = new HotkeyManager(this);
        }

        private MainWindowViewModel? Vm => DataContext as MainWindowViewModel;

        protected override async void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            if (Vm == null) return;

            try
            {
                // Hotkeys are attached and the first-run offer is made only after initialization
                // succeeds; any exception from these steps is shown instead of escaping this async
                // void handler.
                await Vm.InitializeAsync();
                Vm.AttachHotkeys(_hotkeys);
                ShellShortcuts.OfferFirstRun(this, Vm.IsTrialRestricted);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(
                    $"Ошибка инициализации окна:\n{ex.Message}",
                    "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (Vm != null && !Vm.ConfirmClose())
            {
                e.Cancel = true;
                return;
            }

            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Hotkeys are released first, with exceptions ignored, so a failed dispose still lets
            // Cleanup run.
            try { _hotkeys.Dispose(); } catch { }
            Vm?.Cleanup();
            base.OnClosed(e);
        }

        // Список записей идёт в один ряд: колесо с Shift, а также колесо при отсутствии
        // вертикальной полосы прокрутки листают его по горизонтали.
        private void OnRecordingsPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (sender is not ListView list) return;

            var viewer = FindScrollViewer(list);
            if (viewer == null) return;

            bool horizontalGesture = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
            bool canScrollSideways = viewer.ComputedVerticalScrollBarVisibility != Visibility.Visible;
            if (!horizontalGesture && !canScrollSideways) return;

            // Delta is positive when the wheel turns away from the user; subtracting it means one
            // notch down (Delta -120) moves offset 300 to 420, to the right.
            viewer.ScrollToHorizontalOffset(viewer.HorizontalOffset - e.Delta);
            e.Handled = true;
        }

        /// <summary>
        /// Depth-first search that returns the first ScrollViewer in child order, or null if the
        /// subtree has none.
        /// </summary>
        private static ScrollViewer? FindScrollViewer(DependencyObject root)
        {
            int count = VisualTreeHelper.GetChildrenCount(root);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(root, i);
                if (child is ScrollViewer viewer) return viewer;

                var nested = FindScrollViewer(child);
                if (nested != null) return nested;
            }

            return null;
        }
    }
}
