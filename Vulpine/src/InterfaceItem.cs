/*
 * Drawable interface rectangle with a color set whose alpha is fixed at construction; the shorter
 * constructors chain to the full one, using zero size or full alpha 255.
 */
using System;
using Vulpine.Graphics;
using Microsoft.Xna.Framework;

namespace Vulpine
{
	public class InterfaceItem : InterfaceBase, ICloneable
	{
		public ColorSet Color;

		public byte
			Alpha
		{
			get { return Color.Alpha; }
		}

		public InterfaceItem(ColorSet color) : this(Vector2.Zero, color, 255)
		{
		}

		public InterfaceItem(ColorSet color, byte alpha) : this(Vector2.Zero, color, alpha)
		{
		}

		public InterfaceItem(Vector2 size, ColorSet color) : this(size, color, 255)
		{
		}

		public InterfaceItem(Vector2 size, ColorSet color, byte alpha)
		{
			Size = size;
			Color = color;

			// Overrides the given color set's alpha with the alpha argument.
			Color.Alpha = alpha;
		}

		public void Draw()
		{
			if (!IsVisible)
			{
				return;
			}

			Render.DrawInterface(this);
		}

		public object Clone()
		{
			return MemberwiseClone();
		}
	}
}
