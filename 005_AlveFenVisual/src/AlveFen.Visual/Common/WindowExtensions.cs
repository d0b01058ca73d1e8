/*
 * Stores and restores a window's placement as a string such as "Normal;10,20,800,600": the state
 * before the semicolon, the bounds after it. The bounds are written with the invariant culture, so
 * reading them back does not depend on the user's number format. EnsureVisibility moves a normal
 * window lying outside the virtual screen back to the work area's corner.
 */
using System;
using System.Globalization;
using System.Windows;

namespace AlveFen.Wpf.Common {
    /// <summary>
    /// Position and size of a window, kept as a string "state;left,top,width,height" in the settings
    /// </summary>
    public static class WindowExtensions {
        public static Rect GetBounds(this Window window) {
            // A maximized window reports the work area as its bounds, not its own coordinates.
            if (window.WindowState == WindowState.Maximized) {
                return SystemParameters.WorkArea;
            }
            return new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight);
        }

        public static string GetBoundsToString(this Window window) {
            // Minimized is stored as Normal, so a restored window does not start minimized.
            var state = window.WindowState == WindowState.Maximized ? WindowState.Maximized : WindowState.Normal;
            // Outside the Normal state the restore bounds are kept, so the size from before
            // maximizing survives.
            var bounds = window.WindowState == WindowState.Normal ? window.GetBounds() : window.RestoreBounds;
            return state + ";" + bounds.ToString(CultureInfo.InvariantCulture);
        }

        public static void SetBoundsFromString(this Window window, string bounds, WindowState fallback) {
            // Split always returns at least one element, so parts[0] exists even for a null or
            // empty string.
            var parts = (bounds ?? "").Split(';');
            if (parts.Length > 1) {
                try {
                    var rect = Rect.Parse(parts[1]);
                    window.WindowState = WindowState.Normal;
                    window.Left = rect.Left;
                    window.Top = rect.Top;
                    window.Width = rect.Width;
                    window.Height = rect.Height;
                } catch (SystemException) {
                    // a setting that is no bounds: the fallback state alone
                }
            }
            // The stored state overrides the Normal set above; a name that does not parse gives
            // the fallback.
            window.WindowState = Enum.TryParse(parts[0], out WindowState state) ? state : fallback;
        }

        public static void EnsureVisibility(this Window window) {
            var screen = new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop,
                SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);
            // Only the position moves back into view; the size stays as it is.
            if (window.WindowState == WindowState.Normal && !screen.IntersectsWith(window.GetBounds())) {
                window.Left = SystemParameters.WorkArea.Left;
                window.Top = SystemParameters.WorkArea.Top;
            }
        }
    }
}
