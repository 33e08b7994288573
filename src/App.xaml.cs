using System.Windows;

namespace Projection2D3D;

public partial class App : Application {
}
