using System;
using SharpDX;

namespace DalneTec.UI.Wpf.D2D
{
    /// <summary>
    /// Vector2.Abs, the component-wise absolute value, which SharpDX's Vector2 lacks.
    /// </summary>
    internal static class Vector2Extensions
    {
        extension(Vector2)
        {
            public static Vector2 Abs(Vector2 value) => new Vector2(Math.Abs(value.X), Math.Abs(value.Y));
        }
    }
}
