// Stand-in for XNA 3.1: makes the (software) graphics device, raising PreparingDeviceSettings first.
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class GraphicsDeviceManager : IGraphicsDeviceManager, IGraphicsDeviceService
    {
        public GraphicsDeviceManager(Game game)
        {
            game.Services.AddService(typeof(IGraphicsDeviceManager), this);
            game.Services.AddService(typeof(IGraphicsDeviceService), this);
        }

        public int PreferredBackBufferWidth { get; set; } = 800;
        public int PreferredBackBufferHeight { get; set; } = 600;
        public bool SynchronizeWithVerticalRetrace { get; set; } = true;
        public bool IsFullScreen { get; set; }
        public DepthFormat PreferredDepthStencilFormat { get; set; } = DepthFormat.Depth24;
        public bool PreferMultiSampling { get; set; }
        public GraphicsDevice GraphicsDevice { get; private set; }

        public event EventHandler<PreparingDeviceSettingsEventArgs> PreparingDeviceSettings;

        /// <summary>Makes the device the first time; later size changes are not applied.</summary>
        public void ApplyChanges()
        {
            CreateDevice();
        }

        public void CreateDevice()
        {
            if (GraphicsDevice != null)
            {
                return;
            }
            // Full screen, vertical sync and multisampling preferences are never read; only the
            // preferred size and depth format reach the presentation parameters, while XNA applies
            // them all.
            var info = new GraphicsDeviceInformation
            {
                Adapter = GraphicsAdapter.DefaultAdapter,
                DeviceType = DeviceType.Hardware,
                PresentationParameters = new PresentationParameters
                {
                    BackBufferWidth = PreferredBackBufferWidth,
                    BackBufferHeight = PreferredBackBufferHeight,
                    AutoDepthStencilFormat = PreferredDepthStencilFormat
                }
            };
            PreparingDeviceSettings?.Invoke(this, new PreparingDeviceSettingsEventArgs(info));
            GraphicsDevice = new GraphicsDevice(info.PresentationParameters);
        }

        public bool BeginDraw()
        {
            // Always true here; XNA gives false when the device cannot be drawn to, such as when
            // it is lost.
            return true;
        }

        public void EndDraw()
        {
        }
    }

    public class GraphicsDeviceInformation
    {
        public GraphicsAdapter Adapter { get; set; }
        public DeviceType DeviceType { get; set; }
        public PresentationParameters PresentationParameters { get; set; }
    }

    public class PreparingDeviceSettingsEventArgs : EventArgs
    {
        public PreparingDeviceSettingsEventArgs(GraphicsDeviceInformation graphicsDeviceInformation)
        {
            GraphicsDeviceInformation = graphicsDeviceInformation;
        }

        public GraphicsDeviceInformation GraphicsDeviceInformation { get; }
    }
}
