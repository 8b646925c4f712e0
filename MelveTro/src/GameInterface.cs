/*
 * Builds each player's on-screen status panel (health bar, spirit value and a centred name) along
 * the bottom of the screen, and each frame moves the panel's bars toward the character's current
 * status. LoadInterface fills player.StatusPanel and player.NameText, so it must have run for
 * every player in GameManager.Players before UpdateStatusPanel reads those panels. In a battle
 * with several local players, the panels are spread across the screen width and shrunk.
 */
using Vulpine;
using Vulpine.Character;
using Vulpine.Entity;
using Vulpine.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Color = Microsoft.Xna.Framework.Graphics.Color;

namespace MelveTro
{
    public static class GameInterface
    {
        public static ColorSet HealthPanelPlateColor = new ColorSet(Color.Gray, Color.LightGray);

        public static void LoadInterface(Player player)
        {
            const float LEFT_EDGE_PIXEL = 60F;
            const float TOP_EDGE_PIXEL = -20F;
            float edgePixel = LEFT_EDGE_PIXEL;

            Character character = player.Character;

            var healthBarColors = new ColorSet((byte)125, (byte)115, (byte)80, (byte)200, (byte)184, (byte)140);

            // Only a battle with more than one local player spreads the panels out and scales
            // them; otherwise the single panel sits at the left edge.
            bool hasSeveralLocalPlayers = GameSession.Mode == GameMode.Battle && GameManager.Players.Count > 1;

            if (hasSeveralLocalPlayers)
            {
                float defaultGapWidth = GameManager.GetScreenWidth() - LEFT_EDGE_PIXEL - LEFT_EDGE_PIXEL;
                edgePixel += (int)player.PlayerIndex * defaultGapWidth / 4;
            }

            var statusPanelColors = new StatusPanelColors(character.Color1,
                new ColorSet(Color.Gray, Color.LightGray),
                healthBarColors, 255);

            float plateHeight = 55;
            float subPlateScale = 1;

            if (hasSeveralLocalPlayers)
            {
                edgePixel += 7;
                // Plate height follows the screen width relative to 1280, so a 1920-wide screen
                // gives 55 * 1.5 = 82.5.
                plateHeight = 55 * (GameManager.GetScreenWidth() / 1280F);
                subPlateScale = 0.75F;
            }

            // The two vectors sum to x = edgePixel and y = -20 + 768 - plateHeight - 5, which is
            // 688 for the default plate height of 55.
            var statusPanelPosition = new Vector2(edgePixel - 5, TOP_EDGE_PIXEL + 768 - plateHeight + 0) + new Vector2(5, -5);

            player.StatusPanel = new StatusPanel(statusPanelPosition, plateHeight, subPlateScale, "Health", 100, statusPanelColors);

            player.NameText = new Text(TextFont.FelixFont, character.Name, 0.85F, ColorSet.Normal);
            // Centres the name on the name plate, then lifts it by 5% of the text height.
            player.NameText.Position = new Vector2(
                player.StatusPanel.NamePlate.Center.X - player.NameText.Size.X / 2,
                player.StatusPanel.NamePlate.Center.Y - player.NameText.Height / 2 - player.NameText.Height * 0.05F);

            var barPanel = player.StatusPanel.HealthPanel;
            // Sets the bar's own colours after the panel is built, and copies Color1 into Color2
            // so both bar colours match.
            barPanel.Bar.Color1 = new ColorSet((byte)72, (byte)60, (byte)21, (byte)179, (byte)145, (byte)41);
            barPanel.Bar.Color2 = barPanel.Bar.Color1;
        }

        public static void UpdateStatusPanel()
        {
            foreach (var player in GameManager.Players)
            {
                var status = player.Character.Status;
                // w is the plate width less 4; each bar's target is w scaled by a ratio of the
                // character's status.
                float w = player.StatusPanel.HealthPanel.Plate.Width - 4;
                // The target is w * Hp / Health, and the step passed to Data.Target is 1% of w.
                // For example, with w = 196 and 50 of 100 Hp, the target is 98 and the step is
                // 1.96.
                player.StatusPanel.HealthPanel.Bar.Width = Data.Target(player.StatusPanel.HealthPanel.Bar.Width, w * (status.Hp / status.Health), w * 0.01F);
                // The back bar uses RecoveryHp in place of Hp, with the same step.
                player.StatusPanel.HealthPanel.BackBar.Width = Data.Target(player.StatusPanel.HealthPanel.BackBar.Width, w * (status.RecoveryHp / status.Health), w * 0.01F);

                player.StatusPanel.SpiritValue = 
                    Data.Target(player.StatusPanel.SpiritValue, status.Sp, 1.5F);
                // The maximum is assigned directly, without the stepping used for SpiritValue.
                player.StatusPanel.MaxSpiritValue = status.RecoverySp;
            }
        }
    }
}
