/*
 * Draws a frame of the game in layers. DrawScene paints two scrolling sky layers and a small
 * colored box around the camera. It then draws the level from a cached vertex set, ground shadows,
 * characters, weapons, special effects and debug lines. DrawInterface then adds markers and labels
 * projected from the 3D scene, and a 2D display of status panels, spirit pellets, timers, scores
 * and names. Every method sets the shared Render device state it needs (filters, depth and alpha
 * tests, matrices), so the order of calls decides what each draw inherits. Static fields carry
 * state between frames: sky scroll offsets advanced by UpdateSky, skybox polygons rebuilt after
 * SetSkyBoxColor, and a level vertex cache rebuilt when a different scene arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Vulpine;
using Vulpine.Camera;
using Vulpine.Character;
using Vulpine.Entity;
using Vulpine.Graphics;
using Vulpine.Level;
using EffectPass = Microsoft.Xna.Framework.Graphics.EffectPass;

namespace MelveTro
{
    public static class GameDraw
    {
        static InterfaceItem itemA = new InterfaceItem (ColorSet.Normal);
        static InterfaceItem itemB = new InterfaceItem(ColorSet.Normal);
        /// <summary>
        /// itemC is reused every frame as the dark translucent backing drawn behind each player's
        /// button plate in DrawGeneralInterface.
        /// </summary>
        static InterfaceItem itemC = new InterfaceItem(ColorSet.Normal);

        static InterfaceItem buttonTestA;
        static InterfaceItem buttonTestB;

        /// <summary>
        /// Tints for the two scrolling sky layers in DrawScene: SkyColorA colors the test quad and
        /// SkyColorB the Sky quad.
        /// </summary>
        public static ColorSet SkyColorA;
        public static ColorSet SkyColorB;
        /// <summary>
        /// Color baked into the skybox polygons when GenerateSkybox runs, so a new value shows only
        /// after SetSkyBoxColor marks the polygons for rebuild.
        /// </summary>
        static Color skyBoxColor;
        /// <summary>
        /// Texture scroll offsets for the two sky layers: UpdateSky lowers them over time, and
        /// DrawScene resets each one to 0 once it drops below -2.
        /// </summary>
        static float skymove;
        static float skymove2;

        /// <summary>
        /// Back bar, fill bar and plate are drawn in that order, so the fill sits over its
        /// background and the plate frames both.
        /// </summary>
        public static void RenderStatusBarPanel(StatusBarPanel panel)
        {
            Render.DrawInterface(panel.BackBar, Main.InterfaceTextures["StatBar"]);
            Render.DrawInterface(panel.Bar, Main.InterfaceTextures["StatBar"]);
            Render.DrawInterface(panel.Plate, Main.InterfaceTextures["BarPlate"]);
        }

        static InterfaceItem CreateInterfaceItem(InterfaceItem item, ColorSet color)
        {
            return CreateInterfaceItem(item, Vector2.Zero, color, 255);
        }

        /// <summary>
        /// Reuses item when one is given and otherwise allocates a new one. Either way it
        /// overwrites size and color and then sets alpha on the newly assigned color, so callers
        /// always get a reset item.
        /// </summary>
        static InterfaceItem CreateInterfaceItem(InterfaceItem item, Vector2 size, ColorSet color, byte alpha)
        {
            if (item == null)
            {
                item = new InterfaceItem(color);
            }

            item.Size = size;
            item.Color = color;
            item.Color.Alpha = alpha;

            return item;
        }

        /// <summary>
        /// Draws one pellet per 10 points of MaxSpiritValue, rounding up, in a row above the health
        /// plate: a maximum of 25 gives pellets at i = 0, 10 and 20. With SpiritValue 13, pellet 0
        /// is full size with its plate. Pellet 10 is shrunk, flashes toward white and pulses.
        /// Pellet 20 is shrunk further, turned solid white and drawn without a plate.
        /// </summary>
        static void RenderSpiritPellets(StatusPanel panel)
        {
            // Pellet edge is 5% larger than the health bar height, so pellets scale with the bar.
            float s = panel.HealthPanel.Bar.Height * 1.05f;

            // buttonTestA is not assigned in this class, so this builds a new item on every call,
            // starting in the panel button color.
            InterfaceItem pel = CreateInterfaceItem(buttonTestA, panel.Button.Color);
            pel.Size = Vector2.One * s;

            // The row starts 10 units right of the plate and one pellet edge lower on Y than the
            // plate.
            Vector2 pos = new Vector2(panel.HealthPanel.Plate.X + 10, panel.HealthPanel.Plate.Y - s);

            for (int i=0;i<panel.MaxSpiritValue;i+=10)
            {
                bool drawer = true;
                bool shoulddraw = false;

                // Position and size are reset on each pass because pel is shared across iterations
                // and the Scale calls below change it.
                pel.Position = pos;
                pel.Size = Vector2.One * s;

                // Any pellet whose midpoint (i + 5) is past the current value is shrunk; empty
                // pellets get this and then shrink again below.
                if (i + 5 > panel.SpiritValue)
                {
                    pel.Scale(0.7f);
                }

                // This pellet starts beyond the value, so it is empty. Since i only rises, every
                // later pellet also lands here, so the white set here never carries onto a fuller
                // pellet.
                if (i > panel.SpiritValue)
                {
                    pel.Scale(0.5f);
                    pel.Color = ColorSet.SolidWhite;
                    drawer = false;
                }
                else if (i + 10 > panel.SpiritValue)
                {
                    // This pellet holds the current value. It flashes toward white only when less
                    // than half full; a pellet at least half full keeps its color but still
                    // pulses.
                    if (i + 5 > panel.SpiritValue)
                    {
                        pel.Color = ColorHelp.Mix(panel.Button.Color, ColorSet.White, GamePresentation.FlashPercent);   
                    }

                    shoulddraw = true;
                }

                if (drawer)
                {
                    // The plate uses the pellet's already shrunk size, is stretched 10%
                    // horizontally and is offset by 15% of its height on Y and one unit on X. It
                    // is drawn before the pellet so the pellet sits on top.
                    InterfaceItem itemplate = CreateInterfaceItem(buttonTestB, pel.Size, panel.ButtonPlate.Color, 255);
                    itemplate.Scale(1.1f, 1);
                    itemplate.Position = pel.Position + ((-Vector2.UnitY * itemplate.Size.Y * 0.15f) + Vector2.UnitX);

                    Render.DrawInterface(itemplate, Main.InterfaceTextures["StatButton"]);
                }

                if (shoulddraw)
                {
                    // The pulse follows FlashPercent as 0.6 plus half of it, clamped to 0.6–1.2,
                    // so a FlashPercent of 0.8 gives exactly 1.0.
                    pel.Scale(MathHelper.Clamp(0.6f + GamePresentation.FlashPercent / 2.0f, 0.6f, 1.2f));
                }

                Render.DrawInterface(pel, Main.InterfaceTextures["StatButton"]);

                // Advance by one pellet edge plus a 4-unit gap.
                pos.X += (s + 4);
            }
        }

        /// <summary>
        /// A hidden panel draws nothing, not even its pellets. Bars and pellets go first, then the
        /// button and its plate on top.
        /// </summary>
        static void RenderStatusPanel(StatusPanel panel)
        {
            if (!panel.IsVisible)
            {
                return;
            }

            RenderStatusBarPanel(panel.HealthPanel);
            RenderSpiritPellets(panel);

            Render.DrawInterface(panel.Button, Main.InterfaceTextures["StatButton"]);
            Render.DrawInterface(panel.ButtonPlate, Main.InterfaceTextures["ButtonPlate"]);
        }

        /// <summary>
        /// Draws the battle countdown and battle royale scores in a sprite batch over a virtual
        /// screen screenWidth wide and 768 tall. Outside MidSession it only opens and closes the
        /// batch.
        /// </summary>
        public static void DrawSessionInterface(int screenWidth)
        {
            Render.BeginSpriteBatch(Render.SpriteBatch, new Vector2(screenWidth, 768));

            bool istimed = GameSession.IsTimed && GameSession.Mode == GameMode.Battle;

            if (GameSession.State == SessionState.MidSession)
            {
                if (istimed)
                {
                    // Remaining time is clamped at zero so an expired session shows 0:00; for
                    // example 65,000 ms left formats as 1:05.
                    TimeSpan ti = TimeSpan.FromMilliseconds(Math.Max(0, GameSession.SessionEndTimeStamp - Data.GetTime()));

                    string s = string.Format("{0}:{1:00}", ti.Minutes, ti.Seconds);

                    ColorSet sc = ColorHelp.Mix(ColorSet.Orange, ColorSet.White, 0.8f);

                    // The final five seconds, zero included, turn the timer red.
                    if (ti.TotalMilliseconds <= 5000)
                    {
                        sc = ColorSet.Red;
                    }

                    Text.DrawShadowed(Render.SpriteBatch, TextFont.FelixFont, s, new Vector2(screenWidth - 120, 40), new Vector2(0.5f, 0.0f), 1.1f, sc);
                }

                if (GameSession.Mode == GameMode.Battle && GameSettings.MatchRules.Mode == MatchMode.BattleRoyal)
                {
                    foreach (Player p in GameManager.Players)
                    {
                        // The score is centered on each player's status button. A null sign
                        // argument formats as empty text, so 3 shows as +3, 0 as 0 and -2 as -2.
                        int score = p.Character.Log.FallKoScore;

                        Text.DrawShadowed(Render.SpriteBatch, TextFont.FelixFont, string.Format("{0}{1}", score > 0 ? "+" : null, score), p.StatusPanel.Button.Center, new Vector2(0.5f, 0.5f), 1.0f, ColorSet.White);
                    }
                }
            }

            Render.EndSpriteBatch(Render.SpriteBatch);
        }

        /// <summary>
        /// Draws a colored triangle above characters and, for players and conquest team leaders, a
        /// text label projected to the screen. The &amp;&amp; terms bind before ||, so battle mode
        /// alone is enough; otherwise it needs adventure minion mode with the presentation faded
        /// in.
        /// </summary>
        static void DrawInterface3D(Scene scene, float width)
        {
            bool isbattle = GameSession.Mode == GameMode.Battle;

            bool should = isbattle || GamePresentation.IsFadedIn && GameSession.Adventure.IsMinionMode && GameSession.Mode == GameMode.Adventure;

            if (!should)
            {
                return;
            }

            // Markers are untextured, unlit flat-colored polygons.
            Render.TextureEnabled = false;
            Render.LightingEnabled = false;
            Render.SetMode(VertexMode.Polygons);
            Render.BeginVulpineEffect();

            // Camera right and down span a plane facing the camera, so the triangle always faces
            // the viewer.
            Vector3 v1 = GameCamera.Camera.Right;
            Vector3 v2 = -GameCamera.Camera.Up;

            Matrix proj = GameManager.GetProjection();
            Vector2 sv = Render.ViewportSize;

            bool isVersus = isbattle && GameSettings.MatchRules.Mode == MatchMode.Conquest;
            
            foreach (Vulpine.Character.Character c in scene.Characters)
            {
                bool isplayer = c.ControlType == ControlType.Player;
                // In team battles every character gets a marker, not only players.
                bool teamserves = isbattle && GameSettings.MatchRules.IsTeamBattle;
                
                
                if (isplayer || teamserves)
                {
                    // The marker anchor sits 30 units above the top of the character's drawn
                    // bounds.
                    Vector3 pos = new Vector3(c.Position.X, c.BoundDrawn.Top + 30, c.Position.Z);

                    ColorSet cs = GameSession.Battle.GetPlayerColor(c, false);

                    if (isplayer || teamserves)
                    {
                        Vertex[] v = Render.VertexCache;
                        // Marker half-width grows with depth along the view direction to keep a
                        // steady on-screen size: a value of 1500 from Data.Positive gives 10, and
                        // anything under 750 is held at 5.
                        float mod = MathHelper.Clamp(Vulpine.Data.Positive(Vector3.Dot(GameCamera.Camera.Dir, pos - GameCamera.Camera.Position)) / 150.0f, 5f, 200f);

                        // Two vertices go left and right along camera right and one goes below
                        // along camera down, forming a downward-pointing triangle.
                        v[0] = new Vertex(pos + v1 * mod, Vector3.Zero, Vector2.Zero, cs);
                        v[1] = new Vertex(pos - v1 * mod, Vector3.Zero, Vector2.One, cs);
                        v[2] = new Vertex(pos + v2 * mod, Vector3.Zero, Vector2.Zero, cs);

                        Render.Draw(v, PrimitiveType.TriangleList, 1);
                    }

                    // Only in conquest battles, a character counts as a leader when its team id
                    // equals its player id.
                    bool isred = isVersus && c.MatchInfo.TeamID == c.MatchInfo.PlayerID;

                    bool issc = false;

                    if (isplayer || isred)
                    {
                        if (isred)
                        {
                            // Leaders with servants get a double-star label instead of a single
                            // star.
                            issc = GameSession.Battle.GetHasServants(c);
                        }

                        Render.BeginSpriteBatch(Render.SpriteBatch, sv);

                        // The label sits 10 units above the marker anchor.
                        pos.Y += 10;

                        // Only points in front of the camera are projected; a point behind it
                        // would land at a mirrored screen position.
                        if (Vector3.Dot(GameCamera.Camera.Dir, GameCamera.Camera.Position - pos) < 0.0f)
                        {
                            Vector3 p1 = Render.Device.Viewport.Project(pos, proj, GameCamera.Camera.ViewMatrix, Matrix.Identity);

                            string source = "{0}{1}";

                            // Labels are 1-based, so player id 0 shows as 1.
                            string num = (c.MatchInfo.PlayerID + 1).ToString();

                            if (issc)
                            {
                                // A computer leader with servants and id 2 reads ** C3 **; without
                                // servants it reads * C3 *; a plain player with id 0 reads P1.
                                source = "** " + source + " **";
                            }
                            else if (isred)
                            {
                                source = "* " + source + " *";
                            }

                            // Viewport.Project measures Y from the top, so it is flipped against
                            // the viewport height before drawing.
                            Text.DrawShadowed(Render.SpriteBatch, TextFont.FelixFont,
                                              string.Format(source,
                                                            isplayer ? "P" : "C", num),
                                              new Vector2(p1.X, sv.Y - p1.Y), new Vector2(0.5f, 0),
                                              1.0f, cs);
                        }

                        Render.EndSpriteBatch(Render.SpriteBatch);
                    }
                }
            }

            Render.EndVulpineEffect();
        }

        /// <summary>
        /// Draws each status panel over a dark backing, then the session timer and scores, then
        /// player names, once the cinema presentation is closed. In battle it covers every player;
        /// otherwise it draws only the first.
        /// </summary>
        static void DrawGeneralInterface(float screenWidth)
        {
            if (!GamePresentation.IsCinemaClosed)
            {
                return;
            }

            int numplayers = 1;

            if (GameSession.Mode == GameMode.Battle)
            {
                numplayers = GameManager.Players.Count;
            }

            Render.BeginVulpineEffect();

            Render.Device.SamplerStates[0].MinFilter = TextureFilter.Linear;
            Render.Device.SamplerStates[0].MagFilter = TextureFilter.Linear;

            // CreateInterfaceItem resets itemC to black at full alpha and zero size; the loop then
            // fills in position and size per player.
            InterfaceItem item = CreateInterfaceItem(itemC, new ColorSet(Color.Black, Color.Black));

            for (int i = 0; i < numplayers; i++)
            {
                Player p = GameManager.Players[i];

                item.Position = p.StatusPanel.ButtonPlate.Position;
                item.Size = p.StatusPanel.ButtonPlate.Size;

                // The backing grows by 25% of the plate size on each side: a 40x40 plate gives a
                // 60x60 backing moved back by 10 on each axis.
                Vector2 dif = item.Size * 0.25f;

                item.Position -= dif;
                item.Size += dif * 2.0f;

                // Alpha 75 of 255 makes the black backing a translucent shadow. Drawing it before
                // the panel keeps it behind.
                item.Color.Alpha = 75;
                Render.DrawInterface(item, Main.InterfaceTextures["StatButton"]);

                RenderStatusPanel(p.StatusPanel);
                Render.DrawInterface(p.StatusPanel.NamePlate, Main.InterfaceTextures["StatBar"]);

                // numplayers is already 1 outside battle, so this break and the loop count agree.
                if (GameSession.Mode != GameMode.Battle)
                {
                    break;
                }
            }

            // The vertex effect ends before DrawSessionInterface, which opens its own sprite
            // batch.
            Render.EndVulpineEffect();

            DrawSessionInterface((int)screenWidth);

            // Names use GameManager's sprite batch rather than Render's, over the same 768-tall
            // virtual screen.
            Render.BeginSpriteBatch(GameManager.SpriteBatch, new Vector2(screenWidth, 768));

            for (int i = 0; i < numplayers; i++)
            {
                Player p = GameManager.Players[i];

                p.NameText.Draw(GameManager.SpriteBatch);
            }


            Render.EndSpriteBatch(GameManager.SpriteBatch);
        }

        /// <summary>
        /// Sets up a 2D space screenWidth wide and 768 tall with its origin at the bottom left and
        /// depth testing off, so interface items draw over the scene. Nothing is drawn while the
        /// game is paused.
        /// </summary>
        static void DrawInterface2D(float screenWidth)
        {
            if (GameManager.IsPaused)
            {
                return;
            }

            Effect effect = Render.Effect;
            GraphicsDevice device = Render.Device;

            Render.SetMatrix(Matrix.Identity);
            Render.SetView(Matrix.Identity);
            Render.SetProjection(Matrix.CreateOrthographicOffCenter(0, screenWidth, 0, 768, 1, -1));
            Render.SetMode(VertexMode.Polygons);

            Render.TextureEnabled = true;

            // Reference alpha 0 under the Greater test keeps every texel that is not fully
            // transparent.
            Render.Device.RenderState.ReferenceAlpha = 0;

            Render.Device.RenderState.DepthBufferEnable = false;

            Render.LightingEnabled = false;

            GamePresentation.DrawCharacterPresentation(screenWidth);
            DrawGeneralInterface(screenWidth);

            // Texture and lighting go back to the debug toggles afterwards, and advanced color is
            // left off.
            Render.TextureEnabled = Debug.IsTextureOn;
            Render.LightingEnabled = Debug.IsLightingOn;
            Render.AdvancedColorEnabled = false;
        }

        /// <summary>
        /// Perspective camera matrices are set first for DrawInterface3D; DrawInterface2D then
        /// replaces them with an orthographic setup, so the two calls cannot swap order.
        /// </summary>
        public static void DrawInterface(Scene scene)
        {
            if (!GameManager.InGame)
            {
                return;
            }

            // Height stays fixed at 768 and width follows the aspect ratio, so a 16:9 viewport
            // gives about 1365.
            float width = 768 * Render.Device.Viewport.AspectRatio;

            Render.SetProjection(GameManager.GetProjection());
            Render.SetView(GameCamera.Camera.ViewMatrix);
            Render.SetMatrix(Matrix.Identity);

            DrawInterface3D(scene, width);
            DrawInterface2D(width);
        }

        /// <summary>
        /// Only records the color; clearing isSkyboxSet makes the next DrawScene rebuild the skybox
        /// polygons with it.
        /// </summary>
        public static void SetSkyBoxColor(Color color)
        {
            skyBoxColor = color;
            isSkyboxSet = false;
        }

        /// <summary>
        /// Scrolls both sky layers scaled by frame delta; the second layer moves at half the rate
        /// of the first.
        /// </summary>
        public static void UpdateSky()
        {
            skymove -= 0.001f * GameManager.Delta;
            skymove2 -= 0.0005f * GameManager.Delta;
        }

        /// <summary>
        /// Vertex arrays for the two scrolling sky quads, refilled on every DrawScene.
        /// </summary>
        static Vertex[] Sky = new Vertex[4], test = new Vertex[4];

        static bool isSkyboxSet = false;
        /// <summary>
        /// Skybox polygons from GenerateSkybox; isSkyboxSet tells DrawScene whether they still
        /// match skyBoxColor.
        /// </summary>
        static List<LevelPolygon> skybox = new List<LevelPolygon>(6);

        /// <summary>
        /// Cached level geometry built for lastLevelDrawn; RenderLevel rebuilds it when it receives
        /// a different scene.
        /// </summary>
        static VertexCacheManager LevelCache;
        static Scene lastLevelDrawn;

        /// <summary>
        /// Reference 254 under Greater passes only fully opaque texels, so this pass writes depth
        /// only where the level is solid. RenderLevel then tests its layers against that depth.
        /// </summary>
        static void RenderLevelCache()
        {
            Render.Device.RenderState.AlphaFunction = CompareFunction.Greater;
            Render.Device.RenderState.ReferenceAlpha = 254;

            Render.Device.SamplerStates[0].MinFilter = TextureFilter.Linear;
            Render.Device.SamplerStates[0].MagFilter = TextureFilter.Linear;
            Render.Device.SamplerStates[0].MipFilter = TextureFilter.Linear;

            Render.AdvancedColorEnabled = false;

            LevelCache.DrawAll();
        }

        /// <summary>
        /// Builds five quads around the origin from a size of 1: front, back, left, right and one
        /// below. Each is filled with skyBoxColor. The four sides get zero-alpha light on vertices
        /// 1 and 2 so their color fades across the quad; the bottom quad stays uniform.
        /// </summary>
        static void GenerateSkybox()
        {
            skybox.Clear();

            for (int i = 0; i < 5; i++)
            {
                LevelPolygon poly;

                float size = 1.0f;
                float halfsize = size / 2.0f;
                float halfsizebelow = size / 4.0f;

                switch (i)
                {
                    default:
                        // The default case handles i = 0, the front quad.
                        poly = LevelUtility.CreateQuad(Vector3.Forward * halfsize, size, halfsizebelow, Vector3.Up, Vector3.Right);
                        break;
                    case 1:
                        poly = LevelUtility.CreateQuad(Vector3.Forward * -halfsize, size, halfsizebelow, Vector3.Up, Vector3.Left);
                        break;
                    case 2:
                        poly = LevelUtility.CreateQuad(Vector3.Left * halfsize, size, halfsizebelow, Vector3.Up, Vector3.Forward);
                        break;
                    case 3:
                        poly = LevelUtility.CreateQuad(Vector3.Right * halfsize, size, halfsizebelow, Vector3.Up, Vector3.Backward);
                        break;
                    case 4:
                        // The bottom quad sits below the origin by an eighth of size
                        // (halfsizebelow / 2).
                        poly = LevelUtility.CreateQuad(Vector3.Down * halfsizebelow / 2.0f, size, size, Vector3.Forward, Vector3.Right);
                        break;
                }

                // The bounds are used to spread texture coordinates across the quad.
                Cube cube = poly.GetBound();

                for (int x = 0; x < 4; x++)
                {
                    poly.Vertices[x].Color = new ColorSet(skyBoxColor);    
                }

                if (i < 4)
                {
                    poly.Vertices[1].Light = ColorHelp.Alpha(skyBoxColor, 0);
                    poly.Vertices[2].Light = ColorHelp.Alpha(skyBoxColor, 0);
                }

                LevelUtility.SetTextureCoordinates(poly.Vertices, 1, cube);

                skybox.Add(poly);
            }

            isSkyboxSet = true;
        }

        /// <summary>
        /// On first use or a scene change, builds the level cache. It then draws the solid pass,
        /// the level layers against that pass's depth, and ground shadows for characters and
        /// weapons.
        /// </summary>
        public static void RenderLevel(Scene scene)
        {
            // Cache management
            if (LevelCache == null || scene != lastLevelDrawn)
            {
                LevelCache = new VertexCacheManager(5000, 1024 * 8, 0, 0);
                LevelCache.TextureIDs = scene.Level.Textures;
                LevelCache.TextureList = Main.Textures;

                // Level geometry goes into the cache only here; later frames just redraw it.
                LevelCache.RenderLevel(scene.Level);

                lastLevelDrawn = scene;
            }

            GraphicsDevice device = Render.Device;

            device.SamplerStates[0].MinFilter = TextureFilter.Linear;
            device.SamplerStates[0].MagFilter = TextureFilter.Linear;
            device.SamplerStates[0].MipFilter = TextureFilter.Point;
            // Clockwise faces are culled for level geometry; DrawScene turns culling off again
            // before entities.
            device.RenderState.CullMode = CullMode.CullClockwiseFace;
            device.SamplerStates[0].AddressU = device.SamplerStates[0].AddressV = TextureAddressMode.Wrap;

            // Actual render wrap up
            if (Debug.DrawLevel)
            {
                Render.VertexCacheManager.TextureIDs = scene.Level.Textures;
                Render.VertexCacheManager.TextureList = Main.Textures;

                RenderLevelCache();
                // An Equal depth test lets the layers land only on pixels the cache pass just
                // wrote at the same depth.
                device.RenderState.DepthBufferFunction = CompareFunction.Equal;

                Render.VertexCacheManager.RenderLevelLayers(scene.Level);

                Render.VertexCacheManager.ForceFlushAll();
            }

            // Depth test returns to Less for everything after, even when the level pass was
            // skipped.
            Render.Device.RenderState.DepthBufferFunction = CompareFunction.Less;
            Render.SetMatrix(Matrix.Identity);

            if (Debug.DrawShadows)
            {
                // Shadows write no depth, so they cannot hide entities drawn over them later.
                device.RenderState.DepthBufferWriteEnable = false;

                Render.Device.RenderState.AlphaFunction = CompareFunction.Greater;
                Render.Device.RenderState.ReferenceAlpha = 0;

                Render.SetTexture(Main.Textures["Glow"].Texture);

                foreach (Vulpine.Character.Character e in scene.Characters)
                {
                    Render.DrawShadow(scene, e, e.PositionDrawn, 70);
                }

                foreach (Weapon w in scene.Weapons)
                {
                    Render.DrawShadow(scene, w, w.Bound.Center, 60);
                }

                device.RenderState.DepthBufferWriteEnable = true;
            }

            Render.SetMatrix(Matrix.Identity);
        }

        /// <summary>
        /// Draws the world in three phases: sky, skybox and level; then characters, weapons and
        /// effects; then debug lines. A null scene draws nothing.
        /// </summary>
        public static void DrawScene(Scene scene)
        {
            if (scene == null)
            {
                return;
            }

            GraphicsDevice device = Render.Device;
            Camera camera = GameCamera.Camera;
            Effect effect = Render.Effect;

            Render.SetMode(VertexMode.Polygons);
            Render.LightDirection = GameManager.LightDir;
            Render.AdvancedColorEnabled = false;

            effect.Begin();

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();

                device.SamplerStates[0].MinFilter = TextureFilter.Linear;
                device.SamplerStates[0].MagFilter = TextureFilter.Linear;

                device.SamplerStates[0].AddressU = device.SamplerStates[0].AddressV = TextureAddressMode.Mirror;

                Render.SetProjection(Matrix.CreateOrthographic(800, 600, 1, -1));
                Render.ApplyChanges();

                // SKYBOX

                Render.LightingEnabled = false;

                #region Skybox
                // The sky uses an 800x600 orthographic space centered on the screen. A half-size
                // of 500 equals the centre-to-corner distance (root of 400² + 300²), so the sky
                // covers the screen at any roll.
                int size = 500;
                float repeat = 1.5f;
                float reperep = 1.1f;

                // Offsets below -2 restart at 0; the body runs only once because 0 is not below
                // -2.
                while (skymove < -2)
                {
                    skymove = 0;
                }

                while (skymove2 < -2)
                {
                    skymove2 = 0;
                }

                // Depth is off so the sky leaves the depth buffer empty and everything later draws
                // over it.
                device.RenderState.DepthBufferEnable = false;

                // The sky is rotated only by camera roll; yaw is handled by shifting texture
                // coordinates.
                Render.SetView(Matrix.CreateRotationZ(MathHelper.ToRadians(camera.Roll)));

                // Yaw shifts the texture: 90 degrees moves it by 1.0, and a full turn by 4.
                float movex = (camera.Yaw / 360f) * 4;

                // This layer repeats 1.5 times across the quad and scrolls by subtracting skymove.
                Sky[0] = new Vertex(new Vector3(-size, -size, 0), Vector3.Zero, new Vector2(0 - skymove + movex, 0));
                Sky[1] = new Vertex(new Vector3(-size, size, 0), Vector3.Zero, new Vector2(0 - skymove + movex, 1 * repeat));

                Sky[2] = new Vertex(new Vector3(size, -size, 0), Vector3.Zero, new Vector2(1 * repeat - skymove + movex, 0));
                Sky[3] = new Vertex(new Vector3(size, size, 0), Vector3.Zero, new Vector2(1 * repeat - skymove + movex, 1 * repeat));

                // The second layer repeats 1.1 times with its texture flipped on both axes. It
                // moves opposite to the first by adding skymove2 and subtracting the yaw shift.
                test[0] = new Vertex(new Vector3(-size, -size, 0), Vector3.Zero, new Vector2(1 * reperep + skymove2 - movex, 1 * reperep));
                test[1] = new Vertex(new Vector3(-size, size, 0), Vector3.Zero, new Vector2(1 * reperep + skymove2 - movex, 0));

                test[2] = new Vertex(new Vector3(size, -size, 0), Vector3.Zero, new Vector2(0 + skymove2 - movex, 1 * reperep));
                test[3] = new Vertex(new Vector3(size, size, 0), Vector3.Zero, new Vector2(0 + skymove2 - movex, 0));

                for (int i = 0; i < 4; i++)
                {
                    test[i].Color = SkyColorA;
                    Sky[i].Color = SkyColorB;
                }

                Render.DrawQuickPoly(Main.Textures["Sky"].Texture, Sky);

                Render.DrawQuickPoly(Main.Textures["Sky"].Texture, test);

                Render.SetMatrix(Matrix.Identity);
                #endregion

                
                // A 0.01 to 1 depth range, with a view from the origin along the camera direction,
                // makes the size-1 box surround the camera wherever the camera is.
                Render.SetProjection(Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45), Render.Device.Viewport.AspectRatio, 0.01f, 1f));
                Render.SetView(Matrix.CreateLookAt(Vector3.Zero, camera.Dir, camera.Up));

                // Rebuilt on the first draw or after SetSkyBoxColor.
                if (!isSkyboxSet)
                {
                    GenerateSkybox();    
                }

                Render.TextureEnabled = false;
                device.SamplerStates[0].AddressU = device.SamplerStates[0].AddressV = TextureAddressMode.Wrap;
                Render.ApplyChanges();

                foreach (LevelPolygon poly in skybox)
                {
                    Render.DrawPolygon(poly);
                }

                // Depth, texture, lighting and the game camera are restored before the level
                // draws.
                device.RenderState.DepthBufferEnable = true;
                Render.TextureEnabled = true;
                Render.LightingEnabled = Debug.IsLightingOn;
                GameManager.SetProjection();
                Render.SetView(camera.GetUpdatedViewMatrix());

                // REGULAR
                // Level Render
                RenderLevel(scene);
                
                pass.End();
            }

            effect.End();

            Render.SetMode(VertexMode.Polygons);

            effect.Begin();

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();

                // Entity Render
                device.RenderState.CullMode = CullMode.None;
                // Entities draw with no face culling and point filtering, with advanced color
                // turned on.
                device.SamplerStates[0].MinFilter = TextureFilter.Point;
                device.SamplerStates[0].MagFilter = TextureFilter.Point;
                device.SamplerStates[0].MipFilter = TextureFilter.None;
                device.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
                device.SamplerStates[0].AddressV = TextureAddressMode.Wrap;
                Render.AdvancedColorEnabled = true;
                

                Render.SetTexture(Main.CharacterTextures.Texture);

                Render.Device.RenderState.AlphaFunction = CompareFunction.Greater;
                Render.Device.RenderState.ReferenceAlpha = 0;
                Render.LightDirection = GameManager.LightDir2D;

                if (Debug.DrawCharacters)
                {
                    // The debug counter is reset each frame. With debug enabled, characters
                    // outside the frustum are drawn too.
                    Debug.CharactersDrawn = 0;
                    foreach (Vulpine.Character.Character c in scene.Characters)
                    {
                        if (Debug.IsDebugEnabled || c.InFrustum)
                        {
                            // Each character's master alpha applies only to it; alpha returns to 1
                            // after the loop.
                            Render.SetAlpha(c.MasterAlpha);
                            Render.DrawCharacter(c);
                            Debug.CharactersDrawn++;    
                        }
                    }

                    Render.SetAlpha(1.0f);
                }

                // Cleared before weapons and effects, which pass each polygon's CustomTextureID.
                Render.VertexCacheManager.TextureIDs = null;

                if (Debug.DrawWeapons)
                {
                    foreach (Weapon w in scene.Weapons)
                    {
                        bool isDebug = Debug.DebugDrawSet > 0;

                        // Flat weapons get the 2D light direction and point filtering; solid ones
                        // get the 3D light and linear filtering.
                        if (w.IsFlatEntity)
                        {
                            Render.LightDirection = GameManager.LightDir2D;
                            device.SamplerStates[0].MinFilter = TextureFilter.Point;
                            device.SamplerStates[0].MagFilter = TextureFilter.Point;
                        }
                        else
                        {
                            Render.LightDirection = GameManager.LightDir;
                            device.SamplerStates[0].MinFilter = TextureFilter.Linear;
                            device.SamplerStates[0].MagFilter = TextureFilter.Linear;
                        }

                        Render.SetMatrix(w.GetMatrixDrawn());

                        Render.AdvancedColorEnabled = false;
                        foreach (LevelPolygon poly in w.Mesh.Polygons)
                        {
                            poly.Render(Render.VertexCacheManager, poly.CustomTextureID, isDebug);
                        }

                        // Flushing per weapon draws its queued polygons while its matrix is still
                        // set.
                        Render.VertexCacheManager.ForceFlushAll();
                    }

                    device.SamplerStates[0].MinFilter = TextureFilter.Point;
                    device.SamplerStates[0].MagFilter = TextureFilter.Point;
                    foreach (SpecialEffect e in GameManager.SpecialEffects)
                    {
                        if (e.IsFlatEffect)
                        {
                            Render.LightDirection = GameManager.LightDir2D;
                        }
                        else
                        {
                            Render.LightDirection = GameManager.LightDir;
                        }

                        Render.SetMatrix(e.Matrix);
                        Render.SetAlpha(e.Alpha);
                        foreach (LevelPolygon poly in e.Mesh.Polygons)
                        {
                            // Hidden or invisible effect polygons are skipped, whereas weapons
                            // render every polygon.
                            if (!poly.IsHidden && !poly.IsInvisible)
                            {
                                poly.Render(Render.VertexCacheManager, poly.CustomTextureID, false);
                            }
                        }
                        Render.VertexCacheManager.ForceFlushAll();
                    }
                }

                // Alpha and light direction are restored so later drawing does not inherit the
                // last effect's values.
                Render.SetAlpha(1.0f);

                Render.LightDirection = GameManager.LightDir;

                pass.End();
            }

            effect.End();

            // The last phase draws debug outlines as untextured lines through the Vulpine effect,
            // then flushes anything still cached.
            Render.SetMode(VertexMode.Lines);
            Render.TextureEnabled = false;
            Render.SetMatrix(Matrix.Identity);

            Render.BeginVulpineEffect();
            Debug.DrawLevelOutline(scene.Level);
            Debug.RenderDebugScene();
            Debug.RenderGeneralDebugScene();
            Render.EndVulpineEffect();

            Render.ApplyChanges();
            Render.VertexCacheManager.ForceFlushAll();
        }
    }
}
