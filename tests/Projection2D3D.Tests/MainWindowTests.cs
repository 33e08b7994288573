/*
 * Tests MainWindow in two ways: a pure check of the static segment-intersection helper, and a live
 * run of the window on its own STA thread. The live test waits for the first rendered frame,
 * inspects the red outlines on the overlay canvas, then clicks the one nested button to check the
 * status text and the turned camera. Failures on that thread are carried back and rethrown on the
 * test thread.
 */
using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using System.Windows.Threading;
using Xunit;

namespace Projection2D3D.Tests {
    public class MainWindowTests {
        [Fact]
        public void IntersectsFindsCrossingsWithinBothSegmentsOnly() {
            Assert.Equal(new Vector(1, 1), MainWindow.Intersects(new Point(0, 0), new Point(2, 2), new Point(0, 2), new Point(2, 0)));
            // Touching at an end counts.
            Assert.Equal(new Vector(1, 1), MainWindow.Intersects(new Point(0, 0), new Point(1, 1), new Point(1, 1), new Point(2, 0)));
            // Parallel.
            Assert.Null(MainWindow.Intersects(new Point(0, 0), new Point(1, 0), new Point(0, 1), new Point(1, 1)));
            // The lines cross at (1.5,1.5), past the end of the first segment, then of the second.
            Assert.Null(MainWindow.Intersects(new Point(0, 0), new Point(1, 1), new Point(3, 0), new Point(0, 3)));
            Assert.Null(MainWindow.Intersects(new Point(3, 0), new Point(0, 3), new Point(0, 0), new Point(1, 1)));
        }

        [Fact]
        public void WindowDrawsWireframeAndRotateTurnsCamera() {
            Exception? failure = null;
            // WPF objects need an STA thread with a dispatcher, so the window's whole life runs
            // here; the catch matters because an unhandled exception on a worker thread would end
            // the process instead of failing the test.
            var thread = new Thread(() => {
                try {
                    var window = new MainWindow();
                    // PushFrame runs the dispatcher loop until the first Rendering event clears
                    // Continue, so layout has run before anything is inspected.
                    var frame = new DispatcherFrame();
                    EventHandler rendered = (s, e) => frame.Continue = false;
                    CompositionTarget.Rendering += rendered;
                    window.Show();
                    Dispatcher.PushFrame(frame);
                    // Rendering is a static event, so the handler is removed to stop it firing
                    // after this point.
                    CompositionTarget.Rendering -= rendered;

                    var overlay = (Canvas)window.FindName("CnvOverlay");
                    var viewport = (Viewport3D)window.FindName("Viewport");
                    // Outlines are in the viewport's pixels, so the overlay must lie on it.
                    Assert.Equal(new Point(0, 0), overlay.TranslatePoint(new Point(0, 0), viewport));
                    Assert.Equal(2, overlay.Children.Count);
                    foreach (Polygon polygon in overlay.Children) {
                        Assert.Equal(Colors.Red, ((SolidColorBrush)polygon.Stroke).Color);
                        Assert.Equal(3, polygon.Points.Count);
                    }

                    var textBlock = (TextBlock)window.FindName("TextBlock");
                    // Single fails if the Grids beside the text block hold no button or more than
                    // one.
                    var button = ((Grid)textBlock.Parent).Children.OfType<Grid>().SelectMany(g => g.Children.OfType<Button>()).Single();
                    button.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                    Assert.False(button.IsEnabled);
                    Assert.Equal("Wireframe incorrect!", textBlock.Text);
                    // (0,0,10) turned 40 degrees about the X axis through (-1,-1,0).
                    var camera = (PerspectiveCamera)viewport.Camera;
                    // Relative to the pivot the point is (1,1,10); turned 40 degrees, y = 1·cos40
                    // − 10·sin40 ≈ −5.662 and z = 1·sin40 + 10·cos40 ≈ 8.303, and adding the pivot
                    // back gives (0, −6.662, 8.303); the last argument is the number of decimal
                    // places compared.
                    Assert.Equal(0, camera.Position.X, 3);
                    Assert.Equal(-6.662, camera.Position.Y, 3);
                    Assert.Equal(8.303, camera.Position.Z, 3);
                    window.Close();
                } catch (Exception e) {
                    failure = e;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            // ExceptionDispatchInfo keeps the original stack trace of the failure from the window
            // thread.
            if (failure != null) ExceptionDispatchInfo.Throw(failure);
        }
    }
}
