/*
 * Defines what a strategy camera exposes. It provides world, view and projection matrices and a
 * facing vector. Its position is read and written through two separate properties. It also gives
 * the view frustum with its intersection points, and a shake effect that lasts a given number of
 * seconds.
 */
using Microsoft.Xna.Framework;

namespace MoonGate.components
{

    /// <summary>
    /// Interface for Real-Time camera system    
    /// </summary>
    public interface IRTSCamera
    {
        Matrix getWorld { get; }
        Matrix getView { get; }
        Matrix getProjection { get; }

        Vector3 getCameraPosition { get; }
        Vector3 setCameraPosition { set; }
        Vector3 getCameraFront { get; }

        BoundingFrustum getBoundingFrustum { get; }
        Vector3[] getBFTIntersection { get; }

        void CameraShake(float seconds, int intensity);

    }
}
