/*
 * Runs a free-flying strategy camera. Each Update reads the gamepad and mouse, turns the look
 * direction, moves the position, then rebuilds the view matrix and bounding frustum. Draw builds
 * the projection once from the viewport. Other code finds the camera through the IRTSCamera
 * service registered in the constructor and reads its matrices, position and frustum through
 * getter properties. Turn and move rates are multiplied by elapsed milliseconds, so speeds do not
 * depend on the frame rate.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MoonGate.system;
using MoonGate.system.Utils;

namespace MoonGate.components
{
    public class RTSCameraComponent : DrawableGameComponent, IRTSCamera
    {
        private readonly Quaternion myRotation;
        private readonly Vector3 myScale;
        private readonly int screenHeight;
        private readonly int screenWidth;
        private float aspectRatio;
        private BoundingFrustum boundingFrustum;
        public Vector3 cameraFront;
        public Vector3 cameraPosition;
        private GamePadState currentGamePadState;
        private GraphicsDevice device;
        private readonly Vector3[] frustumBoundary = new Vector3[4];
        private int intensity;
        private MouseState prevMouseState;
        private MouseState ms;
        private GamePadState prevGamePadState;
        private Matrix projection;
        private int scrollStore;
        private int scrollVal;
        private bool shake;
        private Vector3 shakeOffset;
        private float shakeTime;

        private Matrix view;
        private Matrix world;

        public RTSCameraComponent(Game game) : base(game)
        {
            // Registering in the constructor lets other components resolve IRTSCamera from
            // game.Services as soon as this object exists, before Initialize runs.
            game.Services.AddService(typeof(IRTSCamera), this);

            screenWidth = Settings.screenWidth;
            screenHeight = Settings.screenHeight;
            device = game.GraphicsDevice;
            myScale = Vector3.One;
            myRotation = new Quaternion(0, 0, 0, 1);
        }

        #region IRTSCamera methods        

        public Matrix getWorld
        {
            get { return world; }
        }

        public Matrix getView
        {
            get { return view; }
        }

        public Matrix getProjection
        {
            get { return projection; }
        }

        public Vector3 getCameraPosition
        {
            get { return cameraPosition; }            
        }

        public Vector3 setCameraPosition
        {
            set { cameraPosition = value;}
        }

        public Vector3 getCameraFront {
            get { return cameraFront; }
        }

        public BoundingFrustum getBoundingFrustum
        {
            get { return boundingFrustum; }
        }

        public Vector3[] getBFTIntersection
        {
            get { return frustumBoundary; }
        }

        /// <summary>
        /// Seconds above 10 become 10 and negative seconds become 1. Intensity below 0 becomes 1
        /// and above 10 becomes 10, while 0 is kept. A call during a running shake restarts its
        /// timer and replaces its intensity.
        /// </summary>
        public void CameraShake(float _seconds, int _intensity)
        {
            if (_seconds > 10) _seconds = 10;
            if (_seconds < 0) _seconds = 1f;
            if (_intensity < 0) _intensity = 1;
            if (_intensity > 10) _intensity = 10;
            shake = true;
            shakeTime = _seconds;
            intensity = _intensity;
        }

        #endregion

        public override void Initialize()
        {
            cameraPosition = new Vector3(-140, 73, 38);
            cameraFront = new Vector3(0.5848334f,-0.7775874f,-0.230928f);
            // With unit scale, the identity quaternion from the constructor and a zero
            // translation, this product is the identity matrix.
            world = Matrix.CreateScale(myScale)*Matrix.CreateFromQuaternion(myRotation)*Matrix.CreateTranslation(Vector3.Zero);
            // Update replaces this frustum every frame, and projection is first assigned in Draw.
            boundingFrustum = new BoundingFrustum(view*projection);
            
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            // Rates below are per millisecond. At 16 ms, a full stick turns 0.016 rad and pans 1.6
            // units along a unit-length direction.
            var elapsed = (float) gameTime.ElapsedGameTime.TotalMilliseconds;
            currentGamePadState = GamePad.GetState(Settings.pIndex);
            ms = Mouse.GetState();
            // SetPosition moves the system cursor, but ms keeps this frame's reading. Holding the
            // cursor 3 px inside the window keeps it within the 5 px edge bands, so edge scrolling
            // keeps firing.
            if (ms.X < 3)
                Mouse.SetPosition(3, ms.Y);
            if (ms.X > screenWidth - 3)
                Mouse.SetPosition(screenWidth - 3, ms.Y);
            if (ms.Y < 3)
                Mouse.SetPosition(ms.X, 3);
            if (ms.Y > screenHeight - 3)
                Mouse.SetPosition(ms.X, screenHeight - 3);

            float rotY = 0;
            float rotX = 0;

            // While the left trigger is held, the right stick stops turning and instead raises or
            // lowers the camera in the else branch further down.
            if (currentGamePadState.Triggers.Left == 0)
            {
                rotY = -currentGamePadState.ThumbSticks.Right.Y*elapsed*0.001f;
                rotX = -currentGamePadState.ThumbSticks.Right.X*elapsed*0.001f;
            }

            // A middle-button drag turns at a fixed 0.0025 rad per ms in each direction the cursor
            // moved, whatever the distance. prevMouseState is stored only while the button is
            // held, so the first frame of a new drag compares against where the last drag ended.
            if (ms.MiddleButton == ButtonState.Pressed)
            {
                if (ms.Y > prevMouseState.Y)
                    rotY += elapsed*0.0025f;
                if (ms.Y < prevMouseState.Y)
                    rotY -= elapsed*0.0025f;
                if (ms.X < prevMouseState.X)
                    rotX += elapsed*0.0025f;
                if (ms.X > prevMouseState.X)
                    rotX -= elapsed*0.0025f;

                prevMouseState = ms;
            }

            // right is Cross(Up, front) = (fz, 0, -fx), which points to the camera's left. up is
            // (fx, 0, fz), the look direction flattened onto the ground. Neither is normalized:
            // for the starting front both have length about 0.63, and both shrink toward zero as
            // the view points straight down.
            Vector3 right = Vector3.Cross(Vector3.Up, cameraFront);
            Vector3 up = Vector3.Cross(right, Vector3.Up);

            Matrix pitchMatrix = Matrix.CreateFromAxisAngle(right, rotY);
            Matrix yawMatrix = Matrix.CreateFromAxisAngle(Vector3.Up, rotX);
            Vector3 transformedReference = Vector3.TransformNormal(cameraFront, pitchMatrix*yawMatrix);

            // The turn is kept only if the new direction still runs along the old flat forward by
            // more than 0.1 and rises no more than 0.2. Otherwise the whole turn, yaw included, is
            // dropped for this frame. For the starting front, the two dot products are about 0.40
            // and -0.78.
            if (Vector3.Dot(transformedReference, up) > 0.1f &&
                Vector3.Dot(transformedReference, Vector3.Up) <= 0.2f)
            {
                cameraFront = Vector3.Normalize(transformedReference);
            }

            if (currentGamePadState.Triggers.Left == 0)
            {
                // Because right points left, subtracting it for a positive stick X moves the
                // camera to screen right. Since up and right are not normalized, panning slows as
                // the camera looks more steeply down.
                cameraPosition += up*currentGamePadState.ThumbSticks.Left.Y*(elapsed*0.1f);
                cameraPosition -= right*currentGamePadState.ThumbSticks.Left.X*(elapsed*0.1f);
            }
            else
            {
                // With the trigger held, right stick Y moves the camera straight up or down at
                // half the pan rate.
                cameraPosition += Vector3.Up*currentGamePadState.ThumbSticks.Right.Y*(elapsed*0.05f);
            }
            // Edge scrolling and the wheel are skipped while the right button is held. scrollStore
            // is not updated meanwhile, so wheel turns made then arrive as one combined delta
            // after release.
            if (ms.RightButton != ButtonState.Pressed)
            {
                if (ms.Y <= 5)
                {
                    cameraPosition += up*(elapsed*0.1f);
                }
                if (ms.Y >= screenHeight - 5)
                {
                    cameraPosition -= up*(elapsed*0.1f);
                }
                if (ms.X <= 5)
                {
                    cameraPosition += right*(elapsed*0.1f);
                }
                if (ms.X >= screenWidth - 5)
                {
                    cameraPosition -= right*(elapsed*0.1f);
                }

                // The wheel delta times 0.01, truncated, becomes a count of frames: +240 gives 2,
                // and anything under 100 gives 0. The count is spent one unit per frame, only on
                // frames with no new wheel change. Each unit moves the camera by elapsed*0.2, so 2
                // units at 16 ms raise it by 6.4.
                if (ms.ScrollWheelValue != scrollStore)
                {
                    scrollVal = ms.ScrollWheelValue - scrollStore;
                    scrollVal = (int) (scrollVal*0.01f);
                    scrollStore = ms.ScrollWheelValue;
                }
                else
                {
                    if (scrollVal > 0)
                    {
                        cameraPosition += Vector3.Up*(elapsed*0.2f);
                        scrollVal--;
                    }
                    if (scrollVal < 0)
                    {
                        cameraPosition -= Vector3.Up*(elapsed*0.2f);
                        scrollVal++;
                    }
                }
            }

            // The target is one unit along cameraFront, so only the direction of cameraFront
            // matters.
            view = Matrix.CreateLookAt(cameraPosition, cameraPosition + cameraFront, Vector3.Up);

            boundingFrustum = new BoundingFrustum(view*projection);

            // Shake is applied after the view has been built, so each offset appears in the next
            // frame. The last frame's offset is taken back first, so the offsets don't add up, and
            // the camera is back on its spot when the shake ends.
            if (shake)
            {
                cameraPosition -= shakeOffset;
                shakeOffset = Vector3.Zero;
                // For each axis, the parity of one random draw picks the sign and a second draw
                // gives the size. Only X and Z are offset, so height never shakes.
                int rnd = MathUtils.RandomNumber(0, intensity);
                if (rnd%2 == 0)
                    shakeOffset.X += MathUtils.RandomNumber(0, intensity);
                else
                    shakeOffset.X -= MathUtils.RandomNumber(0, intensity);

                rnd = MathUtils.RandomNumber(0, intensity);
                if (rnd%2 == 0)
                    shakeOffset.Z += MathUtils.RandomNumber(0, intensity);
                else
                    shakeOffset.Z -= MathUtils.RandomNumber(0, intensity);

                shakeTime -= (float) gameTime.ElapsedGameTime.TotalSeconds;
                // When time runs out, the offset is zeroed before it is added back. The final
                // frame therefore only removes the previous offset.
                if (shakeTime <= 0f)
                {
                    shake = false;
                    shakeOffset = Vector3.Zero;
                }
                cameraPosition += shakeOffset;
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // A zero aspectRatio marks that the projection has not been built yet. The projection
            // uses a 45° field of view with clip planes at 0.1 and 300. It is not rebuilt if the
            // viewport changes later.
            if (aspectRatio == 0)
            {
                aspectRatio = GraphicsDevice.Viewport.AspectRatio;
                projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, aspectRatio, 0.1f, 300.0f);
            }

            base.Draw(gameTime);
        }
    }
}
