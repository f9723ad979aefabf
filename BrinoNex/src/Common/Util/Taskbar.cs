using System.Drawing;
using System.Windows.Forms;

namespace BrinoNex.Common.Util
{
    public enum TaskbarPosition
    {
        Unknown = -1,
        Left,
        Top,
        Right,
        Bottom
    }

    /// <summary>
    /// Where the taskbar sits on the primary screen: the side the working area leaves free.
    /// </summary>
    public class Taskbar
    {
        public Taskbar()
        {
            var screen = Screen.PrimaryScreen.Bounds;
            var work = Screen.PrimaryScreen.WorkingArea;
            if (work.Left > screen.Left)
            {
                Position = TaskbarPosition.Left;
                Bounds = new Rectangle(screen.Left, screen.Top, work.Left - screen.Left, screen.Height);
            }
            else if (work.Top > screen.Top)
            {
                Position = TaskbarPosition.Top;
                Bounds = new Rectangle(screen.Left, screen.Top, screen.Width, work.Top - screen.Top);
            }
            else if (work.Right < screen.Right)
            {
                Position = TaskbarPosition.Right;
                Bounds = new Rectangle(work.Right, screen.Top, screen.Right - work.Right, screen.Height);
            }
            else if (work.Bottom < screen.Bottom)
            {
                Position = TaskbarPosition.Bottom;
                Bounds = new Rectangle(screen.Left, work.Bottom, screen.Width, screen.Bottom - work.Bottom);
            }
            else
            {
                Position = TaskbarPosition.Unknown;
                Bounds = Rectangle.Empty;
            }
        }

        public Rectangle Bounds { get; }

        public TaskbarPosition Position { get; }
    }
}
