// Stand-in for the display engine's library (namespaces Hi.Disp and Hi.Disp.Flag). DispEngine is
// the renderer, which is not rebuilt: each frame it hands over is the background colour alone, no
// scene is drawn, and no native engine is loaded. Its input handling (KeyDown, KeyUp, MouseMove,
// MouseButtonDown, MouseButtonUp, MouseWheel, the touch calls, MouseWheelTransform,
// MouseDragTransform and every key of KeyDownTransform but HOME) takes the call and does nothing.
using Hi.Geom;
using Hi.Native;
using System;
using System.Collections.Generic;

namespace Hi.Disp
{
    /// <summary>
    /// Something an engine shows.
    /// </summary>
    public interface IDisplayee
    {
    }

    /// <summary>
    /// Something that holds a DispEngine.
    /// </summary>
    public interface IGetDispEngine
    {
        DispEngine GetDispEngine();
    }

    /// <summary>
    /// Shows several displayees together.
    /// </summary>
    public class DispList : IDisplayee
    {
        public DispList(params IDisplayee[] items)
        {
            Items = items;
        }

        public IReadOnlyList<IDisplayee> Items { get; }
    }

    /// <summary>
    /// Draws triangles; every three vertices make one face.
    /// </summary>
    public class FaceDrawing : IDisplayee
    {
        public FaceDrawing(IReadOnlyList<Vec3d> vertices)
        {
            Vertices = vertices;
        }

        public IReadOnlyList<Vec3d> Vertices { get; }
    }

    /// <summary>
    /// Handed over with each frame.
    /// </summary>
    public class FramePins
    {
    }

    /// <summary>
    /// A scene and its camera; either may be null.
    /// </summary>
    public class DispEngineConfig
    {
        public IDisplayee? Displayee { get; set; }
        public SketchView? SketchView { get; set; }
    }

    /// <summary>
    /// Routes named scenes to whatever shows them.
    /// </summary>
    public static class DispFrameUtil
    {
        /// <summary>
        /// Shows a config under its title; set by the code that owns the windows.
        /// </summary>
        public static Action<string, DispEngineConfig>? UpdateByDispEngineConfigFunc { get; set; }

        /// <summary>
        /// Makes the config for the displayees and hands it to UpdateByDispEngineConfigFunc.
        /// </summary>
        public static DispEngineConfig Call(string title, params IDisplayee[] displayees)
        {
            var config = new DispEngineConfig()
            {
                Displayee = displayees.Length switch
                {
                    0 => null,
                    1 => displayees[0],
                    _ => new DispList(displayees),
                },
            };
            UpdateByDispEngineConfigFunc?.Invoke(title, config);
            return config;
        }
    }

    /// <summary>
    /// Receives a finished frame of w*h Bgra32 pixels; the buffer is valid only during the call.
    /// </summary>
    public unsafe delegate void FrameReadyHandler(byte* data, int w, int h, FramePins pins);

    /// <summary>
    /// The renderer. This stand-in fills each frame with the background colour.
    /// </summary>
    public class DispEngine : IDisposable
    {
        private bool started;
        private bool isVisible = true;
        private int width;
        private int height;

        /// <summary>
        /// There is no native engine to load.
        /// </summary>
        public static void Init()
        {
        }

        /// <summary>
        /// There is no native engine to free.
        /// </summary>
        public static void FinishDisp()
        {
        }

        public event FrameReadyHandler? FrameReady;

        public IDisplayee? Displayee { get; set; }
        public SketchView? SketchView { get; set; }
        /// <summary>
        /// RGB, each component 0 to 1.
        /// </summary>
        public Vec3d BackgroundColor { get; set; } = new Vec3d(0, 0, 0);
        /// <summary>
        /// 0 is clear, 1 is opaque.
        /// </summary>
        public double BackgroundOpacity { get; set; } = 1;

        public bool IsVisible
        {
            get => isVisible;
            set
            {
                isVisible = value;
                if (value)
                {
                    DrawFrame();
                }
            }
        }

        public void Start(int w, int h)
        {
            started = true;
            Resize(w, h);
        }

        public void Resize(int w, int h)
        {
            width = w;
            height = h;
            DrawFrame();
        }

        /// <summary>
        /// Stops drawing until the next Start.
        /// </summary>
        public void Terminate()
        {
            started = false;
        }

        public void Dispose()
        {
            Terminate();
        }

        /// <summary>
        /// Frames the bounding box of Displayee from the front; the view stays where there is no
        /// box.
        /// </summary>
        public void SetViewToHomeView()
        {
            var box = GeomUtil.GetBox3d(Displayee);
            if (box != null)
            {
                SketchView = box.FrontView;
            }
            DrawFrame();
        }

        public void KeyDownTransform(string key, key_table__transform_view_by_key_pressing_t table)
        {
            if (key == table.HOME)
            {
                SetViewToHomeView();
            }
        }

        public void MouseWheelTransform(int x, int y, double ratio)
        {
        }

        public void MouseDragTransform(int x, int y, mouse_button_table__transform_view_by_mouse_drag_t table)
        {
        }

        public void KeyDown(string key)
        {
        }

        public void KeyUp(string key)
        {
        }

        public void MouseMove(int x, int y)
        {
        }

        public void MouseButtonDown(long button)
        {
        }

        public void MouseButtonUp(long button)
        {
        }

        public void MouseWheel(int x, int y)
        {
        }

        public void TouchDown(int id, int x, int y)
        {
        }

        public void TouchMove(int id, int x, int y)
        {
        }

        public void TouchUp(int id)
        {
        }

        private unsafe void DrawFrame()
        {
            if (!started || !isVisible || width <= 0 || height <= 0)
            {
                return;
            }
            byte[] pixel =
            {
                ToByte(BackgroundColor.Z), ToByte(BackgroundColor.Y), ToByte(BackgroundColor.X),
                ToByte(BackgroundOpacity),
            };
            var pixels = new byte[width * height * 4];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = pixel[i % 4];
            }
            // Pinned only for the call, as the engine's own buffer is.
            fixed (byte* data = pixels)
            {
                FrameReady?.Invoke(data, width, height, new FramePins());
            }
        }

        private static byte ToByte(double unit)
        {
            return (byte)Math.Round(Math.Clamp(unit, 0, 1) * 255);
        }
    }
}

namespace Hi.Disp.Flag
{
    /// <summary>
    /// The axes flag; it has no geometry of its own.
    /// </summary>
    public class CoordinateDrawing : IDisplayee
    {
    }
}
