/*
 * Builds the layout of a player status panel: a button square with a stat number, a translucent
 * plate over it, a dark name strip above, and a health bar to its right. StatusPanelColors bundles
 * the colour sets that the panel hands to its parts, and StatusBarPanel stacks a plate with two
 * bars inset inside it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Vulpine;
using Vulpine.Character;
namespace MelveTro
{
    public class StatusPanelColors
    {
        public ColorSet Plate;
        public ColorSet Button;
        public ColorSet ButtonPlate;
        public ColorSet Bar;

        public StatusPanelColors(ColorSet button, ColorSet plate, ColorSet buttonPlate, byte plateAlpha)
        {
            Plate = plate;
            Button = button;
            // The bar reuses the button colour.
            Bar = button;
            ButtonPlate = buttonPlate;
            // The alpha is applied to the ButtonPlate set that was passed in.
            ButtonPlate.Alpha = plateAlpha;
        }
    }
    public class StatusBarPanel
    {
        public InterfaceItem Plate;
        public InterfaceBar Bar;
        public InterfaceBar BackBar;
        public StatusBarPanel(Vector2 pos, Vector2 size, ColorSet plateColor, ColorSet barColor, ColorSet backBarColor)
        {
            Plate = new InterfaceItem(plateColor);
            Plate.Size = size;
            Plate.Position = pos;

            // Both bars sit 2 px inside the plate on every side, so their size is the plate's size
            // less 4, and they share the same rectangle.
            Bar = new InterfaceBar(Plate.Position + Vector2.One * 2, Plate.Size - Vector2.One * 4, barColor, barColor);
            BackBar = new InterfaceBar(Plate.Position + Vector2.One * 2, Plate.Size - Vector2.One * 4, backBarColor, backBarColor);
            
        }
    }
    public class StatusPanel
    {
        public bool IsVisible = true;
        public InterfaceItem Button;
        public InterfaceItem ButtonPlate;
        public InterfaceItem NamePlate;
        public StatusBarPanel HealthPanel;
        public StatusBarPanel SpiritPanel;
        public Text CurrentStat;

        public float SpiritValue;
        public float MaxSpiritValue;

        public StatusPanel(Vector2 buttonPos, float size, float barSizeMod, string label,
            int stat, StatusPanelColors colors)
        {
            // The button is 5% wider than it is tall.
            Button = new InterfaceItem(new Vector2(size * 1.05f, size), colors.Button);
            Button.Position = buttonPos;

            CurrentStat = new Text(TextFont.NumberFont, stat.ToString(), ColorSet.Normal);
            // Centres the stat number on the button.
            CurrentStat.Position = Button.Center - CurrentStat.Size / 2;

            ButtonPlate = new InterfaceItem(Button.Size, colors.ButtonPlate);
            ButtonPlate.Position = Button.Position;

            // The bar is 4.5 button heights long times barSizeMod, and .3 of a button height tall.
            // For example, a height of 40 with a mod of 1 gives 180 × 12.
            Vector2 barSize = new Vector2(Button.Height  * .25f * 18 * barSizeMod, Button.Height  * .3f);
            // The bar starts 3 px inside the button's right edge, so the two overlap slightly.
            Vector2 barPos = new Vector2(Button.X + Button.Width - 3, Button.Center.Y - barSize.Y + Button.Height * .2f);
            // A black plate at alpha 127, about half opacity.
            NamePlate = new InterfaceItem(new ColorSet(Color.Black, Color.Black), 127);
            NamePlate.Size = new Vector2(ButtonPlate.Width * 1.1f, ButtonPlate.Height * .3f);
            // The name strip is 10% wider than the button plate, centred on it, and rises 5 px
            // above its top.
            NamePlate.Position = new Vector2(ButtonPlate.Center.X - NamePlate.Width / 2, ButtonPlate.Y - 5);


            


            // The back bar takes colors.Button, which StatusPanelColors also put into Bar, so both
            // bars are coloured alike.
            HealthPanel = new StatusBarPanel(barPos, barSize, colors.Plate, colors.Bar, colors.Button);
        }
    }
}
