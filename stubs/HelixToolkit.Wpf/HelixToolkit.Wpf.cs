// Stand-in for the HelixToolkit.Wpf library, which the NuGet registry here does not serve. It holds
// only the members that Projection2D3D calls, written from those calls.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;

[assembly: XmlnsDefinition("http://helix-toolkit.org/wpf", "HelixToolkit.Wpf")]

namespace HelixToolkit.Wpf {
    /// <summary>Lights the scene with one white directional light from the upper left, in front.</summary>
    public class SunLight : ModelVisual3D {
        public SunLight() {
            Content = new DirectionalLight(Colors.White, new Vector3D(-1, -1, -2));
        }
    }

    public static class Viewport3DHelper {
        /// <summary>
        /// The matrix that takes a world point to the viewport's pixels for its PerspectiveCamera:
        /// view × perspective projection × the map from -1..1 to pixels with y down.
        /// </summary>
        public static Matrix3D GetTotalTransform(Viewport3D viewport) {
            var camera = (PerspectiveCamera)viewport.Camera;
            // Right-handed view: the camera looks down its own -z.
            Vector3D z = -camera.LookDirection;
            z.Normalize();
            Vector3D x = Vector3D.CrossProduct(camera.UpDirection, z);
            x.Normalize();
            Vector3D y = Vector3D.CrossProduct(z, x);
            var position = (Vector3D)camera.Position;
            var view = new Matrix3D(x.X, y.X, z.X, 0, x.Y, y.Y, z.Y, 0, x.Z, y.Z, z.Z, 0,
                -Vector3D.DotProduct(x, position), -Vector3D.DotProduct(y, position), -Vector3D.DotProduct(z, position), 1);

            // FieldOfView is the horizontal angle; depth runs 0..1 from the near to the far plane,
            // and a far plane at infinity gives the limit instead of NaN.
            double scale = 1 / Math.Tan(camera.FieldOfView * Math.PI / 360);
            double near = camera.NearPlaneDistance, far = camera.FarPlaneDistance;
            double depth = double.IsPositiveInfinity(far) ? -1 : far / (near - far);
            var projection = new Matrix3D(scale, 0, 0, 0, 0, scale, 0, 0, 0, 0, depth, -1, 0, 0, depth * near, 0);

            // y is scaled by the aspect ActualWidth/ActualHeight, then by ActualHeight/2: both give
            // half the width, which also keeps a viewport of height zero free of NaN.
            double half = viewport.ActualWidth / 2;
            var pixels = new Matrix3D(half, 0, 0, 0, 0, -half, 0, 0, 0, 0, 1, 0, half, viewport.ActualHeight / 2, 0, 1);
            return view * projection * pixels;
        }

        /// <summary>The ray from the camera through a pixel, or null when the viewport has no size.</summary>
        public static Ray3D? Point2DtoRay3D(Viewport3D viewport, Point point) {
            var matrix = GetTotalTransform(viewport);
            if (!matrix.HasInverse) return null;
            matrix.Invert();
            var onNearPlane = matrix.Transform(new Point3D(point.X, point.Y, 0));
            var farther = matrix.Transform(new Point3D(point.X, point.Y, 0.5));
            return new Ray3D(onNearPlane, farther - onNearPlane);
        }
    }

    public class Ray3D {
        private readonly Point3D origin;
        private readonly Vector3D direction;

        public Ray3D(Point3D origin, Vector3D direction) {
            this.origin = origin;
            this.direction = direction;
        }

        /// <summary>Where the ray's line meets the plane, or null when it runs parallel to it.</summary>
        public Point3D? PlaneIntersection(Point3D position, Vector3D normal) {
            double along = Vector3D.DotProduct(direction, normal);
            if (along == 0) return null;
            return origin + Vector3D.DotProduct(position - origin, normal) / along * direction;
        }
    }
}
