/*
 * Starts a demo: it logs in the licenses, initializes the display engine, and shows one
 * RenderingWindow holding a coordinate drawing and a unit box. On exit it finishes the display
 * engine and logs out, in the reverse order of setup.
 */
using Hi.Disp;
using Hi.Geom;
using Hi.Licenses;
using Hi.WpfPlus.Disp;
using System;
using System.Windows;
using System.Windows.Threading;

namespace Hi.WpfPlus
{
    static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            License.AbortMessageAction += Console.WriteLine;
            License.LogInAll();
            DispEngine.Init();
            var app = new Application();
            app.Exit += (o, e) =>
            {
                DispEngine.FinishDisp();
                License.LogOutAll();
                Console.WriteLine("App exit.");
            };
            // Closing the demo window ends app.Run, which raises Exit and returns the exit code
            // from Main.
            app.ShutdownMode = ShutdownMode.OnMainWindowClose;

            var window = new RenderingWindow();
            window.Title = "Demo WPF RenderingCanvas";


            window.RenderingCanvas.DispEngine.Displayee = new DispList(
                new Hi.Disp.Flag.CoordinateDrawing(),
                new Stl(Box3d.CenterUnitBox).ToFaceDrawing()
            );
            window.RenderingCanvas.DispEngine.SetViewToHomeView();
            return app.Run(window);
        }
    }
}
