using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using TELNELIX.Utils;
using Xunit;

namespace TELNELIX.Tests
{
    public class ZoomTests
    {
        [Fact]
        public void ZoomFitsTheGrownExtentsToTheViewAndReturnsThePreviousView()
        {
            using (var d = new TestDrawing())
            {
                var view = (ViewportTableRecord)d.Db.CurrentViewportTableRecordId.GetObject(OpenMode.ForWrite);
                view.Target = new Point3d(100, 50, 0);
                view.CenterPoint = new Point2d(0, 0);

                var previous = d.Db.ZoomTo(new Extents3d(new Point3d(100, 50, 0), new Point3d(110, 52, 0)), 4, 1.5);

                // 10 x 2 grows to 10 x 4 (minSize), then by half (scale 1.5) to 15 x 6, and to 15 x
                // 11.25 for the 4:3 view, centred at (5, 1) from the view's target.
                Assert.Equal(15, view.Width, 9);
                Assert.Equal(11.25, view.Height, 9);
                Assert.Equal(5, view.CenterPoint.X, 9);
                Assert.Equal(1, view.CenterPoint.Y, 9);
                Assert.Equal(new Point3d(-100, -100, 0), previous.MinPoint);
                Assert.Equal(new Point3d(300, 200, 0), previous.MaxPoint);
            }
        }
    }
}
