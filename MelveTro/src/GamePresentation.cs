/*
 * Draws and animates the screen layer that sits over the game world: a black fade, cinema bars,
 * dialogue boxes, floating text, an info band and the button prompts of the player's action
 * events. UpdatePresentation runs once per update and advances the fade, the flash cycle, the text
 * items, the cinema and the bars, and DrawPresentation and DrawCharacterPresentation read the
 * resulting static state when drawing. A cinema begins with StartCinema, which takes the cast and
 * plays its first line. UpdateCinema then reveals the text, moves the cast, pages the text and
 * calls NextCinemaLine until EndCinema releases the cast. All state is static and shared by every
 * caller, so only one cinema and one fade run at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Vulpine;
using Vulpine.Theater;
using Vulpine.Entity;
using Vulpine.Character;
using Vulpine.Input;
using Vulpine.Graphics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MelveTro
{
    /// <summary>
    /// Controls visual and sound elements that appear on the screen, but do not affect game progress.
    /// </summary>
    public static class GamePresentation
    {
        /// <summary>
        /// FadeState sets the direction in which UpdatePresentation moves FadePercent, and
        /// FadeSpeed sets how far it moves per update.
        /// </summary>
        public static FadeState FadeState = FadeState.FadeIn;
        public static FadeSpeed FadeSpeed = FadeSpeed.Normal;
        /// <summary>
        /// Multiplies every font measurement and cinema text draw, so line wrapping and row height
        /// stay in step with the drawn size.
        /// </summary>
        public const float StringScale = 1f;

        /// <summary>
        /// Floating texts that UpdateTextItems ticks every update and drops once they report
        /// IsClear.
        /// </summary>
        public static List<SpecialText> TextItems = new List<SpecialText>(20);
        public static List<SpecialText> MessageTextItems = new List<SpecialText>(5);
        public static List<InterfaceItem> InterfaceItems = new List<InterfaceItem>(20);

        /// <summary>
        /// Runs from 0 up to 2 and wraps back. FlashPercent folds it into a 0 to 1 to 0 triangle
        /// wave.
        /// </summary>
        private static float flashPercent = 0;
        /// <summary>
        /// Timestamp in the same milliseconds as Data.GetTime. Until that time passes,
        /// UpdatePresentation leaves FadePercent where it is.
        /// </summary>
        private static double fadeDelayEndTime;
        /// <summary>
        /// 0 shows the scene clear and 1 covers it fully in black. RenderFadedScreen draws it as
        /// the alpha of a black quad.
        /// </summary>
        public static float FadePercent;


        /// <summary>
        /// Cast of the current cinema. CinemaLine.SpeakerID and event CharacterID values are
        /// indexes into this list.
        /// </summary>
        private static List<Character> actors = new List<Character>();


        private static Cinema currentCinema;

        private static ColorSet speakerColor;

        /// <summary>
        /// Rows of the current page of dialogue, already wrapped and placed. textReadIndex decides
        /// how much of them is drawn.
        /// </summary>
        private static List<Text> textBoxText = new List<Text>();
        /// <summary>
        /// Wrapped rows of the current line that did not fit on the page yet. ContinueCurrentLine
        /// moves them into textBoxText.
        /// </summary>
        private static List<string> queuedStrings = new List<string>();
        private static Text cinemaNameText;
        private static int cinemaLineNumber;

        /// <summary>
        /// Count of characters revealed so far across all rows of textBoxText taken together. It
        /// grows by 0.5 per update.
        /// </summary>
        private static float textReadIndex = 0;

        public static CinemaState CinemaState = CinemaState.Close;
        public static CinemaSpeed CinemaSpeed = CinemaSpeed.Normal;

        /// <summary>
        /// Time of the last talk sound. UpdateCinema plays a new one only after more than 50 ms
        /// have passed.
        /// </summary>
        private static int talkTimeStamp;
        /// <summary>
        /// Bar openness from 0 to 1. DrawPresentation turns it into two black bars, each 75 *
        /// CinemaPercent high.
        /// </summary>
        public static float CinemaPercent;

        /// <summary>
        /// Set when the page is fully revealed and the cast is in place. DrawPresentation then
        /// draws the blinking continue arrow.
        /// </summary>
        private static bool isNextLineReady;

        /// <summary>
        /// Set by EndCinema(true). The cinema stays referenced and its cast stays disabled, with no
        /// further lines played.
        /// </summary>
        private static bool inNeverEndingPoint = false;


        /// <summary>
        /// Outside a playing cinema, during a session, the bars follow the player's action events:
        /// an event opens them fast, and when none is running they close at normal speed. While a
        /// cinema is playing the cinema owns the bars. This includes a never-ending stop, which
        /// keeps the state Open and the cinema set.
        /// </summary>
        public static void UpdateCharacterPresentation()
        {
            Character character = GameManager.Player.Character;
            if (!IsCinemaPlaying && GameSession.State == SessionState.MidSession)
            {
                if (character.EventManager.IsInActionEvent)
                    SetCinemaBars(CinemaState.Open, CinemaSpeed.Fast);
                else
                {
                    if (CinemaState == CinemaState.Open)
                        SetCinemaBars(CinemaState.Close, CinemaSpeed.Normal);
                }
            }
        }

        /// <summary>
        /// Debug-only overlay that draws an 80x15 health bar above every character in the player's
        /// scene. The bar is centred by shifting it 40 left of the projected head point.
        /// </summary>
        private static void DrawLifeBarsTest(Viewport port)
        {
            Render.BeginVulpineEffect();
            StatusPanel statusPanel = GameManager.Player.StatusPanel;
            foreach (var character in GameManager.Player.Scene.Characters)
            {
                // Projects the top of the character's collision ellipsoid to the screen. Y is
                // flipped against StandardHeight because the overlay's orthographic projection
                // puts 0 at the bottom, and the extra 40 raises the bar above the head.
                Vector3 screenPos = port.Project(character.Position + character.CollidePack.eRadius.Y * Vector3.Up, GameManager.GetProjection(), GameCamera.Camera.ViewMatrix, Matrix.Identity);
                Vector2 pos = new Vector2(screenPos.X, GameMenu.StandardHeight - screenPos.Y + 40);
                StatusBarPanel statusBarPanel = new StatusBarPanel(pos - Vector2.UnitX * 80 * .500f,
                    new Vector2(80, 15), statusPanel.HealthPanel.Plate.Color, statusPanel.HealthPanel.Bar.Color1, statusPanel.HealthPanel.BackBar.Color1);
                // Front bar shows current health. The back bar shows RecoveryHp as a share of
                // Health.
                statusBarPanel.Bar.Width *= character.Status.HpPercent;
                statusBarPanel.BackBar.Width *= character.Status.RecoveryHp / character.Status.Health;
                GameDraw.RenderStatusBarPanel(statusBarPanel);
            }
            Render.EndVulpineEffect();
        }

        /// <summary>
        /// Draws the prompt for the player character's running action event in one of three styles:
        /// a timing bar, a single button or a row of buttons. It draws nothing when no event is
        /// active or the event already has a result or has ended.
        /// </summary>
        public static void DrawCharacterPresentation(float screenWidth)
        {
            Character character = GameManager.Player.Character;
            ActionEventInfo info = character.EventManager.ActActionEventInfo;
            StatusPanel statusPanel = GameManager.Player.StatusPanel;

            // Viewport is copied and resized to the virtual screen width and StandardHeight, so
            // that Project returns coordinates in the same space the overlay draws in.
            Viewport port = Render.Device.Viewport;
            port.Width = (int)screenWidth;
            port.Height = (int)GameMenu.StandardHeight;

            if (Debug.IsDebugEnabled && Debug.DebugDrawSet != 0)
                DrawLifeBarsTest(port);

            if (info == null || (info != null && (info.HasResult || info.HasEnded)))
                return;

            Vector3 screenPos = port.Project(character.Position + character.CollidePack.eRadius.Y * Vector3.Up, GameManager.GetProjection(), GameCamera.Camera.ViewMatrix, Matrix.Identity);
            Vector2 pos = new Vector2(screenPos.X, GameMenu.StandardHeight - screenPos.Y + 40);


            int startTime = info.StartTime;
            Vector2 viewportSize = new Vector2(screenWidth, GameMenu.StandardHeight);

            Viewport screenPort = Render.Device.Viewport;
            screenPort.Width = (int)screenWidth;
            screenPort.Height = (int)GameMenu.StandardHeight;

            if (info != null && info.Style == ActionEventStyle.Bar)
            {
                Render.BeginVulpineEffect();
                // Timing bar: a 150-wide panel centred 75 left of the head point, with a red
                // marker that sweeps across it.
                StatusBarPanel statusBarPanel = new StatusBarPanel(pos - Vector2.UnitX*75,
                    new Vector2(150, 15), statusPanel.HealthPanel.Plate.Color, ColorSet.Green, statusPanel.HealthPanel.Bar.Color1);

                int duration = info.CycleDuration;
                int stamp = Data.GetTime();
                // After the event ends the marker freezes at the moment A was pressed, because the
                // stamp becomes the press time instead of the current time.
                if (info.HasEnded)
                {
                    stamp = character.Control.A.PressedTimeStamp;
                }

                // Marker position eases across the bar by Data.WaverTimePercent for the current
                // cycle. The marker is 8 wide and centred on that point.
                float waverPos = MathHelper.SmoothStep(statusBarPanel.Bar.X, statusBarPanel.Bar.Right, Data.WaverTimePercent(stamp, duration));
                StatusBarPanel waverBar = new StatusBarPanel(new Vector2(waverPos - 4, statusBarPanel.Bar.Y),
                    new Vector2(8, statusBarPanel.Bar.Height), statusPanel.HealthPanel.Plate.Color,
                    ColorSet.Red, ColorSet.Red);
                waverBar.Plate.IsVisible = false;


                float barWidth = statusBarPanel.Bar.Width;
                // Trims the green bar from both ends using the event's success limits as fractions
                // of the cycle. For example, with duration 1000, MaxSuccess 300 and MinSuccess
                // 800, the right edge moves in by 0.3 of the width and the left edge by 0.2 of it.
                statusBarPanel.Bar.Right -= (float)info.MaxSuccess / (float)duration * barWidth;
                statusBarPanel.Bar.Left += (1 - (float)info.MinSuccess / (float)duration) * barWidth;
                GameDraw.RenderStatusBarPanel(statusBarPanel);
                GameDraw.RenderStatusBarPanel(waverBar);
                Render.EndVulpineEffect();
            }


            if (info != null && info.Style == ActionEventStyle.Button)
            {
                bool hasDirections = info.Control == ActionEventControl.Directions;
                Vector2 origin = new Vector2(screenWidth / 2, 105);

                Vector3 newScreenPos = screenPort.Project(character.Position + character.CollidePack.eRadius.Y * Vector3.Up, GameManager.GetProjection(), GameCamera.Camera.ViewMatrix, Matrix.Identity);
                Vector2 newpos = new Vector2(newScreenPos.X, viewportSize.Y - newScreenPos.Y + 40);


                // Single button prompt: it looks up the button art for the target button, and
                // direction prompts use the black style.
                ButtonInfo info2 = GameSettings.ControlDesign.GetButtonInfo(GameEvents.EventButtonToButtonID(character.EventManager.TargetButtonID));
                if (hasDirections)
                    info2.ButtonColor = ButtonColor.Black;
                float size = hasDirections ? 0.9f : 0.9f;
                InterfaceButtonText buttonText = GameMenu.CreateButtonText(newpos, size, info2, null);

                // Shifts the button left by half of the combined button and label width, so the
                // prompt is centred over the character.
                float width = (buttonText.Button.Width + buttonText.ButtonInfo.Width) / 2;
                buttonText.Translate(-width, 0);

                // Centre saved before Scale changes the button below, so it can be put back in
                // place for the later draws.
                Vector2 buttonPos = buttonText.Button.Center;

                // Adds a white pulse of up to 30% from the shared flash cycle. The result is kept
                // in newColor for the StatButton draw.
                buttonText.Button.Color = ColorHelp.Mix(buttonText.Button.Color, ColorSet.SolidWhite, FlashPercent * 0.3f);
                ColorSet newColor = buttonText.Button.Color;

                // This local, not the shared field, is the 0 to 1 progress of a one-off burst over
                // the first 400 ms of the event. At 200 ms it is 0.5, so the glow is drawn 1.75
                // times the button size with alpha 127.
                float flashPercent = MathHelper.Clamp(Data.ElapsedTime(startTime) / 400, 0, 1);
                byte flashAlpha = (byte)(255 * (1 - flashPercent));
                InterfaceItem item = new InterfaceItem(buttonText.Button.Size * (1f + 1.5f * flashPercent), ColorSet.SolidWhite, flashAlpha);
                item.Position = buttonText.Button.Center - item.Size / 2;
                Render.BeginVulpineEffect();
                Render.TextureEnabled = false;
                Render.TextureEnabled = true;
                Render.DrawInterface(item, Main.Textures["Glow"]);
                item.Color = ColorHelp.Alpha(buttonText.Button.Color, flashAlpha);
                Render.DrawInterface(item, Main.InterfaceTextures["ButtonPlate"]);


                float progress = 1 - flashPercent;
                buttonText.Button.Color = ColorHelp.Mix(ColorSet.Gray, ColorSet.SolidWhite, FadePercent);
                // Inner glow starts at twice the button size and shrinks with the burst. It stops
                // at 0.35 once progress falls to 0.175, which is about 330 ms in.
                buttonText.Button.Scale(Math.Max(0.35f, progress * 2.0f));
                buttonText.DrawButton(Main.Textures["Glow"]);

                // Resets the button, which Scale changed, to a square of the centred width at the
                // saved centre, before drawing the StatButton and plate layers.
                buttonText.Button.Width = width;
                buttonText.Button.Height = width;
                buttonText.Button.Position = buttonPos - Vector2.One * width / 2;
                
                buttonText.Button.Color = newColor;
                buttonText.DrawButton(Main.InterfaceTextures["StatButton"]);
                buttonText.Button.Color = statusPanel.ButtonPlate.Color;
                buttonText.DrawButton(Main.InterfaceTextures["ButtonPlate"]);

                if (hasDirections)
                {
                    
                    // Maps target button IDs 0, 2 and 3 to 90, 180 and 270 degrees, and any other
                    // ID keeps 0. The arrow is rotated by the negated angle about the button
                    // centre.
                    float arrowAngle = 0;
                    if (character.EventManager.TargetButtonID == 0)
                        arrowAngle = 90;
                    if (character.EventManager.TargetButtonID == 2)
                        arrowAngle = 180;
                    if (character.EventManager.TargetButtonID == 3)
                        arrowAngle = 270;

                    float arrowSize = (width/2) * 4.5f;
                    Render.MultiplyMatrix(Matrix.CreateRotationZ(MathHelper.ToRadians(-arrowAngle)) * Matrix.CreateTranslation(new Vector3(buttonText.Button.Center, 0)));
                    Render.DrawQuad(-arrowSize * new Vector2(1,.5f), arrowSize * 2, arrowSize, Main.InterfaceTextures["Arrow"].Texture, 
                        ColorHelp.Mix(ColorSet.Normal, ColorSet.SolidWhite, FlashPercent * 0.5f));
                    
                    // Resets the world matrix so the rotation does not carry into later draws.
                    Render.SetMatrix(Matrix.Identity);
                }
                Render.EndVulpineEffect();

                Render.BeginSpriteBatch(Render.SpriteBatch, viewportSize);
                
                // The button's text label is shown only on the first event, and only for generic
                // button prompts.
                if (GameEvents.IsFirstEvent && info.Control == ActionEventControl.Generic)
                {
                    buttonText.DrawText(Render.SpriteBatch);
                }

                Render.EndSpriteBatch(Render.SpriteBatch);
            }

            // Multi-button prompt: buttons sit 70 apart in a row, starting left of the head point
            // by (70 + 52.5) * count / 4. For example, four buttons start 122.5 to the left.
            if (info != null && info.Style == ActionEventStyle.MultiButton)
            {
                bool hasDirections = info.Control == ActionEventControl.Directions;
                Vector2 origin = new Vector2(screenWidth / 2, 105);

                Vector3 newScreenPos = screenPort.Project(character.Position + character.CollidePack.eRadius.Y * Vector3.Up, GameManager.GetProjection(), GameCamera.Camera.ViewMatrix, Matrix.Identity);
                Vector2 newpos = new Vector2(newScreenPos.X, viewportSize.Y - newScreenPos.Y + 40);

                Vector2 size = (Vector2.One * 35) * 1.5f;
                newpos.X -= (70 + size.X) * character.EventManager.TargetButtonList.Count / 4;
                for (int i = 0; i < character.EventManager.TargetButtonList.Count; i++)
                {
                    // Buttons before TargetButtonIndex are skipped, but the X step still advances,
                    // so the remaining buttons keep their places in the row.
                    if (i >= character.EventManager.TargetButtonIndex)
                        RenderActionButton(character.EventManager.TargetButtonList[i], newpos, size, startTime, viewportSize, hasDirections);
                    newpos.X += 70;
                }
            }
        }

        /// <summary>
        /// Draws one button of a multi-button prompt with the same burst effect as the single
        /// prompt, but with a larger glow of 2 to 3.5 times the button size. Direction buttons get
        /// a rotated arrow in place of the face art and text.
        /// </summary>
        private static void RenderActionButton(int eventButtonID, Vector2 pos, Vector2 size, int startTime, Vector2 viewportSize, bool directions)
        {

            StatusPanel statusPanel = GameManager.Player.StatusPanel;

            Render.BeginVulpineEffect();
            ButtonInfo info2 = GameSettings.ControlDesign.GetButtonInfo(GameEvents.EventButtonToButtonID(eventButtonID));
            if (directions)
                info2.ButtonColor = ButtonColor.Black;
            InterfaceButtonText buttonText = GameMenu.CreateButtonText(pos, size, info2, null);
            buttonText.Button.Color = ColorHelp.Mix(buttonText.Button.Color, ColorSet.SolidWhite, FlashPercent * 0.3f);

            // Burst progress over 400 ms after the event started. Like the single prompt, it uses
            // a local that hides the shared flash field.
            float flashPercent = MathHelper.Clamp(Data.ElapsedTime(startTime) / 400, 0, 1);
            byte flashAlpha = (byte)(255 * (1 - flashPercent));
            InterfaceItem item = new InterfaceItem(buttonText.Button.Size * (2 + 1.5f * flashPercent), ColorSet.SolidWhite, flashAlpha);
            item.Position = buttonText.Button.Center - item.Size / 2;
            Render.DrawInterface(item, Main.Textures["Glow"]);
            item.Color = ColorHelp.Alpha(buttonText.Button.Color, flashAlpha);
            Render.DrawInterface(item, Main.InterfaceTextures["ButtonPlate"]);
            if (!directions)
            {
                buttonText.DrawButton(Main.InterfaceTextures["StatButton"]);
                buttonText.Button.Color = statusPanel.ButtonPlate.Color;
                buttonText.DrawButton(Main.InterfaceTextures["ButtonPlate"]);
            }
            else
            {
                // Same ID-to-angle mapping as the single prompt, with the arrow sized to half the
                // button width.
                float arrowAngle = 0;
                if (eventButtonID == 0)
                    arrowAngle = 90;
                if (eventButtonID == 2)
                    arrowAngle = 180;
                if (eventButtonID == 3)
                    arrowAngle = 270;

                float arrowSize = buttonText.Button.Width / 2;
                Render.MultiplyMatrix(Matrix.CreateRotationZ(MathHelper.ToRadians(-arrowAngle)) * Matrix.CreateTranslation(new Vector3(buttonText.Button.Center, 0)));
                Render.DrawQuad(-arrowSize * new Vector2(1, .5f), arrowSize * 2, arrowSize, Main.InterfaceTextures["Arrow"].Texture,
                    ColorHelp.Mix(ColorSet.Normal, ColorSet.SolidWhite, FlashPercent * 0.5f));

                Render.SetMatrix(Matrix.Identity);
            }
            Render.EndVulpineEffect();

            if (!directions)
            {
                Render.BeginSpriteBatch(Render.SpriteBatch, viewportSize);
                buttonText.DrawText(Render.SpriteBatch);
                Render.EndSpriteBatch(Render.SpriteBatch);
            }
        }

        /// <summary>
        /// True only once fading in has finished. The clamp in UpdatePresentation lets FadePercent
        /// reach exactly 0.
        /// </summary>
        public static bool IsFadedIn
        {
            get
            {
                return FadeState == FadeState.FadeIn && FadePercent == 0;
            }
        }

        /// <summary>
        /// True only once fading out has finished and FadePercent is clamped at exactly 1.
        /// UpdateCinema waits on this for faded lines.
        /// </summary>
        public static bool IsFadedOut
        {
            get
            {
                return FadeState == FadeState.FadeOut && FadePercent == 1;
            }
        }

        /// <summary>
        /// Current saw-edge flash value - ranges from 0 to 1, cycles up and down
        /// </summary>
        public static float FlashPercent
        {
            // Folds the 0 to 2 field into a triangle wave. For example, 0.4 gives 0.4 and 1.5
            // gives 0.5.
            get
            {
                if (flashPercent > 1)
                    return 2 - flashPercent;
                else
                    return flashPercent;
            }
        }

        /// <summary>
        /// Flash wave running at a multiple of the shared speed. The field is scaled, wrapped by
        /// Data.NearestMultipleFloor against 2, and values above 1 are folded down as in
        /// FlashPercent.
        /// </summary>
        public static float SpeedFlash(float multiple)
        {
            float result = flashPercent * multiple;
            result -= Data.NearestMultipleFloor(result, 2);
            if (result > 1)
                return 2 - result;
            return result;
        }

        /// <summary>
        /// Only records the target and speed. UpdatePresentation moves FadePercent toward 0 or 1
        /// afterwards.
        /// </summary>
        public static void SetFade(FadeState state, FadeSpeed speed)
        {
            FadeState = state;
            FadeSpeed = speed;
        }

        /// <summary>
        /// Holds the fade at its current value for ms milliseconds from now. The flash cycle and
        /// everything else keep updating.
        /// </summary>
        public static void SetFadeDelay(float ms)
        {
            fadeDelayEndTime = Data.GetTime() + ms;
        }
        
        /// <summary>
        /// Clears any present text or images from the game's busy schedule.
        /// </summary>
        public static void ClearPresentation()
        {
            // Only TextItems and InterfaceItems are cleared. MessageTextItems and cinema state are
            // left alone.
            TextItems.Clear();
            InterfaceItems.Clear();
        }

        /// <summary>
        /// Ticks each non-null item and removes those that report IsClear. The index steps back
        /// after a removal so the item that moves into that slot is not skipped. Null entries are
        /// kept and never ticked.
        /// </summary>
        private static void UpdateTextItems(List<SpecialText> items)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i] != null)
                {
                    items[i].Update();
                    if (items[i].IsClear)
                    {
                        items.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// Per-update driver. Fade first, then flash and text items, then the cinema, and last the
        /// action-event bars, which read the IsCinemaPlaying state that UpdateCinema leaves behind.
        /// </summary>
        public static void UpdatePresentation()
        {
            if (fadeDelayEndTime < Data.GetTime())
            {
                // Base fade step is 0.02 per unit of GameManager.Delta, so a Normal fade takes 50
                // units. VerySlow (0.004) takes 250, Slow 100, Fast 20 and VeryFast 10, and
                // Instant moves a whole unit per unit of Delta.
                float change = 0.02f;
                switch (FadeSpeed)
                {
                    case FadeSpeed.VerySlow:
                        change *= .2f;
                        break;

                    case FadeSpeed.Slow:
                        change *= .50f;
                        break;

                    case FadeSpeed.Fast:
                        change *= 2.5f;
                        break;

                    case FadeSpeed.VeryFast:
                        change *= 5;
                        break;

                    case FadeSpeed.Instant:
                        change = 1;
                        break;
                }


                FadePercent += ((FadeState == FadeState.FadeOut) ? change : -change) * GameManager.Delta;
                FadePercent = MathHelper.Clamp(FadePercent, 0, 1);
            }

            // Advances the shared flash cycle by 0.1 per unit of Delta, so one full 0 to 2 cycle
            // takes 20 units. The loop wraps it back into range.
            flashPercent += 0.1f * GameManager.Delta;
            while (flashPercent > 2)
                flashPercent -= 2;

            UpdateTextItems(TextItems);
            UpdateTextItems(MessageTextItems);

            UpdateCinema();
            UpdateCharacterPresentation();
        }

        private static void RenderFadedScreen(float screenWidth)
        {
            // Black quad over the whole virtual screen, overdrawn by 1 on each side. Its alpha is
            // 255 * FadePercent.
            Render.DrawQuad(-1, -1, 0, screenWidth + 2, GameMenu.StandardHeight + 2, null, ColorHelp.Alpha(ColorSet.SolidBlack, (byte)(255 * FadePercent)));
        }

        /// <summary>
        /// Draws the presentation layer in a 2D orthographic space of screenWidth by
        /// StandardHeight, with Y running up from the bottom and depth testing off. Order matters:
        /// untextured quads come first in one effect pass, then all text in one sprite batch.
        /// </summary>
        public static void DrawPresentation(float screenWidth)
        {
            Render.SetMatrix(Matrix.Identity);
            Render.SetView(Matrix.Identity);
            Render.SetProjection(Matrix.CreateOrthographicOffCenter(0, screenWidth, 0, GameMenu.StandardHeight, 1, -1));
            Render.SetMode(VertexMode.TF);
            Render.LightingEnabled = false;

            Render.Device.RenderState.DepthBufferEnable = false;
            // The info band is hidden while the cinema bars are not fully closed and while the
            // game is paused.
            bool hasInfoString = infoString != null && IsCinemaClosed && !GameManager.IsPaused;
            bool isMenuPage = !GameManager.InGame;
            int dateBackHeight = 50;
            int dateBackTop = 50;

            //Backdrop
            Render.BeginVulpineEffect();
            Render.TextureEnabled = false;
            if (hasInfoString)
            {
                Render.DrawQuad(-1, dateBackTop, 0, screenWidth + 2, dateBackHeight, null, ColorHelp.Alpha(ColorSet.SolidBlack, 180));
            }

            foreach (var item in InterfaceItems)
            {
                Render.DrawInterface(item, new TextureImage());
            }

            // In game, the fade is drawn under the cinema bars and dialogue so they stay visible
            // on a black screen. On menu pages it is drawn last, at the end of this method, so it
            // covers everything.
            if (!isMenuPage)
                RenderFadedScreen(screenWidth);

            // Top and bottom bars grow with CinemaPercent up to 75 high, at alpha 220.
            float borderWidth = 75 * CinemaPercent;
            Render.DrawQuad(-1, GameMenu.StandardHeight - borderWidth, 0, screenWidth + 2, borderWidth + 2, null, ColorHelp.Alpha(ColorSet.SolidBlack, 220));
            Render.DrawQuad(-1, -1, 0, screenWidth + 2, borderWidth + 2, null, ColorHelp.Alpha(ColorSet.SolidBlack, 220));

            // The dialogue box appears only once the bars are fully open and there is a page of
            // text.
            if (!GameManager.IsPaused && currentCinema != null && IsCinemaOpen && textBoxText.Count > 0)
            {
                Cube talkBox = GetTalkBox(screenWidth);
                Render.DrawQuad(talkBox.X, talkBox.Y, 0, talkBox.Width, talkBox.Height, null, ColorHelp.Alpha(new ColorSet(ColorHelp.Mix(Color.Black, Color.Gray, 0.8f)), 180));
                if (cinemaNameText != null)
                {
                    // Speaker name plate: the name text's rectangle widened by 20 on each side and
                    // filled with the speaker's colour.
                    Rectangle rect = cinemaNameText.GetRectangle();
                    rect.Inflate(20, 0);
                    Render.DrawQuad(rect.X, rect.Y, 0, rect.Width, rect.Height, null, ColorHelp.Alpha(speakerColor, 235));
                }

                if (IsNextLineReady)
                {
                    float arrowSize = 20;
                    // Small triangle centred on the talk box's Y edge that blinks between yellow
                    // and white over a 500 ms waver. It signals that the next line can be
                    // requested.
                    float arrowX = talkBox.X + talkBox.Width / 2 - arrowSize / 2;
                    float arrowY = talkBox.Y - arrowSize / 2;
                    Vertex[] pts = new Vertex[] { new Vertex(new Vector3(arrowX, arrowY + arrowSize, 0)), new Vertex(new Vector3(arrowX + arrowSize / 2, arrowY, 0)),
                    new Vertex(new Vector3(arrowX + arrowSize, arrowY + arrowSize, 0))};
                    ColorSet color = ColorHelp.Mix(ColorSet.Yellow, ColorSet.White, Data.WaverTimePercent(Data.GetTime(), 500));
                    for (int i = 0; i < pts.Length; i++)
                        pts[i].Color = color;
                    Render.Draw(pts, PrimitiveType.TriangleList, 1);
                }
            }

            Render.EndVulpineEffect();
            Render.BeginSpriteBatch(GameManager.SpriteBatch, new Vector2(screenWidth, GameMenu.StandardHeight));
            foreach (var text in TextItems)
            {
                if (text != null)
                    text.Text.DrawShadowed(GameManager.SpriteBatch);
            }

            foreach (var text in MessageTextItems)
            {
                // Unlike TextItems, these entries are drawn without a null check.
                text.Text.DrawShadowed(GameManager.SpriteBatch);
            }

            if (hasInfoString)
            {
                Vector2 infoStringSize = TextFont.FelixFont.MeasureString(infoString);
                Text.DrawShadowed(GameManager.SpriteBatch, TextFont.FelixFont, infoString,
                    new Vector2(screenWidth/2 - infoStringSize.X/2, dateBackTop + dateBackHeight/2 - infoStringSize.Y/2), 1, ColorSet.Normal);
            }

            if (currentCinema != null && IsCinemaOpen)
            {
                // Typewriter reveal. The floor of textReadIndex is spread across the rows in
                // order, each row taking up to its own length. For example, rows of 10 and 8
                // characters with textReadIndex 13.5 draw the whole first row and the first 3
                // characters of the second.
                int boundary = (int)Math.Floor(textReadIndex);
                foreach (var text in textBoxText)
                {
                    if (boundary <= 0)
                        break;
                    string subString;
                    if (boundary > text.String.Length)
                        subString = text.String;
                    else
                        subString = text.String.Substring(0, boundary);
                    Text.DrawShadowed(GameManager.SpriteBatch, TextFont.CinemaFont, subString, text.Position, StringScale, ColorSet.Normal);
                    boundary -= text.String.Length;
                }

                if (cinemaNameText != null)
                    cinemaNameText.Draw(GameManager.SpriteBatch);
            }
            Render.EndSpriteBatch(GameManager.SpriteBatch);

            if (isMenuPage)
            {
                Render.BeginVulpineEffect();
                RenderFadedScreen(screenWidth);
                Render.EndVulpineEffect();
            }

            Render.TextureEnabled = true;
        }

        public static bool IsCinemaClosed
        {
            get
            {
                // Fully closed means the state is Close and the bar animation has reached exactly
                // 0.
                return CinemaState == CinemaState.Close && CinemaPercent == 0;
            }
        }

        public static bool IsCinemaOpen
        {
            get
            {
                // Fully open means the state is Open and the bar animation has reached exactly 1.
                // Dialogue only advances in this state.
                return CinemaState == CinemaState.Open && CinemaPercent == 1;
            }
        }

        public static bool IsCinemaPlaying
        {
            get
            {
                // Counts as playing while the state is Open and a cinema is set, even while the
                // bars are still opening. Bars opened by an action event alone do not count.
                return CinemaState == CinemaState.Open && currentCinema != null;
            }
        }

        public static bool IsTextQueued
        {
            get
            {
                return queuedStrings.Count > 0;
            }
        }

        public static bool IsNextLineReady
        {
            get
            {
                return isNextLineReady;
            }
        }

        public static bool InNeverEndingPoint
        {
            get
            {
                return inNeverEndingPoint;
            }
        }

        /// <summary>
        /// Like SetFade, this only records the target. UpdateCinema animates CinemaPercent toward
        /// it.
        /// </summary>
        public static void SetCinemaBars(CinemaState state, CinemaSpeed speed)
        {
            CinemaState = state;
            CinemaSpeed = speed;
        }

        /// <summary>
        /// Animates the bars, then while they are fully open runs the dialogue. It reveals text,
        /// plays talk sounds, keeps the cast posed, waits for an optional fade and advances lines
        /// on A or auto-continue. Last, it points the cinematic camera at the cast while a cinema
        /// plays.
        /// </summary>
        private static void UpdateCinema()
        {
            if (!IsCinemaClosed && !IsCinemaOpen)
            {
                // Bar step per unit of Delta: Normal 0.02 (50 units), Fast 0.08, Slow 0.005, and
                // Instant 1.
                float change = 0.02f;
                switch (CinemaSpeed)
                {
                    case CinemaSpeed.Fast:
                        change *= 4.0f;
                        break;

                    case CinemaSpeed.Instant:
                        change = 1;
                        break;

                    case CinemaSpeed.Slow:
                        change *= 0.25f;
                        break;

                    default:
                        break;
                }


                CinemaPercent += ((CinemaState == CinemaState.Open) ? change : -change) * GameManager.Delta;
                CinemaPercent = MathHelper.Clamp(CinemaPercent, 0, 1);
            }

            if (IsCinemaOpen)
            {
                bool isCastInPosition;
                // Total characters on the current page. Reading has ended once textReadIndex
                // reaches it, which is at once for an empty page.
                int textSize = 0;
                foreach (var text in textBoxText)
                {
                    if (text.String != null)
                        textSize += text.String.Length;
                }

                bool readingEnded = textReadIndex >= textSize;
                UpdateCast(readingEnded, out isCastInPosition);

                if (!readingEnded)
                {
                    // Reveals half a character per update, without scaling by Delta. Pressing A
                    // once the cast is in place jumps to the full page.
                    textReadIndex += 0.5f;
                    if (isCastInPosition && GameManager.MainGameController.A.Pressed)
                    {
                        textReadIndex = textSize;
                    }
                    // At most one talk sound every 50 ms. The speaker's colour also refreshes here
                    // for the name plate, and silent lines update the colour without sound.
                    if (Data.ElapsedTime(talkTimeStamp) > 50)
                    {
                        Character speaker = GetSpeaker();
                        if (speaker != null)
                        {
                            speakerColor = speaker.Color1;
                            if (!currentCinema.Lines[cinemaLineNumber].IsSilent)
                                GameSound.PlaySound("Talk", speaker.Position);
                        }
                        talkTimeStamp = Data.GetTime();
                    }
                }
                else if (currentCinema != null)
                {
                    // A faded line first fades the screen out slowly and holds the dialogue, by
                    // treating the cast as not in position, until IsFadedOut.
                    if (currentCinema.Lines[cinemaLineNumber].IsFaded && !IsFadedOut)
                    {
                        isCastInPosition = false;
                        SetFade(FadeState.FadeOut, FadeSpeed.VerySlow);
                    }

                    if (isCastInPosition)
                    {
                        // Once the page is read and the cast is in place, the line advances by
                        // itself for auto-continue lines, and otherwise on A.
                        if (currentCinema.Lines[cinemaLineNumber].IsAutoContinue || GameManager.MainGameController.A.Pressed)
                        {
                            NextCinemaLine();
                        }
                    }
                }
                isNextLineReady = readingEnded && isCastInPosition;
            }

            if (IsCinemaPlaying)
            {
                GameCamera.UpdateCinematicCam(actors);
            }
        }

        /// <summary>
        /// Returns the cast member who speaks the current line, or null when there is no cinema or
        /// the SpeakerID is negative.
        /// </summary>
        private static Character GetSpeaker()
        {
            if (currentCinema == null)
                return null;
            CinemaLine line = currentCinema.Lines[cinemaLineNumber];
            if (line.SpeakerID < 0)
                return null;
            return actors[line.SpeakerID];
        }

        /// <summary>
        /// Greedy word wrap. It takes words, each with its trailing space, from the front of line
        /// while the running width stays below maxWidth. Consumed words are removed from line and
        /// width is increased, so the caller can loop until line is empty. A word is cut at the
        /// next space, and the last word runs to the end of the string.
        /// </summary>
        private static string ConfigureLine(ref string line, ref float width, float maxWidth)
        {
            string currentResult = "";
            while (line.Length > 0)
            {
                int nextWordEnd = line.IndexOf(" ") + 1;
                if (nextWordEnd <= 0)
                    nextWordEnd = line.Length;
                string word = line.Substring(0, nextWordEnd);

                float wordWidth = TextFont.CinemaFont.MeasureString(word).X * StringScale;
                if (width + wordWidth >= maxWidth)
                    break;
                else
                {
                    currentResult += word;
                    width += wordWidth;
                    line = line.Remove(0, nextWordEnd);
                }
            }
            return currentResult;
        }

        /// <summary>
        /// Fixed talk box centred on the screen, running from 450 left of the centre to 450 right
        /// of it.
        /// </summary>
        private static Cube GetTalkBox(float screenWidth)
        {
            float half = screenWidth/2;
            float talkWidth = 450;
            return new Cube(half - talkWidth, half + talkWidth, 140, 40);
        }

        /// <summary>
        /// Text area inside the talk box: shrunk by 50 and 5 and moved 10 down. Rows and the
        /// speaker name are placed from it.
        /// </summary>
        private static Cube GetTalkTextBox()
        {
            Cube cinemaTalkSize = GetTalkBox(GameManager.GetScreenWidth());
            cinemaTalkSize.Expand(-50, -5, 0);
            cinemaTalkSize.Y -= 10;
            return cinemaTalkSize;
        }

        /// <summary>
        /// Disabling the cast drops any queued action commands so characters stay still for the
        /// cinema. Enabling it clears the expression overrides, animation locks and talking flags
        /// that cinema lines set, and cancels a pending A press.
        /// </summary>
        private static void SetActorDisability(bool disable)
        {
            foreach (var character in actors)
            {
                if (character != null)
                {
                    character.IsDisabled = disable;
                    if (!disable)
                    {
                        character.AnimationManager.OverrideExpression = null;
                        character.AnimationManager.IsAnimationLocked = false;
                        character.AnimationManager.IsTalking = false;
                        character.Control.A.Cancel = true;
                    }

                    if (disable)
                    {
                        character.AutomationManager.ActionCommand = null;
                    }
                }
            }
        }

        /// <summary>
        /// Starts a cinema: takes control of the cast, plays the first line and opens the cinema bars.
        /// </summary>
        public static void StartCinema(Cinema cinema, Scene scene)
        {
            // A cinema with no lines is ignored. A cinema already playing is fully ended first,
            // releasing its cast, before the new one takes over.
            if (cinema.Lines.Count == 0)
                return;
            if (IsCinemaPlaying)
                EndCinema(false);
            actors.Clear();
            cinemaLineNumber = 0;
            currentCinema = cinema;
            // The cast must be set before PlayLine, because SetCast indexes actors by the line's
            // character IDs.
            actors = cinema.GetCast(scene.Characters);
            SetActorDisability(true);
            PlayLine(cinema.Lines[cinemaLineNumber]);
            SetCinemaBars(CinemaState.Open, CinemaSpeed.Normal);
        }
        
        /// <summary>
        /// Remove links to the cinema and stops the cinema function.
        /// </summary>
        public static void EndCinema(bool neverEnding)
        {
            // Text is always cleared. A never-ending stop returns right after this, so the cast
            // stays disabled, the cinema stays current and the bars stay open.
            textBoxText.Clear();
            cinemaNameText = null;

            if (neverEnding)
            {
                inNeverEndingPoint = true;
                return;
            }

            SetActorDisability(false);
            actors.Clear();
            currentCinema = null;
            inNeverEndingPoint = false;

            SetCinemaBars(CinemaState.Close, CinemaSpeed.Normal);
        }

        /// <summary>
        /// Called when the player or auto-continue asks for more. The next page of the current line
        /// is shown first, if any. After the last line the cinema ends, as never-ending if the
        /// cinema is flagged so.
        /// </summary>
        private static void NextCinemaLine()
        {
            if (currentCinema == null)
                return;
            if (IsTextQueued)
            {
                ContinueCurrentLine(GetTalkTextBox());
                return;
            }

            if (cinemaLineNumber + 1 >= currentCinema.Lines.Count)
            {
                EndCinema(currentCinema.IsNeverEnding);
                return;
            }

            cinemaLineNumber++;
            PlayLine(currentCinema.Lines[cinemaLineNumber]);
        }

        /// <summary>
        /// Fills the page from queuedStrings, stacking rows downward from box.Top by each row's
        /// measured height. It stops at the first row whose Y would fall below box.Bottom and
        /// leaves that row and the rest queued for the next page. textReadIndex restarts so the new
        /// page is revealed from its first character.
        /// </summary>
        private static void ContinueCurrentLine(Cube box)
        {
            textBoxText.Clear();
            textReadIndex = 0;

            int index = 0, row = 0;
            while (index < queuedStrings.Count)
            {
                float rowHeight = TextFont.CinemaFont.MeasureString(queuedStrings[index]).Y * StringScale;
                float rowY = box.Top - (row + 1) * rowHeight;
                if (rowY < box.Bottom)
                    return;
                textBoxText.Add(new Text(TextFont.CinemaFont, queuedStrings[index], new Vector2(box.X, rowY), ColorSet.Normal));
                queuedStrings.RemoveAt(index);
                row++;
            }
        }

        /// <summary>
        /// Issues the line's stage directions to cast members whose IDs are in range. Each gets a
        /// facing direction and either a destination (walking or not) or no movement, and any
        /// action command is cleared.
        /// </summary>
        private static void SetCast(CinemaLine line)
        {
            foreach (var castEvent in line.Events)
            {
                int characterID = castEvent.CharacterID;
                if (characterID >= 0 && characterID < actors.Count)
                {
                    actors[characterID].AutomationManager.TargetDirection = castEvent.TargetDirection;
                    if (castEvent.TargetDestination.HasValue)
                        actors[characterID].AutomationManager.SetCommandDestination(castEvent.TargetDestination.Value, castEvent.IsWalking);
                    else
                        actors[characterID].AutomationManager.MovementCommand = null;
                    actors[characterID].AutomationManager.ActionCommand = null;
                }
            }
        }

        /// <summary>
        /// Applied every update while the bars are open. It locks each directed actor into the
        /// line's pose and face, marks the speaker as talking while text is still revealing, and
        /// reports whether every cast member has settled. With no cinema it reports false.
        /// </summary>
        private static void UpdateCast(bool readingEnded, out bool isCastInPosition)
        {
            if (currentCinema == null)
            {
                isCastInPosition = false;
                return;
            }

            foreach (var @event in currentCinema.Lines[cinemaLineNumber].Events)
            {
                int characterID = @event.CharacterID;
                if (characterID >= 0 && characterID < actors.Count)
                {
                    // Characters in the air, or not in normal mode or state, are left unlocked, so
                    // a pose is not forced over their current motion.
                    bool stopPose = true;
                    if (actors[characterID].InAir || actors[characterID].Mode != CharacterMode.Normal ||
                        actors[characterID].State != CharacterState.Normal)
                        stopPose = false;

                    // Repeat poses and the Null, Hurt, ActEnd and Push poses may keep playing.
                    // Every other pose gets FrozenEnd, so it holds its last frame.
                    bool allowFrozen = false;
                    if (@event.IsRepeatPose)
                        allowFrozen = true;
                    switch (@event.Pose)
                    {
                        case CinemaPose.Null:
                            allowFrozen = true;
                            break;
                        case CinemaPose.Hurt:
                            allowFrozen = true;
                            break;
                        case CinemaPose.ActEnd:
                            allowFrozen = true;
                            break;
                        case CinemaPose.Push:
                            allowFrozen = true;
                            break;
                    }

                    if (@event.Pose == CinemaPose.Null || !stopPose)
                        actors[characterID].AnimationManager.IsAnimationLocked = false;
                    else
                        actors[characterID].AnimationManager.SetLockAnimation(Main.PoseAnimations[@event.Pose]);
                    if (!allowFrozen)
                        actors[characterID].AnimationManager.FrozenEnd = true;
                    actors[characterID].AnimationManager.OverrideExpression = @event.Face == FacialExpression.Null?null:Main.FacialExpressions[@event.Face];
                }
            }


            for (int i = 0; i < actors.Count; i++)
            {
                if (actors[i] != null)
                {
                    bool isTalking = !currentCinema.Lines[cinemaLineNumber].IsSilent && i == currentCinema.Lines[cinemaLineNumber].SpeakerID;
                    actors[i].AnimationManager.IsTalking = isTalking && !readingEnded;
                }
            }

            // Not in position while any actor is still walking to a destination with no
            // orientation target, or is acting in an event. This holds back both the A skip and
            // line advance.
            isCastInPosition = true;

            foreach (var character in actors)
            {
                if ((character.AutomationManager.IsMovingTowardsDestination && !character.AutomationManager.HasOrientationTarget) || 
                    character.EventManager.IsActingInEvent)
                {
                    isCastInPosition = false;
                    break;
                }
            }
        }

        /// <summary>
        /// Sets up a new line. It joins the sentences, wraps the result into rows that fit the text
        /// area, fills the first page, places the speaker name and gives the cast its directions.
        /// </summary>
        private static void PlayLine(CinemaLine line)
        {
            queuedStrings.Clear();
            cinemaNameText = null;
            string text = "";
            // Sentences longer than one character get a trailing space. For example, "Hi." and "!"
            // join as "Hi. !".
            foreach (var sentence in line.Sentences)
            {
                text += sentence;
                if (sentence.Length > 1)
                    text += " ";
            }

            Cube box = GetTalkTextBox();

            // Width restarts at 0 for each row, so every call to ConfigureLine produces one row no
            // wider than the box.
            float width = 0;
            while (text.Length > 0)
            {
                queuedStrings.Add(ConfigureLine(ref text, ref width, box.Width));
                width = 0;
            }

            ContinueCurrentLine(box);
            if (line.SpeakerName != null)
            {
                cinemaNameText = new Text(TextFont.FelixFont, line.SpeakerName, new Vector2(box.Left + 20, box.Top + 5), ColorSet.Normal);
            }

            SetCast(line);

            if (line.IsHaggardEvent)
                GameEvents.StartHaggardAct(GameManager.Player.Scene, GameManager.Player.Scene.GetCharacter("Felix"), GameManager.Player.Scene.GetCharacter("Haggard"));
        }

        public static void HardcodedTutorialPresentation()
        {
            if (currentCinema == Script.IntroCinema)
            {
                if (cinemaLineNumber < 2)
                    GamePresentation.SetFade(FadeState.FadeOut, FadeSpeed.Instant);
                else
                    GamePresentation.SetFade(FadeState.FadeIn, FadeSpeed.Slow);
            }
        }

        /// <summary>
        /// Text of the info band. DrawPresentation shows it centred in a dark 50-high band while it
        /// is non-null, the bars are closed and the game is not paused.
        /// </summary>
        private static string infoString = null;
        public static void UpdateInfoBand(string label)
        {
            infoString = label;
        }

        public static void ClearInfoBand()
        {
            infoString = null;
        }
    }
}
