/*
 * Batches draw calls and handles player input and binary level data. VertexCacheManager keeps two
 * fixed pools of vertex caches: textured geometry and coloured line or triangle geometry. Each
 * Render call is routed to a cache with matching settings, then to an empty one, and only then to
 * the fullest cache, which is flushed and reused. Each update, Controller builds a ControllerState
 * from the gamepad, the keyboard or a caller, then feeds it to Analog and each Button, which keep
 * edge flags and timestamps for one update. VulpineReader and VulpineWriter read and write vertex
 * and index data in the same order and sizes, so the two must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Audio;

using Vulpine;
using Vulpine.Input;
using Vulpine.Level;
using Vulpine.Graphics;
using Vulpine.Serialization;
using Vulpine.Entity;

namespace Vulpine.Graphics
{
    /// <summary>
    /// Owns pools of vertex caches and decides which cache each incoming batch joins, so draws that
    /// share state end up in the same cache.
    /// </summary>
    public class VertexCacheManager
    {
        /// <summary>
        /// Shared by every manager. ForceFlushAll copies its value into RenderCallsToForcedFlush
        /// and then sets it back to zero.
        /// </summary>
        internal static int FlushCounter;

        /// <summary>
        /// Number of caches of each kind built by the constructor. The Render methods never add
        /// more, so at most this many distinct state combinations can be held at once.
        /// </summary>
        private const int MaxCache = 20;

        public List<VertexGeneralCache> VertexGeneralCache;

        public List<VertexBasicCache> VertexBasicCache;

        /// <summary>
        /// Holds the value FlushCounter had reached at the most recent ForceFlushAll call.
        /// </summary>
        public int RenderCallsToForcedFlush;

        /// <summary>
        /// Neither constructor assigns this, so it stays null until set from outside.
        /// </summary>
        public SortedList<string, TextureImage> TextureList;

        public List<string> TextureIDs;

        /// <summary>
        /// Gives the basic line/colour caches the same vertex and index limits as the textured
        /// caches.
        /// </summary>
        public VertexCacheManager(int maxVerts, int maxIndices) : this(maxVerts, maxIndices, maxVerts, maxIndices) { }

        /// <summary>
        /// Fills both pools up front with MaxCache caches. Each cache is given its size limits and
        /// a reference back to this manager.
        /// </summary>
        public VertexCacheManager(int maxVerts, int maxIndices, int maxVertsBasic, int maxIndicesBasic)
        {
            this.VertexGeneralCache = new List<VertexGeneralCache>(MaxCache);
            this.VertexBasicCache = new List<VertexBasicCache>(MaxCache);
            for (int i = 0; i < MaxCache; i++)
            {
                this.VertexGeneralCache.Add(new VertexGeneralCache(maxVerts, maxIndices, this));
                this.VertexBasicCache.Add(new VertexBasicCache(maxVertsBasic, maxIndicesBasic, this));
            }
        }

        /// <summary>
        /// Routes a coloured batch. It joins the first cache whose IsLine matches, even an empty
        /// one. Otherwise it goes to the last empty cache seen in the scan. Failing both, the cache
        /// with the most vertices is flushed and switched to the new mode. Ties keep the earlier
        /// cache, starting from index 0.
        /// </summary>
        public void Render(int vertNum, int indexNum, VertexPositionColor[] vertices, List<int> indices, bool isLine)
        {
            List<VertexBasicCache> caches = this.VertexBasicCache;
            VertexBasicCache emptyCache = null;
            VertexBasicCache largestCache = null;
            largestCache = this.VertexBasicCache[0];
            foreach (VertexBasicCache current in caches)
			{
				// The mode check comes before the empty check, so a matching cache is always
				// preferred over an empty one.
				if (current.IsLine == isLine)
				{
					current.Add(vertNum, indexNum, vertices, indices);
					return;
				}
				if (current.IsEmpty)
				{
					emptyCache = current;
				}
				if (current.VertexCount > largestCache.VertexCount)
				{
					largestCache = current;
				}
			}
            if (emptyCache != null)
            {
                emptyCache.IsLine = isLine;
                emptyCache.Add(vertNum, indexNum, vertices, indices);
                return;
            }
            // Reached only when all MaxCache caches hold data in the other mode. Flushing the
            // fullest one empties it before it is reused.
            largestCache.Flush();
            largestCache.IsLine = isLine;
            largestCache.Add(vertNum, indexNum, vertices, indices);
        }

        public void Render(int vertNum, int indexNum, Vertex[] vertices, List<int> indices, int tex)
        {
            this.Render(vertNum, indexNum, vertices, indices, false, tex);
        }

        /// <summary>
        /// Same routing as the coloured overload, but a cache matches only if both IsTwoSided and
        /// TextureID agree. For example, texture 3 single-sided will not join a cache holding
        /// texture 3 two-sided.
        /// </summary>
        public void Render(int vertNum, int indexNum, Vertex[] vertices, List<int> indices, bool isTwoSided, int tex)
        {
            List<VertexGeneralCache> caches = this.VertexGeneralCache;
            VertexGeneralCache emptyCache = null;
            VertexGeneralCache largestCache = null;
            largestCache = this.VertexGeneralCache[0];
            foreach (VertexGeneralCache current in caches)
            {
                // Empty caches still carry their last TextureID and IsTwoSided, so an empty cache
                // with matching settings is picked up here without being reset.
                if (isTwoSided == current.IsTwoSided && current.TextureID == tex)
                {
                    current.Add(vertNum, indexNum, vertices, indices);
                    return;
                }
                if (current.IsEmpty)
                {
                    emptyCache = current;
                }
                if (current.VertexCount > largestCache.VertexCount)
                {
                    largestCache = current;
                }
            }
            if (emptyCache != null)
            {
                emptyCache.TextureID = tex;
                emptyCache.IsTwoSided = isTwoSided;
                emptyCache.Add(vertNum, indexNum, vertices, indices);
                return;
            }
            largestCache.Flush();
            largestCache.TextureID = tex;
            largestCache.IsTwoSided = isTwoSided;
            largestCache.Add(vertNum, indexNum, vertices, indices);
        }

        /// <summary>
        /// Flushes every non-empty cache in both pools, then records and resets the shared counter.
        /// Call it once everything for the frame has been submitted.
        /// </summary>
        public void ForceFlushAll()
        {
            foreach (VertexGeneralCache current in this.VertexGeneralCache)
            {
                if (!current.IsEmpty)
                {
                    current.Flush();
                }
            }
            foreach (VertexBasicCache current2 in this.VertexBasicCache)
            {
                if (!current2.IsEmpty)
                {
                    current2.Flush();
                }
            }
            this.RenderCallsToForcedFlush = VertexCacheManager.FlushCounter;
            VertexCacheManager.FlushCounter = 0;
        }

        /// <summary>
        /// Calls Draw only on non-empty textured caches. The basic pool is left untouched, and
        /// nothing is emptied here.
        /// </summary>
        public void DrawAll()
        {
            foreach (VertexGeneralCache current in this.VertexGeneralCache)
            {
                if (!current.IsEmpty)
                {
                    current.Draw();
                }
            }
        }

        /// <summary>
        /// Sets culling, the alpha-test comparison and linear filtering on the shared device, then
        /// submits each level polygon with the texture the level gives it.
        /// </summary>
        public void RenderLevel(Vulpine.Level.Level level)
        {
            Vulpine.Graphics.Render.Device.RenderState.CullMode = CullMode.CullClockwiseFace;
            // With Greater and a reference of 254, the alpha test (when enabled) passes only
            // pixels with alpha 255. Partly transparent texels are cut out of the base level pass.
            Vulpine.Graphics.Render.Device.RenderState.AlphaFunction = CompareFunction.Greater;
            Vulpine.Graphics.Render.Device.RenderState.ReferenceAlpha = 254;
            Vulpine.Graphics.Render.Device.SamplerStates[0].MinFilter = TextureFilter.Linear;
            Vulpine.Graphics.Render.Device.SamplerStates[0].MagFilter = TextureFilter.Linear;
            Vulpine.Graphics.Render.Device.SamplerStates[0].MipFilter = TextureFilter.Linear;
            Vulpine.Graphics.Render.AdvancedColorEnabled = false;
            foreach (LevelPolygon current in level.Polygons)
            {
                // Hidden and invisible polygons are skipped by each of the level and mesh render
                // methods here.
                if (!current.IsHidden && !current.IsInvisible)
                {
                    current.Render(this, current.GetTextureID(level), false);
                }
            }
        }

        /// <summary>
        /// Submits every visible polygon of the mesh with one texture, whatever textures the
        /// polygons would otherwise use.
        /// </summary>
        public void RenderMesh(LevelMesh mesh, int textureID)
        {
            foreach (LevelPolygon current in mesh.Polygons)
            {
                if (!current.IsHidden && !current.IsInvisible)
                {
                    current.Render(this, textureID, false);
                }
            }
        }

        /// <summary>
        /// Like the overload above, but each polygon looks up its own texture through the level.
        /// </summary>
        public void RenderMesh(Vulpine.Level.Level level, LevelMesh mesh)
        {
            foreach (LevelPolygon current in mesh.Polygons)
            {
                if (!current.IsHidden && !current.IsInvisible)
                {
                    current.Render(this, current.GetTextureID(level), false);
                }
            }
        }

        /// <summary>
        /// Draws overlay layers after the base pass. Lowering ReferenceAlpha to 0 lets any pixel
        /// with nonzero alpha pass a Greater alpha test, so blended layer edges show.
        /// </summary>
        public void RenderLevelLayers(Vulpine.Level.Level level)
        {
            Vulpine.Graphics.Render.Device.RenderState.ReferenceAlpha = 0;
            foreach (LevelPolygonLayer current in level.PolygonLayers)
            {
                if (!current.Polygon.IsHidden && !current.Polygon.IsInvisible)
                {
                    // The layer brings its own vertices but borrows the base polygon's index list.
                    // The layer's vertex array must therefore line up with that polygon's vertex
                    // order and count.
                    this.Render(current.Vertices.Length, current.Polygon.Indices.Count, current.Vertices, current.Polygon.Indices, current.GetTextureID(level));
                }
            }
        }
    }
}

namespace Vulpine.Input
{
    /// <summary>
    /// Tracks one digital button across updates. It derives press and release edges, timestamps and
    /// a cancel latch from the raw on/off value given to Update.
    /// </summary>
    [Serializable]
    public struct Button
    {
        private int pressTime;

        private int releaseTime;

        private bool isDown;

        private bool wasDown;

        /// <summary>
        /// While set, Update keeps the button reported as up even if the raw input is on.
        /// </summary>
        private bool cancel;

        public bool IsUp
        {
            get
            {
                return !this.isDown;
            }
        }

        public bool IsDown
        {
            get
            {
                return this.isDown;
            }
        }

        /// <summary>
        /// True only for the update in which the button went from up to down. The next Update
        /// clears it.
        /// </summary>
        public bool Pressed
        {
            get
            {
                return this.isDown && !this.wasDown;
            }
        }

        public bool Released
        {
            get
            {
                return !this.isDown && this.wasDown;
            }
        }

        public bool Cancel
        {
            get
            {
                return this.cancel;
            }
            set
            {
                this.cancel = value;
            }
        }

        /// <summary>
        /// Zero while released. Otherwise seconds since the stored press stamp, as computed by
        /// Data.ElapsedSeconds.
        /// </summary>
        public float ElapsedPressTime
        {
            get
            {
                if (!this.IsDown) return 0;
                return Data.ElapsedSeconds(this.pressTime);
            }
        }

        public float ElapsedReleaseTime
        {
            get
            {
                if (this.IsDown) return 0;
                return Data.ElapsedSeconds(this.releaseTime);
            }
        }

        /// <summary>
        /// Uses the stored stamps whatever the current state, dividing by 1000, so the stamps are
        /// taken as milliseconds. Press at 1200 and release at 1950 gives 0.75. The value describes
        /// a finished press only after a release.
        /// </summary>
        public float ElapsedPressReleaseTime
        {
            get
            {
                return (float)(this.releaseTime - this.pressTime) / 1000f;
            }
        }

        public int ElapsedPressTimeMilli
        {
            get
            {
                if (!this.IsDown) return 0;
                return Data.ElapsedTime(this.pressTime);
            }
        }

        public int ElapsedReleaseTimeMilli
        {
            get
            {
                if (this.IsDown) return 0;
                return Data.ElapsedTime(this.releaseTime);
            }
        }

        public int ReleaseTimeStamp
        {
            get
            {
                return this.releaseTime;
            }
        }

        public int PressedTimeStamp
        {
            get
            {
                return this.pressTime;
            }
        }

        /// <summary>
        /// Order matters. The cancel test reads wasDown before it is overwritten, then the old
        /// isDown becomes wasDown, then the new state is set and any edge is stamped with the
        /// current time.
        /// </summary>
        public void Update(bool buttonOn)
        {
            // The latch clears only once the raw input is off and wasDown was already false. After
            // ClearCancel, a held button therefore stays suppressed until it is let go.
            if (!buttonOn && !this.wasDown)
            {
                this.Cancel = false;
            }
            this.wasDown = this.isDown;
            this.isDown = (buttonOn && !this.Cancel);
            if (this.Pressed)
            {
                this.pressTime = Data.GetTime();
            }
            if (this.Released)
            {
                this.releaseTime = Data.GetTime();
            }
        }

        /// <summary>
        /// Forces a release edge. Released reads true and both stamps are replaced until the next
        /// Update.
        /// </summary>
        public void ManualRelease(int pressTimeStamp, int releaseTimeStamp)
        {
            this.pressTime = pressTimeStamp;
            this.releaseTime = releaseTimeStamp;
            this.wasDown = true;
            this.isDown = false;
        }

        public void ManualPress()
        {
            this.ManualPress(null);
        }

        /// <summary>
        /// Clears both flags so that Update(true) creates a fresh Pressed edge and stamps the
        /// current time. A supplied stamp then overwrites that time. If Cancel is set, isDown stays
        /// false and no press is recorded.
        /// </summary>
        public void ManualPress(int? pressTimeStamp)
        {
            this.wasDown = false;
            this.isDown = false;
            this.Update(true);
            if (pressTimeStamp != null)
            {
                this.pressTime = pressTimeStamp.Value;
            }
        }

        /// <summary>
        /// Copies wasDown into isDown so that Update moves it back into wasDown. If the button was
        /// down before the last update, no new Pressed edge appears. If it was up, one does.
        /// </summary>
        public void ManualHold()
        {
            this.isDown = this.wasDown;
            this.Update(true);
        }

        /// <summary>
        /// Resets every flag and both timestamps to defaults, then sets the cancel latch so the
        /// button reads as up until the raw input is released.
        /// </summary>
        public void ClearCancel()
        {
            this = default(Button);
            this.Cancel = true;
        }
    }

    /// <summary>
    /// Plain snapshot of one update's raw input, built by Controller's state methods and fed to
    /// UpdateControls.
    /// </summary>
    public struct ControllerState
    {
        public bool IsADown;

        public bool IsBDown;

        public bool IsXDown;

        public bool IsLDown;

        public bool IsYDown;

        public bool IsZDown;

        public bool IsStartDown;

        public Vector2 Axis;

        /// <summary>
        /// Equals here is the default value-type comparison, so two states are equal when every
        /// button flag and the axis match exactly.
        /// </summary>
        public static bool operator ==(ControllerState a, ControllerState b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(ControllerState a, ControllerState b)
        {
            return !a.Equals(b);
        }

        /// <summary>
        /// Clears only the button flags; Axis keeps its value.
        /// </summary>
        public void ClearButtons()
        {
            this.IsADown = false;
            this.IsBDown = false;
            this.IsXDown = false;
            this.IsLDown = false;
            this.IsYDown = false;
            this.IsZDown = false;
            this.IsStartDown = false;
        }

        public static ControllerState FromControllerData(Controller control)
        {
            return new ControllerState
            {
                IsADown = control.A.IsDown,
                IsBDown = control.B.IsDown,
                IsXDown = control.X.IsDown,
                IsYDown = control.Y.IsDown,
                IsLDown = control.L.IsDown,
                IsZDown = control.Z.IsDown,
                IsStartDown = control.Start.IsDown,
                Axis = control.Analog.Axis
            };
        }
    }

    /// <summary>
    /// Tracks an analog stick. It keeps the current and previous axis for threshold-crossing
    /// checks, plus timestamps for when movement started and when it was last seen.
    /// </summary>
    [Serializable]
    public struct Analog
    {
        /// <summary>
        /// Axis magnitude a component must pass for the directional Pressed properties to fire.
        /// </summary>
        private const float PressValue = 0.6f;

        private Vector2 axis;

        private Vector2 previousAxis;

        private Vector2 latestMoveDirection;

        private int moveTimeStamp;

        private int stillTimeStamp;

        public Vector2 Axis
        {
            get
            {
                return this.axis;
            }
        }

        public Vector2 LatestMoveDirection
        {
            get
            {
                return this.latestMoveDirection;
            }
        }

        public float X
        {
            get
            {
                return this.axis.X;
            }
        }

        public float Y
        {
            get
            {
                return this.axis.Y;
            }
        }

        /// <summary>
        /// Fires only on the update where Y crosses below -0.6 after being at or above it. Holding
        /// the stick down does not repeat it.
        /// </summary>
        public bool PressedDown
        {
            get
            {
                return this.Y < -PressValue && this.previousAxis.Y >= -PressValue;
            }
        }

        public bool PressedUp
        {
            get
            {
                return this.Y > PressValue && this.previousAxis.Y <= PressValue;
            }
        }

        public bool PressedLeft
        {
            get
            {
                return this.X < -PressValue && this.previousAxis.X >= -PressValue;
            }
        }

        public bool PressedRight
        {
            get
            {
                return this.X > PressValue && this.previousAxis.X <= PressValue;
            }
        }

        /// <summary>
        /// Zero while the stick is centred. Otherwise the time since movement began.
        /// </summary>
        public int ElapsedMoveTime
        {
            get
            {
                if (this.Force == 0f) return 0;
                return Data.ElapsedTime(this.moveTimeStamp);
            }
        }

        /// <summary>
        /// Zero while the stick is moving. Otherwise the time since the last update that saw
        /// movement.
        /// </summary>
        public int ElapsedStillTime
        {
            get
            {
                if (this.Force != 0f) return 0;
                return Data.ElapsedTime(this.stillTimeStamp);
            }
        }

        /// <summary>
        /// Axis length clamped to 0..1. Zero means the stick is exactly centred after
        /// normalisation.
        /// </summary>
        public float Force
        {
            get
            {
                return MathHelper.Clamp(this.axis.Length(), 0f, 1f);
            }
        }

        /// <summary>
        /// The old Force is captured before the axis is replaced, so the start of movement can be
        /// detected.
        /// </summary>
        internal void Update(Vector2 stateAxis)
        {
            float force = this.Force;
            this.previousAxis = this.Axis;
            this.axis = Analog.GetNormalizedAxis(stateAxis);
            if (this.Force > 0f)
            {
                // Updated only while moving, so after the stick returns to centre it still holds
                // the last direction used.
                this.latestMoveDirection = Data.Normalize(this.Axis);
                // On the first moving update after rest, only moveTimeStamp is set. On later
                // moving updates, stillTimeStamp is refreshed each time. Nothing is stamped on the
                // update that returns to centre.
                if (force == 0f)
                {
                    this.moveTimeStamp = Data.GetTime();
                    return;
                }
                this.stillTimeStamp = Data.GetTime();
            }
        }

        /// <summary>
        /// Caps the vector length at 1 while keeping its direction. It then round-trips it through
        /// NormalizedByte2, which stores each component as a signed 8-bit fraction. For example,
        /// (3,4) becomes (0.6,0.8), and keyboard (1,1) becomes about (0.707,0.707), both snapped to
        /// the byte steps.
        /// </summary>
        public static Vector2 GetNormalizedAxis(Vector2 state)
        {
            float innerZone = MathHelper.Clamp(state.Length(), 0f, 1f);
            state = Data.Normalize(state) * innerZone;
            return new NormalizedByte2(state).ToVector2();
        }
    }

    [Serializable]
    public struct ButtonLayout
    {
        public int A;

        public int B;

        public int X;

        public int Y;

        public int L;

        public int Start;

        public int Z;

        public int R;

        /// <summary>
        /// Parameter order differs from field order: start is sixth and r is last.
        /// </summary>
        public ButtonLayout(int a, int b, int x, int y, int l, int start, int z, int r)
        {
            this.A = a;
            this.B = b;
            this.X = x;
            this.Y = y;
            this.L = l;
            this.R = r;
            this.Start = start;
            this.Z = z;
        }

        public static ButtonLayout Default
        {
            get
            {
                return new ButtonLayout(2, 3, 1, 0, 4, 9, 7, 5);
            }
        }
    }

    /// <summary>
    /// One player's input. UpdateControls stores a ControllerState and passes it to Analog and then
    /// to each Button. Buttons are structs held in fields, so edge flags persist between updates.
    /// </summary>
    [Serializable]
    public class Controller
    {
        /// <summary>
        /// Static, so every Controller shares one layout.
        /// </summary>
        public static ButtonLayout ButtonLayout = Vulpine.Input.ButtonLayout.Default;

        public Analog Analog;

        public Button A;

        public Button B;

        public Button X;

        public Button Y;

        public Button Z;

        public Button L;

        public Button Start;

        public ControllerState State;

        /// <summary>
        /// Returns a copy of the Button struct, so changes to the result do not reach the
        /// controller. Unlisted ids fall back to A.
        /// </summary>
        public Button GetButton(ButtonID id)
        {
            switch (id)
            {
                case ButtonID.A:
                    return this.A;
                case ButtonID.B:
                    return this.B;
                case ButtonID.X:
                    return this.X;
                case ButtonID.Y:
                    return this.Y;
                case ButtonID.L:
                    return this.L;
                case ButtonID.Z:
                    return this.Z;
                case ButtonID.Start:
                    return this.Start;
                default:
                    return this.A;
            }
        }

        /// <summary>
        /// Replays the stored State. Call it after setting State directly, or use the PlayerIndex
        /// overload to poll first.
        /// </summary>
        public void UpdateControls()
        {
            this.UpdateControls(this.State);
        }

        public void UpdateControls(ControllerState state)
        {
            this.State = state;
            this.Analog.Update(state.Axis);
            this.UpdateButtons(state.IsADown, state.IsBDown, state.IsXDown, state.IsYDown, state.IsLDown, state.IsZDown, state.IsStartDown);
        }

        /// <summary>
        /// Layers keyboard input over an existing state. The arrow keys set the axis only if the
        /// incoming axis is exactly zero. Opposite keys held together cancel to 0 on that axis.
        /// Each button flag is only ever turned on, never off.
        /// </summary>
        public static ControllerState GetKeyboardControlState(ControllerState originalState, ref KeyboardState kstate)
        {
            if (originalState.Axis == Vector2.Zero)
            {
                Vector2 keyboardAxis = Vector2.Zero;
                if (kstate.IsKeyDown(Keys.Right))
                {
                    if (!kstate.IsKeyDown(Keys.Left))
                    {
                        keyboardAxis.X = 1f;
                    }
                }
                else if (kstate.IsKeyDown(Keys.Left))
                {
                    keyboardAxis.X = -1f;
                }
                if (kstate.IsKeyDown(Keys.Up))
                {
                    if (!kstate.IsKeyDown(Keys.Down))
                    {
                        keyboardAxis.Y = 1f;
                    }
                }
                else if (kstate.IsKeyDown(Keys.Down))
                {
                    keyboardAxis.Y = -1f;
                }
                originalState.Axis = Analog.GetNormalizedAxis(keyboardAxis);
            }
            if (!originalState.IsADown)
            {
                originalState.IsADown = kstate.IsKeyDown(Keys.Space);
            }
            if (!originalState.IsBDown)
            {
                originalState.IsBDown = kstate.IsKeyDown(Keys.D);
            }
            if (!originalState.IsXDown)
            {
                originalState.IsXDown = kstate.IsKeyDown(Keys.S);
            }
            if (!originalState.IsYDown)
            {
                originalState.IsYDown = false;
            }
            if (!originalState.IsLDown)
            {
                // Either Left Shift or A sets L.
                originalState.IsLDown = kstate.IsKeyDown(Keys.LeftShift) || kstate.IsKeyDown(Keys.A);
            }
            if (!originalState.IsZDown)
            {
                originalState.IsZDown = false;
            }
            if (!originalState.IsStartDown)
            {
                originalState.IsStartDown = kstate.IsKeyDown(Keys.Enter);
            }
            return originalState;
        }

        /// <summary>
        /// Polls one gamepad into a ControllerState. When the system guide is visible, it returns
        /// the all-false default so no input leaks through.
        /// </summary>
        public static ControllerState GetControlState(PlayerIndex index)
        {
            ControllerState result = default(ControllerState);
            if (Guide.IsVisible)
            {
                return result;
            }
            GamePadState gState = GamePad.GetState(index, GamePadDeadZone.Circular);
            Vector2 axis = gState.ThumbSticks.Left;
            // A second per-axis dead zone on top of the circular one. A stick of (0.5, 0.1)
            // becomes (0.5, 0).
            if (Data.InRange(axis.X, -0.2f, 0.2f))
            {
                axis.X = 0f;
            }
            if (Data.InRange(axis.Y, -0.2f, 0.2f))
            {
                axis.Y = 0f;
            }
            // The D-pad overrides the stick on each axis. Left wins over right and down wins over
            // up. Left plus up gives (-1,1), which normalisation scales to about (-0.707,0.707).
            if (gState.DPad.Left == ButtonState.Pressed)
            {
                axis.X = -1f;
            }
            else
            {
                if (gState.DPad.Right == ButtonState.Pressed)
                {
                    axis.X = 1f;
                }
            }
            if (gState.DPad.Down == ButtonState.Pressed)
            {
                axis.Y = -1f;
            }
            else
            {
                if (gState.DPad.Up == ButtonState.Pressed)
                {
                    axis.Y = 1f;
                }
            }
            axis = Analog.GetNormalizedAxis(axis);
            float triggerActive = 0.25f;
            result.Axis = axis;
            result.IsADown = Controller.ButtonDown(gState.Buttons.A);
            // The pad's X button feeds the B flag and its B button feeds the X flag.
            result.IsBDown = Controller.ButtonDown(gState.Buttons.X);
            result.IsXDown = Controller.ButtonDown(gState.Buttons.B);
            result.IsYDown = Controller.ButtonDown(gState.Buttons.Y);
            result.IsZDown = Controller.ButtonDown(gState.Buttons.RightShoulder);
            result.IsStartDown = Controller.ButtonDown(gState.Buttons.Start);
            // Either trigger at 0.25 or more counts as L.
            result.IsLDown = (Controller.TriggerDown(gState.Triggers.Left, triggerActive) || Controller.TriggerDown(gState.Triggers.Right, triggerActive));
            return result;
        }

        public void UpdateControls(PlayerIndex index)
        {
            this.State = Controller.GetControlState(index);
            this.UpdateControls();
        }

        private static bool TriggerDown(float value, float active)
        {
            return value >= active;
        }

        /// <summary>
        /// Any state other than Released counts as down.
        /// </summary>
        private static bool ButtonDown(ButtonState buttonState)
        {
            return buttonState != ButtonState.Released;
        }

        private void UpdateButtons(bool a, bool b, bool x, bool y, bool l, bool z, bool start)
        {
            this.A.Update(a);
            this.B.Update(b);
            this.X.Update(x);
            this.Y.Update(y);
            this.L.Update(l);
            this.Z.Update(z);
            this.Start.Update(start);
        }

        /// <summary>
        /// Puts every button into the cancelled state, so each reads as up until its raw input is
        /// released. Analog is not affected.
        /// </summary>
        public void CancelButtons()
        {
            this.A.ClearCancel();
            this.X.ClearCancel();
            this.B.ClearCancel();
            this.Y.ClearCancel();
            this.L.ClearCancel();
            this.Z.ClearCancel();
            this.Start.ClearCancel();
        }
    }
}

namespace Vulpine.Entity
{
    /// <summary>
    /// Entity pairing a level mesh with an offset and two positions. IsMovementReversed is left out
    /// of content serialization.
    /// </summary>
    [Serializable]
    public class Obstacle : EntityBase
    {
        public LevelMesh Mesh;

        public Vector3 Offset;

        public Vector3 PositionA;

        public Vector3 PositionB;

        [ContentSerializerIgnoreAttribute]
        public bool IsMovementReversed;

        public Obstacle(LevelMesh mesh)
        {
            this.Mesh = mesh;
        }

        private Obstacle() { }
    }
}

namespace Vulpine.Serialization
{
    /// <summary>
    /// Binary reader for vertex data, matching VulpineWriter field for field. Everything goes
    /// through BinaryReader's little-endian primitives.
    /// </summary>
    public class VulpineReader : BinaryReader
    {
        public VulpineReader(Stream input) : base(input) { }

        public Vector3 ReadVector3()
        {
            return new Vector3(this.ReadSingle(), this.ReadSingle(), this.ReadSingle());
        }

        public Vector2 ReadVector2()
        {
            return new Vector2(this.ReadSingle(), this.ReadSingle());
        }

        /// <summary>
        /// Two packed 32-bit colours, light first and then shadow, making 8 bytes.
        /// </summary>
        public ColorSet ReadColorSet()
        {
            ColorSet set = default(ColorSet);
            set.Light.PackedValue = this.ReadUInt32();
            set.Shadow.PackedValue = this.ReadUInt32();
            return set;
        }

        /// <summary>
        /// Field order is position, normal, texture coordinate, colours. That is 3+3+2 floats plus
        /// 8 bytes, or 40 bytes per vertex.
        /// </summary>
        public Vertex ReadVertex()
        {
            return new Vertex
            {
                Position = this.ReadVector3(),
                Normal = this.ReadVector3(),
                TextureCoordinate = this.ReadVector2(),
                Color = this.ReadColorSet()
            };
        }

        /// <summary>
        /// The count is a single byte, so a list holds at most 255 vertices. A zero count gives an
        /// empty array.
        /// </summary>
        public Vertex[] ReadVertices()
        {
            byte length = this.ReadByte();
            Vertex[] verts = new Vertex[(int)length];
            for (int i = 0; i < length; i++)
            {
                verts[i] = this.ReadVertex();
            }
            return verts;
        }

        /// <summary>
        /// Index counts are not stored but derived from the vertex count: (n-2)*3 triangle indices
        /// and n*2 line indices, one byte each. A quad (n=4) reads 6 then 8 bytes. Counts below two
        /// give a negative length, which array creation rejects with an exception.
        /// </summary>
        public void ReadVertices(LevelPolygon poly)
        {
            poly.Vertices = this.ReadVertices();
            int vertNum = poly.Vertices.Length;
            int indNum = (vertNum - 2) * 3;
            int[] inds = new int[indNum];
            int[] lineInds = new int[vertNum * 2];
            for (int i = 0; i < inds.Length; i++)
            {
                inds[i] = (int)this.ReadByte();
            }
            for (int i = 0; i < lineInds.Length; i++)
            {
                lineInds[i] = (int)this.ReadByte();
            }
            poly.Indices = new List<int>(inds);
            poly.LineIndices = new List<int>(lineInds);
        }

        /// <summary>
        /// Polygons come before layers, and each list must already hold as many entries as were
        /// written, since no count is read. Layers get vertices only.
        /// </summary>
        public void ReadEndData(List<LevelPolygon> polygons, List<LevelPolygonLayer> layers)
        {
            for (int i = 0; i < polygons.Count; i++)
            {
                this.ReadVertices(polygons[i]);
            }
            for (int i = 0; i < layers.Count; i++)
            {
                layers[i].Vertices = this.ReadVertices();
            }
        }
    }

    /// <summary>
    /// Binary writer whose layout ReadVertices and ReadEndData expect. Any change here needs the
    /// same change in VulpineReader.
    /// </summary>
    public class VulpineWriter : BinaryWriter
    {
        public VulpineWriter(Stream output) : base(output) { }

        public void WriteVector3(Vector3 v)
        {
            this.Write(v.X);
            this.Write(v.Y);
            this.Write(v.Z);
        }

        public void WriteVector2(Vector2 v)
        {
            this.Write(v.X);
            this.Write(v.Y);
        }

        public void WriteColorSet(ColorSet set)
        {
            this.Write(set.Light.PackedValue);
            this.Write(set.Shadow.PackedValue);
        }

        public void WriteVertex(Vertex vertex)
        {
            this.WriteVector3(vertex.Position);
            this.WriteVector3(vertex.Normal);
            this.WriteVector2(vertex.TextureCoordinate);
            this.WriteColorSet(vertex.Color);
        }

        /// <summary>
        /// The count is written as one byte to match the reader, so arrays must hold at most 255
        /// vertices for the two to agree.
        /// </summary>
        public void WriteVertices(Vertex[] verts)
        {
            this.Write((byte)verts.Length);
            for (int i = 0; i < verts.Length; i++)
            {
                this.WriteVertex(verts[i]);
            }
        }

        /// <summary>
        /// Writes indices as single bytes with no count. Indices must be below 256, and the list
        /// lengths must equal (n-2)*3 and n*2, or the reader falls out of step.
        /// </summary>
        public void WriteVertices(LevelPolygon poly)
        {
            this.WriteVertices(poly.Vertices);
            for (int i = 0; i < poly.Indices.Count; i++)
            {
                this.Write((byte)poly.Indices[i]);
            }
            for (int i = 0; i < poly.LineIndices.Count; i++)
            {
                this.Write((byte)poly.LineIndices[i]);
            }
        }

        public void WriteLevelMesh(LevelMesh mesh)
        {
        }

        public void WriteVolume(Cube bound, int type)
        {
        }

        public void WriteLevelRail(PhysicalVolume vol)
        {
        }

        /// <summary>
        /// Writes the element count as a four-byte int, then each string with BinaryWriter's length
        /// prefix.
        /// </summary>
        public void WriteList<T>(List<T> list)
        {
            this.Write(list.Count);
            foreach (T item in list)
            {
                if (item is string)
                {
                    this.Write(item as string);
                }
                if (item is LevelMesh)
                {
                    this.WriteLevelMesh(item as LevelMesh);
                }
            }
        }

        /// <summary>
        /// Same order as ReadEndData, polygons then layer vertex lists, with no counts written for
        /// either list.
        /// </summary>
        public void WriteEndData(List<LevelPolygon> polygons, List<LevelPolygonLayer> layers)
        {
            for (int i = 0; i < polygons.Count; i++)
            {
                this.WriteVertices(polygons[i]);
            }
            for (int i = 0; i < layers.Count; i++)
            {
                this.WriteVertices(layers[i].Vertices);
            }
        }

        public void WriteLevel(Vulpine.Level.Level level) { }
    }
}
