namespace ScreenRecorder.Core.Models;

/// <summary>Прямоугольник в физических пикселях экрана.</summary>
public readonly record struct ScreenRect(int X, int Y, int Width, int Height);
