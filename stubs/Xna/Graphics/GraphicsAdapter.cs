// Stand-in for XNA 3.1: one software adapter (no GPU) showing the desktop's display mode.
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class GraphicsAdapter
    {
        public static GraphicsAdapter DefaultAdapter { get; } = new GraphicsAdapter();
        public static ReadOnlyCollection<GraphicsAdapter> Adapters { get; } = new ReadOnlyCollection<GraphicsAdapter>(new[] { DefaultAdapter });

        public string Description => "Software adapter";

        public DisplayMode CurrentDisplayMode
        {
            get
            {
                var bounds = Screen.PrimaryScreen.Bounds;
                return new DisplayMode { Width = bounds.Width, Height = bounds.Height, Format = SurfaceFormat.Bgr32 };
            }
        }

        /// <summary>True for the depth formats a plain software rasterizer offers.</summary>
        public bool CheckDepthStencilMatch(DeviceType deviceType, SurfaceFormat adapterFormat, SurfaceFormat renderTargetFormat, DepthFormat depthStencilFormat)
        {
            // Device type and surface formats are ignored, so the answer depends on the depth
            // format alone; XNA asks the driver about the whole combination.
            return depthStencilFormat == DepthFormat.Depth16 || depthStencilFormat == DepthFormat.Depth24
                || depthStencilFormat == DepthFormat.Depth24Stencil8 || depthStencilFormat == DepthFormat.Depth32;
        }
    }

    public class DisplayMode
    {
        public int Width { get; internal set; }
        public int Height { get; internal set; }
        public SurfaceFormat Format { get; internal set; }
    }
}
