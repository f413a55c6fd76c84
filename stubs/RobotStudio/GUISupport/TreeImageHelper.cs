// Stand-in for the RobotStudio host: puts a small state mark (overlay) onto a tree node's image.
using System.Windows;
using System.Windows.Media;

namespace DRAVEVIOInternal.GUISupport
{
    public enum TreeImageOverlay { None, Error, Unreachable, NotOnPath, Bookmark, BookmarkTree, Overlay2, Overlay8 }

    public static partial class TreeImageHelper
    {
        /// <summary>The image with a round mark in its lower left quarter, coloured by the overlay.</summary>
        public static ImageSource AddOverlay(ImageSource Image, TreeImageOverlay overlay)
        {
            if (Image == null || overlay == TreeImageOverlay.None) return Image;
            Rect r = new Rect(0, 0, Image.Width, Image.Height);
            DrawingGroup g = new DrawingGroup();
            g.Children.Add(new ImageDrawing(Image, r));
            g.Children.Add(new GeometryDrawing(new SolidColorBrush(MarkColor(overlay)), null,
                new EllipseGeometry(new Point(r.Width / 4, r.Height * 3 / 4), r.Width / 4, r.Height / 4)));
            return new DrawingImage(g);
        }

        private static Color MarkColor(TreeImageOverlay overlay)
        {
            switch (overlay)
            {
                case TreeImageOverlay.Error:
                case TreeImageOverlay.Unreachable: return Colors.Red;
                case TreeImageOverlay.NotOnPath: return Colors.Orange;
                case TreeImageOverlay.Bookmark:
                case TreeImageOverlay.BookmarkTree: return Colors.Blue;
                default: return Colors.Yellow;
            }
        }
    }
}
