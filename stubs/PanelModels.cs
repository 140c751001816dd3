// Stand-in for the display engine's library (namespace Hi.PanelModels): the mouse button mask
// and its setters, nothing else of the panel models.
using System;

namespace Hi.PanelModels
{
    /// <summary>
    /// One bit for each pressed mouse button; 0 is none pressed.
    /// </summary>
    [Flags]
    public enum HiMouseButtonMask
    {
        Left = 1,
        Middle = 2,
        Right = 4,
        XButton1 = 8,
        XButton2 = 16,
    }

    /// <summary>
    /// Sets or clears one button's bit in place.
    /// </summary>
    public static class HiMouseButtonMaskUtil
    {
        public static void SetLeftPressed(ref this HiMouseButtonMask mask, bool pressed) => mask.Set(HiMouseButtonMask.Left, pressed);
        public static void SetMiddlePressed(ref this HiMouseButtonMask mask, bool pressed) => mask.Set(HiMouseButtonMask.Middle, pressed);
        public static void SetRightPressed(ref this HiMouseButtonMask mask, bool pressed) => mask.Set(HiMouseButtonMask.Right, pressed);
        public static void SetXButton1Pressed(ref this HiMouseButtonMask mask, bool pressed) => mask.Set(HiMouseButtonMask.XButton1, pressed);
        public static void SetXButton2Pressed(ref this HiMouseButtonMask mask, bool pressed) => mask.Set(HiMouseButtonMask.XButton2, pressed);

        private static void Set(ref this HiMouseButtonMask mask, HiMouseButtonMask bit, bool pressed)
        {
            mask = pressed ? mask | bit : mask & ~bit;
        }
    }
}
