/*
 * Backs DispFrameUtil with WPF windows. The static constructor registers ApplyConfig as its update
 * callback. Each call, keyed by a title, creates or reuses one RenderingWindow for that title and
 * pushes the config's displayee and sketch view into its engine. RunApplication then runs the WPF
 * message loop until the last window closes.
 */
using Hi.Disp;
using Hi.Geom;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Hi.WpfPlus.Disp
{
    public static class WpfDispUtil
    {


        // Dictionary는 thread-safe하지 않기 때문에 ConcurrentDictionary 사용
        private static readonly ConcurrentDictionary<string, RenderingWindow> KeyToWindowDictionary = new();

        /// <summary>
        /// Runs on the first use of WpfDispUtil, so the callback is in place before Call or
        /// RunApplication forwards to DispFrameUtil.
        /// </summary>
        static WpfDispUtil()
        {
            DispFrameUtil.UpdateByDispEngineConfigFunc = ApplyConfig;
        }
        
        public static void Init()
        {
            DispEngine.Init();
        }

        private static void ApplyConfig(string key, DispEngineConfig config)
        {
            if (!KeyToWindowDictionary.TryGetValue(key, out var window))
            {
                // The Application must exist before the window, or closing the window never ends
                // RunApplication's loop.
                _ = Application.Current ?? new System.Windows.Application();
                window = new RenderingWindow() { Title = key };
                // Removing the entry when the window closes lets a later call with the same key
                // open a fresh window instead of reusing a closed one.
                window.Closed += (s, e) => KeyToWindowDictionary.TryRemove(key, out _);
                KeyToWindowDictionary[key] = window;
                window.Show();
            }

            var engine = window.GetDispEngine();

            if (config.Displayee != null)
            {
                engine.Displayee = config.Displayee;
            }
            // A missing sketch view is derived from the front view of the displayee's bounding box
            // and written back into the config; with no displayee or no box it stays null, and the
            // engine's sketch view is left as it was.
            if (config.SketchView == null)
            {
                config.SketchView = config.Displayee == null ? null : GeomUtil.GetBox3d(config.Displayee)?.FrontView;
            }
            if (config.SketchView != null)
            {
                engine.SketchView = config.SketchView;
            }
        }

        public static DispEngineConfig Call(string title, params IDisplayee[] displayees)
        {
            return DispFrameUtil.Call(title, displayees);
        }

        public static void RunApplication(string title, params IDisplayee[] displayees)
        {
            _ = DispFrameUtil.Call(title, displayees);
            RunApplication();
        }

        /// <summary>
        /// 비동기 이벤트 처리를 시작하는 이벤트 루프.
        /// </summary>
        public static void RunApplication()
        {
            var app = Application.Current ?? new System.Windows.Application();
            // OnLastWindowClose ends Run only after every open window has been closed.
            app.ShutdownMode = ShutdownMode.OnLastWindowClose;
            app.Run();
        }

    }
}
