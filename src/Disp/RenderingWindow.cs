/*
 * Provides a ready-made window whose content is a single bordered RenderingCanvas, exposing that
 * canvas's current engine and its displayee, and marking the engine invisible while the window is
 * minimized.
 */
using Hi.Disp;
using System;
using System.Windows;

namespace Hi.WpfPlus.Disp
{
    public class RenderingWindow : Window, IGetDispEngine
    {
        public RenderingCanvas RenderingCanvas => this.Content as RenderingCanvas;

        public RenderingWindow()
        {
            Title = "RenderingWindow";
            Height = 450;
            Width = 800;
            this.StateChanged += RenderingWindow_StateChanged;

            var canvas = new RenderingCanvas();
            canvas.BorderThickness = new Thickness(1);
            canvas.BorderBrush = System.Windows.Media.Brushes.Black;
            this.Content = canvas;
        }

        private void RenderingWindow_StateChanged(object? sender, EventArgs e)
        {
            // Any state other than Minimized, including Maximized, marks the engine visible.
            this.RenderingCanvas.DispEngine.IsVisible = !(WindowState == WindowState.Minimized);
        }

        public DispEngine GetDispEngine()
        {
            return this.RenderingCanvas.DispEngine;
        }

        /// <summary>
        /// The view is reset to the home view only when the first displayee arrives, that is, when
        /// the previous one was null; replacing one displayee with another keeps the current view.
        /// </summary>
        public IDisplayee? Displayee
        {
            get=>GetDispEngine().Displayee;
            set
            {
                var prev = GetDispEngine().Displayee;
                GetDispEngine().Displayee = value;
                if (prev == null)
                {
                    RenderingCanvas.DispEngine.SetViewToHomeView();
                }
            }
        }
    }
}
