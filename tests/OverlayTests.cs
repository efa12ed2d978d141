/*
 * Checks that each kind of overlay draws at the image location it is given. Every case in Overlays
 * is added to an image view and rendered to a bitmap by Draw. RedAt then looks for red pixels near
 * a point that must be covered and near a point that must stay clear. Because the view shows a 50
 * x 50 image in a 100 x 100 control, every image coordinate is doubled before sampling. A separate
 * fact checks how OverlayHelpers turns a list of blobs into overlays.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using EvlaLin.Interfaces;
using EvlaLin.MathAndStats;
using ImageProcessing.Blobs;
using OpenTK;
using RapidGui.Controls;
using RapidGui.Overlays;
using Xunit;

[Collection("WinForms")]
public class OverlayTests
{
    // A black 50 x 50 image in a 100 x 100 view is shown at scale 2: image point p lands on 2p.
    static Bitmap Draw(IOverlay anOverlay)
    {
        // The view is put on a shown form before the image and the overlay are set; the form is
        // disposed on leaving the using block, after ControlToImage has produced the bitmap that
        // is returned.
        using (var form = new Form())
        {
            var view = new RapidControlImage { Size = new Size(100, 100) };
            form.Controls.Add(view);
            form.Show();
            // A new 24-bit bitmap starts with every pixel zero, which is black, so any red found
            // later comes from the overlay.
            view.Image = new Bitmap(50, 50, PixelFormat.Format24bppRgb);
            view.AddOverlay(anOverlay);
            return view.ControlToImage();
        }
    }

    // Whether a reddish pixel (thin lines are blended) lies within 2 shown pixels of image point (x, y).
    static bool RedAt(Bitmap aShown, float x, float y) =>
        Enumerable.Range(-2, 5).SelectMany(dx => Enumerable.Range(-2, 5), (dx, dy) => aShown.GetPixel(System.Math.Max(0, (int)(2 * x) + dx), System.Math.Max(0, (int)(2 * y) + dy)))
            .Any(c => c.R - System.Math.Max(c.G, c.B) > 60);

    /// <summary>
    /// A solid red 10 x 10 bitmap for OverlayBitmap; placed at image point (20, 20), its case
    /// expects (25, 25) covered and (5, 5) clear.
    /// </summary>
    static Bitmap RedSquare()
    {
        var bitmap = new Bitmap(10, 10, PixelFormat.Format24bppRgb);
        using (var g = Graphics.FromImage(bitmap)) g.Clear(Color.Red);
        return bitmap;
    }

    // overlay, an image point it must cover (if any), a point it must leave alone: mostly where
    // it would be drawn if it ignored its location (or its new radius or points, or its Hide)
    public static IEnumerable<object[]> Overlays() => new[]
    {
        new object[] { new OverlayCircle(new PointF(25, 25), 6), new PointF(31, 25), new PointF(6, 0) },
        new object[] { new OverlayCircle(new PointF(25, 25), 6) { FixedSize = true }, new PointF(28, 25), new PointF(31, 25) },
        new object[] { new OverlayCircle(new PointF(25, 25), 6) { Radius = 10 }, new PointF(35, 25), new PointF(31, 25) },
        new object[] { new OverlayLine(new PointF(10, 30), new PointF(40, 30)), new PointF(25, 30), new PointF(15, 0) },
        new object[] { new OverlayLines(new[] { new PointF(10, 10), new PointF(10, 40), new PointF(40, 40) }), new PointF(25, 40), new PointF(15, 30) },
        new object[] { new OverlayLines(new[] { new PointF(10, 10) }), null, new PointF(10, 10) },
        new object[] { OverlayPolygon.FromPolygon(new[] { new Vector2(10, 10), new Vector2(40, 10), new Vector2(40, 40) }), new PointF(25, 25), new PointF(25, 35) },
        new object[] { OverlayPolygon.FromPolygon(new[] { new Vector2d(10, 10), new Vector2d(40, 10), new Vector2d(40, 40) }, true), new PointF(40, 25), new PointF(25, 25) },
        new object[] { new OverlayPolygon(new[] { new PointF(10, 10), new PointF(40, 10) }) { PathPoints = new[] { new PointF(10, 40), new PointF(40, 40) } }, new PointF(25, 40), new PointF(25, 10) },
        new object[] { Rectangle(), new PointF(30, 35), new PointF(15, 15) },
        new object[] { new OverlayText(new PointF(20, 20), "\u2588\u2588") { FontSize = 10 }, new PointF(27, 27), new PointF(7, 7) },
        new object[] { new OverlayText(new PointF(20, 20), "\u2588\u2588") { FontSize = 10, OutLined = true }, new PointF(23, 26), new PointF(3, 6) },
        new object[] { new OverlayText(new PointF(20, 20), "\u2588\u2588") { FontSize = 10, Hide = true }, null, new PointF(27, 27) },
        new object[] { new OverlayBitmap(new PointF(20, 20), RedSquare()), new PointF(25, 25), new PointF(5, 5) },
        new object[] { new OverlayBitmap(new PointF(20, 20), RedSquare()) { Alpha = 0 }, null, new PointF(25, 25) },
    };

    /// <summary>
    /// Starts from a unit box at the origin and resizes it from two corners given in reverse order,
    /// (40, 35) then (15, 20). Its case then expects a mark on the new lower edge at (30, 35) and
    /// none at (15, 15), which lies above the new top edge at y 20.
    /// </summary>
    static OverlayRectangle Rectangle()
    {
        var rectangle = new OverlayRectangle(new RectangleF(0, 0, 1, 1));
        rectangle.UpdateFromTwoPoints(new Vector2I(40, 35), new Vector2I(15, 20));
        return rectangle;
    }

    /// <summary>
    /// aCovered is null for the overlays that must draw nothing: a line of a single point, hidden
    /// text and a bitmap with Alpha 0. For those only the clear point is checked.
    /// </summary>
    [Theory]
    [MemberData(nameof(Overlays))]
    public void OverlayDrawsWhereItsLocationSays(IOverlay anOverlay, PointF? aCovered, PointF aFree)
    {
        var shown = Draw(anOverlay);
        if (aCovered != null) Assert.True(RedAt(shown, aCovered.Value.X, aCovered.Value.Y), "not drawn at its location");
        Assert.False(RedAt(shown, aFree.X, aFree.Y), "drawn elsewhere");
    }

    [Fact]
    public void BlobsBecomeABoxAPixelCountAndACentroidCircle()
    {
        var blob = new Blob { BoundingBox = new System.Drawing.Rectangle(10, 12, 20, 8), PixelCount = 42, Centroid = new Vector2(19, 15) };
        // The second blob has a NaN centroid. The expected types are a rectangle and text for each
        // blob, with a circle only after the first, so a NaN centroid yields no circle.
        var overlays = OverlayHelpers.GetOverlays(new List<Blob> { blob, new Blob { Centroid = new Vector2(float.NaN, 0) } });
        Assert.Equal(new[] { typeof(OverlayRectangle), typeof(OverlayText), typeof(OverlayCircle), typeof(OverlayRectangle), typeof(OverlayText) }, overlays.Select(o => o.GetType()));
        // The rectangle sits at the box corner, the text is the pixel count written in decimal,
        // and the circle sits at the centroid.
        Assert.Equal(new PointF(10, 12), ((OverlayRectangle)overlays[0]).Location);
        Assert.Equal("42", ((OverlayText)overlays[1]).Text);
        Assert.Equal(new PointF(19, 15), ((OverlayCircle)overlays[2]).Location);
    }
}
