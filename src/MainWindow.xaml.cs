/*
 * Each rendered frame, draws a red outline on a 2D canvas for every group of three triangle
 * indices in the viewport's mesh. Each vertex is mapped to canvas coordinates through
 * HelixToolkit's total viewport transform. The rotate button applies one fixed rotation to the
 * camera, and the next frame redraws the outline from the new view. The file also holds a
 * screen-to-plane helper, a 2D segment intersection test and point/vector conversions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;

namespace Projection2D3D {
    public partial class MainWindow : Window {
        public MainWindow() {
            InitializeComponent();
            // Subscribing to Rendering redraws the overlay once per frame, so camera changes show
            // up without an explicit call.
            CompositionTarget.Rendering += CompositionTarget_Rendering;
        }

        private void CompositionTarget_Rendering(object? sender, EventArgs e) {
            UpdateWireframe();
        }

        private void UpdateWireframe() {
            var model = ModelVisual3D.Content as GeometryModel3D;
            // Cleared before drawing so the previous frame's polygons don't pile up.
            CnvOverlay.Children.Clear();

            if (model != null) {
                var geometry = model.Geometry as MeshGeometry3D;
                
                // The loop has no increment of its own; the three i++ below consume one triangle
                // per pass.
                for (int i = 0; i < geometry.TriangleIndices.Count;) {
                    Polygon polygon = new Polygon();
                    polygon.Stroke = Brushes.Red;
                    polygon.StrokeThickness = 1;
    
                    polygon.Points.Add(Point3DToScreen(geometry.Positions[geometry.TriangleIndices[i++]]));
                    polygon.Points.Add(Point3DToScreen(geometry.Positions[geometry.TriangleIndices[i++]]));
                    polygon.Points.Add(Point3DToScreen(geometry.Positions[geometry.TriangleIndices[i++]]));
    
                    CnvOverlay.Children.Add(polygon);
                }
            }
        }

        private Point Point3DToScreen(Point3D point3D) {
            Matrix3D matrix3D = HelixToolkit.Wpf.Viewport3DHelper.GetTotalTransform(Viewport);
            var p = matrix3D.Transform(point3D);
            // The transformed Z is dropped; only X and Y place the point on the canvas.
            return new Point(p.X, p.Y);
        }

        private static Point3D? Point2DToPoint3DPlane(Viewport3D viewport, Point pointIn) {
            HelixToolkit.Wpf.Ray3D? ray = HelixToolkit.Wpf.Viewport3DHelper.Point2DtoRay3D(viewport, pointIn);
            if (ray != null) {
                // Intersects the ray with the z = 0 plane; a null result returns null.
                var p = ray.PlaneIntersection(new Point3D(0, 0, 0), new Vector3D(0, 0, 1));
                if (p != null) return p;
            }
            return null;
        }

        private void BtnRotate_OnClick(object sender, RoutedEventArgs e) {
            (sender as UIElement)!.IsEnabled = false;
            TextBlock.Text = "Wireframe incorrect!";
            // Rotates 40 degrees about the X axis, around the point (-1, -1, 0).
            var trans = new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(1, 0, 0), 40), new Point3D(-1, -1, 0));
            UpdateCamera(trans);
        }

        private void UpdateCamera(Transform3D transform3D) {
            Cam.Position = transform3D.Transform(Cam.Position);
            // Directions are vectors, so the rotation centre's translation does not affect them;
            // only the position orbits the centre.
            Cam.UpDirection = transform3D.Transform(Cam.UpDirection);
            Cam.LookDirection = transform3D.Transform(Cam.LookDirection);
        }
        
        public static Vector? Intersects(Point a1, Point a2, Point b1, Point b2)
        {
            return Intersects(a1.ToVector(), a2.ToVector(), b1.ToVector(), b2.ToVector());
        }

        public static Vector? Intersects(Vector a1, Vector a2, Vector b1, Vector b2)
        {
            var a = a2 - a1;
            var b = b2 - b1;
            // The 2D cross product is zero when the segments are parallel or either one has zero
            // length.
            var f = a.X * b.Y - a.Y * b.X;

            if (f == 0)
                return null;

            var c = b1 - a1;
            // aa and bb are the fractions along each segment; for example, (0,0)-(2,0) and
            // (1,-1)-(1,1) give f=4, aa=0.5, bb=0.5 and the point (1,0).
            var aa = (c.X * b.Y - c.Y * b.X) / f;
            
            if (aa < 0 || aa > 1)
                return null;

            var bb = (c.X * a.Y - c.Y * a.X) / f;
            if (bb < 0 || bb > 1)
                return null;

            return a1 + aa * a;
        }
    }

    public static class Ex {
        public static Vector ToVector(this Point point) => new(point.X, point.Y);

        public static Point ToPoint(this Vector vector) => new(vector.X, vector.Y);

        public static Point ToPoint(this Point3D point3D) => new(point3D.X, point3D.Y);
    }
}
