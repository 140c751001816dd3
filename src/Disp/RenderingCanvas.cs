/*
 * Hosts a display engine inside WPF. An inner pane receives size, mouse, wheel, key and touch
 * input and forwards each to the current engine, and frames the engine reports are copied and
 * painted as the pane's background on the UI thread. The current engine is the one given as
 * DataContext, or else the control's own. Every handler looks it up again on each call, so a
 * DataContext change redirects all traffic at once. Visibility reaches the engine from the
 * control, the owning window's minimize state and system suspend/resume, so the engine is marked
 * invisible whenever nothing can be seen.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Runtime;
using System.Runtime.InteropServices;
using Hi.Geom;
using Hi.Disp;
using System.Windows.Threading;
using System.Runtime.CompilerServices;
using Hi.Native;
using Hi.PanelModels;
using System.Windows.Markup;
using Microsoft.Win32;

namespace Hi.WpfPlus.Disp
{
    public class RenderingCanvas : UserControl,IDisposable
    {
        public RenderingCanvas()
        {
            // No DataContext is set yet while the constructor runs, so these two settings reach
            // only the control's own engine, not one supplied later through DataContext.
            DispEngine.BackgroundColor = new Vec3d(0.1, 0.1, 0.5);
            DispEngine.BackgroundOpacity = 0.1;

            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            this.VerticalAlignment = VerticalAlignment.Stretch;
            this.Focusable = true;
            KeyboardNavigation.SetDirectionalNavigation(this, KeyboardNavigationMode.Cycle);

            this.DataContextChanged += CanvasDataContextChanged;

            // All input and size handlers hang on this inner pane rather than on the control
            // itself; it is the control's Content, so its RenderSize is the area the engine draws
            // into and its Background shows the frames.
            DisplayerPane = new UserControl();
            DisplayerPane.HorizontalAlignment = HorizontalAlignment.Stretch;
            DisplayerPane.VerticalAlignment = VerticalAlignment.Stretch;

            // The pane has to be focusable to receive KeyDown and KeyUp; mouse and touch presses
            // focus it explicitly.
            DisplayerPane.Focusable = true;
            DisplayerPane.IsTabStop = true;

            DisplayerPane.SizeChanged += RenderingCanvas_SizeChanged;
            DisplayerPane.MouseMove += RenderingCanvas_MouseMove;
            DisplayerPane.MouseDown += RenderingCanvas_MouseDown;
            DisplayerPane.MouseUp += RenderingCanvas_MouseUp;
            DisplayerPane.MouseWheel += RenderingCanvas_MouseWheel;
            DisplayerPane.KeyDown += RenderingCanvas_KeyDown;
            DisplayerPane.KeyUp += RenderingCanvas_KeyUp;
            DisplayerPane.Loaded += RenderingCanvas_Loaded;
            DisplayerPane.Unloaded += RenderingCanvas_Unloaded;
            DisplayerPane.IsVisibleChanged += DisplayerPane_IsVisibleChanged;
            DisplayerPane.TouchDown += RenderingCanvas_TouchDown;
            DisplayerPane.TouchMove += RenderingCanvas_TouchMove;
            DisplayerPane.TouchUp += RenderingCanvas_TouchUp;
            this.IsManipulationEnabled = true;
            InitializePowerManagement();
            this.Content = DisplayerPane;
        }
        /// <summary>
        /// Touch points are given in pane coordinates truncated to whole pixels and keyed by the
        /// device id, so the engine can follow several fingers at once; capturing the device keeps
        /// TouchMove and TouchUp coming to the pane after the finger leaves it.
        /// </summary>
        private void RenderingCanvas_TouchDown(object sender, TouchEventArgs e)
        {
            var point = e.GetTouchPoint(DisplayerPane).Position;
            DispEngine.TouchDown(e.TouchDevice.Id, (int)point.X, (int)point.Y);
            DisplayerPane.Focus();
            e.TouchDevice.Capture(DisplayerPane);
            e.Handled = true;
        }
        private void RenderingCanvas_TouchMove(object sender, TouchEventArgs e)
        {
            var point = e.GetTouchPoint(DisplayerPane).Position;
            DispEngine.TouchMove(e.TouchDevice.Id, (int)point.X, (int)point.Y);
            e.Handled = true;
        }
        /// <summary>
        /// TouchUp carries only the id, so the engine has to pair it with the earlier TouchDown of
        /// the same id.
        /// </summary>
        private void RenderingCanvas_TouchUp(object sender, TouchEventArgs e)
        {
            DispEngine.TouchUp(e.TouchDevice.Id);
            e.Handled = true;
        }

        /// <summary>
        /// Tracks the window that hosts the control so its minimize and restore reach the engine;
        /// the setter unhooks the previous window before hooking the new one, so at most one window
        /// is followed and setting null on Unloaded leaves no handler behind.
        /// </summary>
        private Window CurrentWindow
        {
            get => currentWindow;
            set
            {
                if (currentWindow != null)
                {
                    currentWindow.StateChanged -= RenderingCanvas_StateChanged;
                }

                currentWindow = value;

                if (currentWindow != null)
                {
                    currentWindow.StateChanged += RenderingCanvas_StateChanged;
                }
            }
        }

        /// <summary>
        /// Minimized marks the engine invisible, while Normal and Maximized mark it visible again;
        /// the sender is the window hooked through CurrentWindow.
        /// </summary>
        private void RenderingCanvas_StateChanged(object? sender, EventArgs e)
        {
            switch((sender as Window).WindowState)
            {
                case WindowState.Maximized:
                    DispEngine.IsVisible = true;
                    break;
                case WindowState.Minimized:
                    DispEngine.IsVisible = false;
                    break;
                case WindowState.Normal:
                    DispEngine.IsVisible = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// When a DispEngine arrives as DataContext, the old one is terminated and unhooked, and
        /// the new one starts at the pane's current size. The control's own engine stands in while
        /// DataContext is no DispEngine.
        /// </summary>
        private unsafe void CanvasDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A missing or non-engine value on either side stands for the own engine. Going from
            // null to engine E terminates the own engine and starts E, and going from E back to
            // null terminates E and restarts the own engine.
            var preDispEngine = e.OldValue as DispEngine ?? ownDispEngine;
            var newDispEngine = e.NewValue as DispEngine ?? ownDispEngine;
            if (preDispEngine != newDispEngine)
            {
                preDispEngine.Terminate();
                preDispEngine.FrameReady -= RenderingCanvas_BufferSwapped;

                newDispEngine.FrameReady += RenderingCanvas_BufferSwapped;
                // Start takes the pane's current size truncated to ints; before layout that size
                // may be 0 by 0, and SizeChanged then supplies the real size.
                newDispEngine.Start((int)DisplayerPane.RenderSize.Width, (int)DisplayerPane.RenderSize.Height);

                newDispEngine.IsVisible = IsVisible;
            }
        }
        UserControl DisplayerPane { get; }
        #region Power management
        /// <summary>
        /// SystemEvents is static, so this subscription keeps the control reachable until Dispose
        /// removes it.
        /// </summary>
        private void InitializePowerManagement()
        {
            Microsoft.Win32.SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
        }

        

        // 전원 상태 변경 이벤트 핸들러
        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // On resume the engine takes back the control's actual visibility instead of being
            // forced visible, so a canvas that was hidden before suspend stays hidden; other modes
            // such as StatusChange leave visibility unchanged.
            switch (e.Mode)
            {
                case PowerModes.Resume:
                    DispEngine.IsVisible = IsVisible;
                    break;

                case PowerModes.Suspend:
                    // 절전모드 진입: 렌더링 중단 또는 리소스 할당 해제
                    DispEngine.IsVisible = false;
                    break;
            }
        }
        #endregion // Power management

        /// <summary>
        /// The DispEngine given as DataContext, else the control's own; input, size and visibility
        /// go to the engine whose frames are painted.
        /// </summary>
        public DispEngine DispEngine => DataContext as DispEngine ?? ownDispEngine;
        /// <summary>
        /// Created with the control and the only engine the control disposes; an engine supplied
        /// through DataContext is left to whoever supplied it.
        /// </summary>
        private readonly DispEngine ownDispEngine = new DispEngine();

        /// <summary>
        /// Removing before adding keeps exactly one FrameReady subscription when the pane is loaded
        /// again after an unload, or when a DataContext change has already hooked the same engine.
        /// </summary>
        private unsafe void RenderingCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            CurrentWindow = Window.GetWindow(this);

            DispEngine.FrameReady -= RenderingCanvas_BufferSwapped;
            DispEngine.FrameReady += RenderingCanvas_BufferSwapped;
            DispEngine.Start((int)DisplayerPane.RenderSize.Width, (int)DisplayerPane.RenderSize.Height);

            DispEngine.IsVisible = IsVisible;
        }

        /// <summary>
        /// The engine is neither terminated nor disposed here, only detached from painting and from
        /// the window, so a later Loaded can hook and start it again.
        /// </summary>
        private unsafe void RenderingCanvas_Unloaded(object sender, RoutedEventArgs e)
        {
            DispEngine.IsVisible = IsVisible;
            DispEngine.FrameReady -= RenderingCanvas_BufferSwapped;
            CurrentWindow = null;
        }

        Dictionary<int, Point> TouchingPointsMap { get; } = new Dictionary<int, Point>();
        Dictionary<int, Point> PreviousTouchingPointsMap { get; } = new Dictionary<int, Point>();
        private Window currentWindow;
        private bool disposedValue;

        /// <summary>
        /// Receives a BGRA frame of w by h pixels at 4 bytes each; a null buffer is skipped.
        /// </summary>
        private unsafe void RenderingCanvas_BufferSwapped(byte* data, int w, int h, FramePins pins)
        {
            if (data == null)
            {
                return;
            }
            // The lambda below runs after this call returns, so the pixels are copied into a
            // managed array first; an 800 by 450 frame gives 800*450*4 = 1,440,000 bytes.
            int size = w * h * 4;
            byte[] bytes = new byte[size];
            unsafe
            {
                for (int i = 0; i < size; i++)
                {
                    bytes[i] = data[i];
                }
            }
            // InvokeAsync queues the paint on the pane's dispatcher without waiting, so this
            // handler may be called from any thread; rows are w*4 bytes, and the ImageBrush
            // stretches the frame over the whole pane background.
            DisplayerPane.Dispatcher.InvokeAsync(() =>
            {
                var bitmap = BitmapSource.Create(w, h, 1, 1, PixelFormats.Bgra32, null, bytes, w * 4);
                DisplayerPane.Background = new ImageBrush(bitmap);
            });
        }

        /// <summary>
        /// The engine's buffer follows the pane's layout size truncated to whole pixels, so a width
        /// of 640.6 becomes 640.
        /// </summary>
        private void RenderingCanvas_SizeChanged(object? sender, SizeChangedEventArgs e)
        {
            DispEngine.Resize((int)DisplayerPane.RenderSize.Width, (int)DisplayerPane.RenderSize.Height);
        }

        /// <summary>
        /// Reads the control's own IsVisible, which also turns false when the control or any
        /// ancestor is hidden.
        /// </summary>
        private void DisplayerPane_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            DispEngine.IsVisible = this.IsVisible;
        }

        /// <summary>
        /// Turns a WPF key into the key-name strings the engine compares against, in the style of
        /// web KeyboardEvent.key values. Letters come out lowercase whatever the Shift state, so
        /// Key.C gives 'a' + 2 = "c". D0 to D9 are the top-row digits, so numpad keys, punctuation
        /// and every unlisted key fall to "Unidentified". Left and right modifiers share one name.
        /// </summary>
        private static string WpfKeyToW3C(Key key)
        {
            return (key switch
            {
                Key.Home => "Home",
                Key.End => "End",
                Key.PageUp => "PageUp",
                Key.PageDown => "PageDown",
                Key.Left => "ArrowLeft",
                Key.Right => "ArrowRight",
                Key.Up => "ArrowUp",
                Key.Down => "ArrowDown",
                Key.Enter => "Enter",
                Key.Escape => "Escape",
                Key.Back => "Backspace",
                Key.Tab => "Tab",
                Key.Delete => "Delete",
                Key.Insert => "Insert",
                Key.Space => " ",
                >= Key.A and <= Key.Z => ((char)('a' + (key - Key.A))).ToString(),
                >= Key.D0 and <= Key.D9 => ((char)('0' + (key - Key.D0))).ToString(),
                >= Key.F1 and <= Key.F12 => key switch
                {
                    Key.F1 => "F1",
                    Key.F2 => "F2",
                    Key.F3 => "F3",
                    Key.F4 => "F4",
                    Key.F5 => "F5",
                    Key.F6 => "F6",
                    Key.F7 => "F7",
                    Key.F8 => "F8",
                    Key.F9 => "F9",
                    Key.F10 => "F10",
                    Key.F11 => "F11",
                    Key.F12 => "F12",
                },
                Key.LeftShift or Key.RightShift => "Shift",
                Key.LeftCtrl or Key.RightCtrl => "Control",
                Key.LeftAlt or Key.RightAlt => "Alt",
                _ => "Unidentified",
            });
        }

        private void RenderingCanvas_KeyUp(object? sender, KeyEventArgs e)
        {
            // Alt, F10 and keys pressed with Alt come as Key.System, with the real key in SystemKey.
            DispEngine.KeyUp(WpfKeyToW3C(e.Key == Key.System ? e.SystemKey : e.Key));
        }

        /// <summary>
        /// The key goes to the engine twice, once as a plain key event and once for view
        /// transforms, where the table names which key strings drive each view action; these
        /// strings have to match what WpfKeyToW3C produces for a binding to take effect.
        /// </summary>
        private void RenderingCanvas_KeyDown(object? sender, KeyEventArgs e)
        {
            var code = WpfKeyToW3C(e.Key == Key.System ? e.SystemKey : e.Key);
            DispEngine.KeyDown(code);
            DispEngine.KeyDownTransform(code, new key_table__transform_view_by_key_pressing_t()
            {
                HOME= "Home",
                PAGE_UP = "PageUp",
                PAGE_DOWN="PageDown",
                F1="F1",
                F2="F2",
                F3="F3",
                F4="F4",
                SHIFT="Shift",                
                ARROW_LEFT="ArrowLeft",
                ARROW_RIGHT="ArrowRight",
                ARROW_DOWN="ArrowDown",
                ARROW_UP="ArrowUp"
            });
        }

        /// <summary>
        /// WPF MouseDevice로부터 HiMouseButtonMask를 생성
        /// </summary>
        internal static HiMouseButtonMask GetMouseButtonMask(MouseDevice device)
        {
            // Starts from an empty mask and sets or clears each of the five button bits from the
            // device's current state, so buttons still held during another button's event are
            // included.
            HiMouseButtonMask mask = 0;
            mask.SetLeftPressed(device.LeftButton == MouseButtonState.Pressed);
            mask.SetMiddlePressed(device.MiddleButton == MouseButtonState.Pressed);
            mask.SetRightPressed(device.RightButton == MouseButtonState.Pressed);
            mask.SetXButton1Pressed(device.XButton1 == MouseButtonState.Pressed);
            mask.SetXButton2Pressed(device.XButton2 == MouseButtonState.Pressed);
            return mask;
        }

        /// <summary>
        /// Delta is divided by MouseWheelDeltaForOneLine (120) with integer division: one notch of
        /// 120 gives 1, -240 gives -2, and a fine-grained delta of 60 gives 0. The result goes both
        /// to the plain wheel event and to the view transform.
        /// </summary>
        private void RenderingCanvas_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            DispEngine.MouseWheel(0, e.Delta / Mouse.MouseWheelDeltaForOneLine);
            DispEngine.MouseWheelTransform(0, e.Delta / Mouse.MouseWheelDeltaForOneLine, 0.2);
        }

        private void RenderingCanvas_MouseUp(object? sender, MouseButtonEventArgs e)
        {
            // The button is sent as its MouseButton enum value, the same encoding the drag table
            // in RenderingCanvas_MouseMove uses (Left = 0, Right = 2).
            DispEngine.MouseButtonUp((long)e.ChangedButton);

            (sender as UIElement)?.ReleaseMouseCapture();
        }

        /// <summary>
        /// Capturing the mouse keeps MouseMove and MouseUp coming to the pane while a drag leaves
        /// it, and the matching MouseUp releases the capture.
        /// </summary>
        private void RenderingCanvas_MouseDown(object? sender, MouseButtonEventArgs e)
        {
            DispEngine.MouseButtonDown((long)e.ChangedButton);
            this.DisplayerPane.Focus();
            (sender as UIElement)?.CaptureMouse();
        }

        /// <summary>
        /// Each move is forwarded twice, as a plain position and as a drag step; the table maps the
        /// left and right buttons, in the same MouseButton encoding as MouseButtonDown, to the
        /// engine's drag transforms.
        /// </summary>
        private void RenderingCanvas_MouseMove(object? sender, MouseEventArgs e)
        {
            var curr = e.GetPosition(DisplayerPane);
            DispEngine.MouseMove((int)curr.X, (int)curr.Y);
            DispEngine.MouseDragTransform((int)curr.X, (int)curr.Y, new mouse_button_table__transform_view_by_mouse_drag_t()
            {
                LEFT_BUTTON = (long)MouseButton.Left,
                RIGHT_BUTTON = (long)MouseButton.Right,
            });
        }

        #region IDisposable Support
        /// <summary>
        /// disposedValue makes repeated calls do nothing; only the own engine is disposed, and an
        /// engine from DataContext is left to its owner.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // 관리되는 상태(관리되는 개체)를 삭제합니다.
                    // 상태 변경 이벤트 구독 해제
                    Microsoft.Win32.SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
                    ownDispEngine.Dispose();
                }

                disposedValue = true;
            }
        }

        // 삭제 가능한 패턴을 올바르게 구현하기 위해 추가된 코드입니다.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
