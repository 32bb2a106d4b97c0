using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace ScreenRecorder.App.Views;

/// <summary>
/// Окно обратного отсчёта перед началом записи. Отсчёт идёт заданное число секунд
/// (от 1 до 10), после чего запись можно запускать. Щелчок по окну, Esc или закрытие
/// окна отменяют запуск.
/// </summary>
public sealed partial class CountdownWindow : Window
{
    private readonly int _totalSeconds;
    private int _remaining;
    private DispatcherTimer? _timer;
    private TaskCompletionSource<bool>? _completion;
    private bool _finished;

    public CountdownWindow(int seconds)
    {
        InitializeComponent();

        // Out-of-range values are pulled into 1..10. For example, 0 becomes 1 and 15 becomes 10.
        _totalSeconds = Math.Clamp(seconds, 1, 10);
        _remaining = _totalSeconds;
        CountText.Text = _totalSeconds.ToString();

        PreviewKeyDown += OnPreviewKeyDown;
        MouseLeftButtonDown += OnMouseLeftButtonDown;
        Closing += OnClosing;
    }

    /// <summary>
    /// Показывает окно и таймер отсчёта. Возвращает true, когда отсчёт дошёл до конца и
    /// запись можно стартовать; false, если отсчёт прерван (Esc, щелчок по окну,
    /// закрытие окна).
    /// </summary>
    public Task<bool> ShowCountdownAsync()
    {
        // Continuations run asynchronously, so awaiting code does not run inside Finish before
        // Close. Repeated calls return the same task, and once finished they do not show the
        // window again.
        _completion ??= new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        if (!_finished)
        {
            _remaining = _totalSeconds;
            CountText.Text = _totalSeconds.ToString();

            // Tied to this window's Dispatcher, so ticks arrive on the UI thread.
            _timer = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher)
            {
                Interval = TimeSpan.FromSeconds(1),
            };
            _timer.Tick += OnTimerTick;
            _timer.Start();

            Show();
            Activate();
            Focus();
        }
        return _completion.Task;
    }

    private void OnTimerTick(object? sender, EventArgs e)
    {
        // The first tick comes after one second. With 3 seconds the display shows 3, 2, 1, and the
        // third tick finishes without ever showing 0.
        _remaining--;
        if (_remaining <= 0)
        {
            Finish(result: true);
            return;
        }
        CountText.Text = _remaining.ToString();
    }

    private void OnPreviewKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            e.Handled = true;
            Finish(result: false);
        }
    }

    private void OnMouseLeftButtonDown(object? sender, MouseButtonEventArgs e)
    {
        e.Handled = true;
        Finish(result: false);
    }

    private void OnClosing(object? sender, CancelEventArgs e)
    {
        StopTimer();
        // Covers closing the window by other means. When Finish calls Close, _finished is already
        // set, so the result is not overwritten.
        if (!_finished)
        {
            _finished = true;
            _completion?.TrySetResult(false);
        }
    }

    private void Finish(bool result)
    {
        // Makes repeated calls (a key and a click, or a tick after cancel) no-ops.
        if (_finished) return;
        _finished = true;
        StopTimer();
        _completion?.TrySetResult(result);
        Close();
    }

    private void StopTimer()
    {
        if (_timer == null) return;
        _timer.Stop();
        _timer.Tick -= OnTimerTick;
        _timer = null;
    }
}
