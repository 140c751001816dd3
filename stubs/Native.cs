// Stand-in for the display engine's library (namespace Hi.Native): the tables that name which
// keys and mouse buttons drive the view transforms. There is no native code behind them.
namespace Hi.Native
{
    /// <summary>
    /// The key strings that drive the view transforms.
    /// </summary>
    public struct key_table__transform_view_by_key_pressing_t
    {
        public string HOME;
        public string PAGE_UP;
        public string PAGE_DOWN;
        public string F1;
        public string F2;
        public string F3;
        public string F4;
        public string SHIFT;
        public string ARROW_LEFT;
        public string ARROW_RIGHT;
        public string ARROW_DOWN;
        public string ARROW_UP;
    }

    /// <summary>
    /// The button values that drive the drag transforms.
    /// </summary>
    public struct mouse_button_table__transform_view_by_mouse_drag_t
    {
        public long LEFT_BUTTON;
        public long RIGHT_BUTTON;
    }
}
