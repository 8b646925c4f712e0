using System;
using Vulpine.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Vulpine
{
	public class InterfaceButtonText
	{
		/// <summary>
		/// The image draw as a button
		/// </summary>
		public InterfaceItem Button;

		/// <summary>
		/// Button image text
		/// </summary>
		public Text ButtonText;

		/// <summary>
		/// Button information
		/// </summary>
		public Text ButtonInfo;

		/// <summary>
		/// Determine if this interface is visible
		/// </summary>
		public bool
			IsVisible = true;

		public InterfaceButtonText(Vector2 pos, Vector2 size, ColorSet color, string buttonStr, string infoStr)
		{
			Button = new InterfaceItem(size, color);
			Button.Position = pos;
			// Both labels start from the same font and color; only the button label gets a partly
			// transparent shadow.
			ButtonText = new Text(TextFont.FelixFont, buttonStr, ColorSet.Normal);
			ButtonInfo = new Text(TextFont.FelixFont, infoStr, ColorSet.Normal);
			ButtonText.Color.Shadow.A = 150;
			// Layout depends on Button's size and position, so it must run after Button is set up.
			RefreshDefaultLayout();
		}

		/// <summary>
		/// Reinitialize the default button layout
		/// </summary>
		public void RefreshDefaultLayout()
		{
			// Label height fills the button height unless the text is wide, in which case width
			// times 1.2 limits the scale; a 20x100 measure in a 40-high button gives 40/120.
			if (ButtonText.String != null)
			{
				Vector2
					measure = ButtonText.Font.MeasureString(ButtonText.String);
				ButtonText.Scale = Button.Size.Y / Math.Max(measure.Y, measure.X * 1.2f);
				ButtonText.Position = Button.Center - ButtonText.Size / 2;
			}

			if (ButtonInfo.String != null)
			{
				// The +1 avoids division by zero on an empty measure; the info text is 80% of
				// button height and starts 0.2 button widths past the button's right edge.
				ButtonInfo.Scale = Button.Size.Y / (ButtonInfo.Font.MeasureString(ButtonInfo.String).Y + 1) * 0.8f;
				ButtonInfo.X = Button.X + Button.Width * 1.2f;
				ButtonInfo.Y = Button.Center.Y - ButtonInfo.Height / 2;
			}
		}

		/// <summary>
		/// Scroll their positions by the specified amount
		/// </summary>
		/// <param name="x">The amount to scroll horizontally</param>
		/// <param name="y">The amount to scroll vertically</param>
		public void Translate(float x, float y)
		{
			// All three pieces move together so the layout computed by RefreshDefaultLayout is
			// kept.
			Vector2
				t = new Vector2(x, y);
			Button.Position += t;
			ButtonText.Position += t;
			ButtonInfo.Position += t;
		}

		public void DrawButton(TextureImage img)
		{
			if (IsVisible)
			{
				Render.DrawInterface(Button, img);
			}
		}

		public void DrawText(SpriteBatch batch)
		{
			if (!IsVisible)
			{
				return;
			}

			ButtonText.DrawShadowed(batch);
			ButtonInfo.DrawShadowed(batch);
		}

		/// <summary>
		/// Shallow copy: the clone shares the same Button and Text objects, so moving one moves the
		/// other.
		/// </summary>
		public object Clone()
		{
			return MemberwiseClone();
		}
	}
}
