using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MoonGate.system.Utils
{
    /// <summary>
    /// Picks the device formats before the graphics device is made.
    /// </summary>
    static class GraphicUtils
    {
        /// <summary>
        /// The deepest depth-stencil format the default adapter supports in its current display format.
        /// </summary>
        public static DepthFormat SelectStencilMode()
        {
            GraphicsAdapter adapter = GraphicsAdapter.DefaultAdapter;
            SurfaceFormat format = adapter.CurrentDisplayMode.Format;
            DepthFormat[] formats = { DepthFormat.Depth24Stencil8, DepthFormat.Depth24Stencil8Single, DepthFormat.Depth24Stencil4, DepthFormat.Depth15Stencil1 };
            foreach (DepthFormat depth in formats)
                if (adapter.CheckDepthStencilMatch(DeviceType.Hardware, format, format, depth))
                    return depth;
            return DepthFormat.Depth16;
        }

        /// <summary>
        /// Uses an NVIDIA PerfHUD adapter (with the reference device type it requires) when one is listed.
        /// </summary>
        public static void graphics_PreparingNVPerfSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            foreach (GraphicsAdapter adapter in GraphicsAdapter.Adapters)
            {
                if (adapter.Description.Contains("PerfHUD"))
                {
                    e.GraphicsDeviceInformation.Adapter = adapter;
                    e.GraphicsDeviceInformation.DeviceType = DeviceType.Reference;
                    break;
                }
            }
        }

        /// <summary>
        /// Settings.antiAliasValue is the sample count, as MultiSampleType's values are.
        /// </summary>
        public static void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            e.GraphicsDeviceInformation.PresentationParameters.MultiSampleType = (MultiSampleType)Settings.antiAliasValue;
        }
    }
}
