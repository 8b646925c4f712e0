/*
 * Runs one frame of in-game rules. UpdateGameLogic refreshes the scene, effects, sky, camera,
 * status panel and session rules in that order, then hands off to UpdateGameState. UpdateGameState
 * may open the pause menu and return early. Otherwise it marks characters dead when they fall far
 * below the level or land while dying, and it queues a ring-out return ticket for survivors that
 * can be put back. It then advances every character's event tickets; UpdateRingOutEvent moves a
 * fallen character back halfway through its ticket and re-enables it at the end.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Vulpine;
using Vulpine.Graphics;
using Vulpine.Character;
using Vulpine.Entity;
using Vulpine.Level;

namespace MelveTro
{
    public static class GameLogic
    {
        /// <summary>
        /// Hit points removed for each fall below the level bound; a character left with 0 or less
        /// is not returned and is marked dead.
        /// </summary>
        public static int FallDamage = 15;

        #region UpdateGame

        /// <summary>
        /// Delta reaches only the effects update. limited is true while online (see
        /// GameManager.UpdateGame), which skips the pause check in UpdateGameState entirely.
        /// </summary>
        public static void UpdateGameLogic(float Delta, bool limited)
        {
            GameScene.UpdateScene(GameManager.Player.Scene);
            GameObjects.UpdateEffects(Delta);
            GameDraw.UpdateSky();
            GameCamera.UpdateCamera();
            GameInterface.UpdateStatusPanel();
            UpdateRules();

            UpdateGameState(GameManager.Player.Scene, !limited, limited);
        }

        /// <summary>
        /// The cutoff sits 1000 units under the level's bottom bound. For example, with levelBottom
        /// -200 the cutoff is -1200, so -1200 is still in and -1201 is out.
        /// </summary>
        public static bool IsOutOfRing(float characterY, float levelBottom)
        {
            return characterY < levelBottom - 1000f;            
        }

        #endregion

        #region GameState

        #region UpdateGameState

        public static void UpdateGameState(Scene scene, bool pauseEnabled, bool limited)
        {
            if (!limited)
            {
                // Pausing needs the guide overlay or a Start press, and it is refused during a
                // cinema, an action event or outside mid-session. Outside Battle mode, a dying
                // player also cannot pause. Returning skips death and event processing for this
                // frame.
                if (pauseEnabled && (Guide.IsVisible || GameManager.MainGameController.Start.Pressed) &&
                    !GamePresentation.IsCinemaPlaying && 
                    !GameManager.Player.Character.EventManager.IsInActionEvent && 
                    GameSession.State == SessionState.MidSession &&
                    (GameSession.Mode == GameMode.Battle || !GameManager.Player.Character.IsDying))
                {
                    GameMenu.StartMenu(MenuType.PauseMenu, FadeSpeed.Normal);
                    return;
                }
            }

            //Update Each Characters Death
            foreach (Character character in scene.Characters)
            {
                if (!character.IsDead)
                {
                    bool isOutOfRing = IsOutOfRing(character.Position.Y, scene.Level.Bound.Y);

                    bool isDead = false;

                    // The ticket check keeps a character that is still below the bound during its
                    // return from taking fall damage again on every frame.
                    if (isOutOfRing &&
                        character.GetEventTicket(( int)EntityEventType.RingOutReturn) == null)
                    {
                        GameMechanics.SubtractHP(character, SubtractionType.Death, FallDamage);

                        // A character is returned only if it survived, has a known last standing
                        // position and is either the main player or in Battle mode; every other
                        // character that fell out is killed.
                        if (character.Status.Hp > 0 &&
                            (character == GameManager.Player.Character || GameSession.Mode == GameMode.Battle) &&
                            character.CollidePack.GetLastStandingPosition().HasValue)
                        {
                            character.EventTickets.Add(new EntityEventTicket(Data.GetTime(), 1000, (int)EntityEventType.RingOutReturn));
                        }
                        else
                        {
                            isDead = true;
                        }
                    }
                    
                    // A dying character dies when it lands: it is on the ground while still moving
                    // downward.
                    if (character.IsDying && character.OnGround && character.Velocity.Y < 0)
                    {
                        isDead = true;
                    }
                    
                    if (isDead)
                    {
                        character.IsDead = true;
                        GameSound.PlaySound("Knockout", character.Position);

                        // Only the main player's log records an out-of-bounds death.
                        if (isOutOfRing && character == GameManager.Player.Character)
                        {
                            character.Log.DeathType = DeathType.FellOutOfBounds;
                        }
                    }
                }
            }

            //Update Events
            foreach( Character character in scene.Characters)
            {
                // An index loop is used because completed tickets are removed mid-iteration; i--
                // stops RemoveAt's shift from skipping the next ticket.
                for (int i = 0; i < character.EventTickets.Count; i++)
                {
                    EntityEventTicket ticket = character.EventTickets[i];
                    EntityEventType entEvent = (EntityEventType)ticket.Type;

                    switch (entEvent) 
                    {
                        case EntityEventType.RingOutReturn:
                            UpdateRingOutEvent(character, ticket);                            
                            break;                                           
                    }

                    if (ticket.IsComplete)
                    {
                        character.EventTickets.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

        private static void UpdateRingOutEvent(Character ent, EntityEventTicket ticket)
        {
            Vector3? lastPos = ent.CollidePack.GetLastStandingPosition();

            // Without a standing position the ticket ends at once and the character stays where it
            // fell.
            if (!lastPos.HasValue)
            {
                ticket.IsComplete = true;
                return;
            }

            int totalTime = ticket.EndTimeStamp - ticket.StartTimeStamp;
            int currentTime = Data.ElapsedTime(ticket.StartTimeStamp);

            // For the second half of the ticket span, the character is held disabled at its last
            // standing position, with motion, roll and collision reset every frame, while
            // MasterAlpha climbs toward 1. For example, with a span of 1000 at 750 elapsed, the
            // alpha is Data.Percentage(250, 500), capped at 1.
            if (currentTime > totalTime / 2)
            {
                ent.IsDisabled = true;
                ent.Position = lastPos.Value;
                ent.Velocity = Vector3.Zero;
                ent.Roll = 0;
                ent.ResetState();
                ent.CollidePack.IsPlaced = false;
                ent.CollidePack.Reset();
                ent.IsFainted = false;
                ent.MasterAlpha = Math.Min(Data.Percentage(currentTime - totalTime / 2, totalTime / 2), 1);
            }
            // Past the full span the character is enabled again, and the ticket is flagged so
            // UpdateGameState removes it.
            if (currentTime > totalTime)
            {
                ent.IsDisabled = false;
                ticket.IsComplete = true;
            }
        }

        #endregion

        #region GameStart

        private static void UpdateRules()
        {
            GameSession.Update();
        }
        #endregion

        #endregion        
    }
}
