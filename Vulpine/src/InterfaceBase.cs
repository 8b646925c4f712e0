/*
 * Keeps a screen rectangle as a position plus a size; the edge properties read a side or move it
 * by resizing, and Scale grows or shrinks the rectangle about its center.
 */
using Microsoft.Xna.Framework;

namespace Vulpine
{
	public class InterfaceBase
	{
		public Vector2 Position;
		public Vector2 Size;

		public float
			Width
		{
			get { return Size.X; }
			set { Size.X = value; }
		}

		public float
			Height
		{
			get { return Size.Y; }
			set { Size.Y = value; }
		}

		public float
			X
		{
			get { return Position.X; }
			set { Position.X = value; }
		}

		public float
			Y
		{
			get { return Position.Y; }
			set { Position.Y = value; }
		}

		public float
			Right
		{
			get { return Position.X + Width; }
			set { Width = value - Position.X; }
		}

		public float
			Left
		{
			get { return Position.X; }
			set
			{
				// Width must change before Position.X, since it uses the old X, so the right edge
				// stays put: X=10, Width=50, Left=20 gives Width 40, Right still 60.
				Width -= value - Position.X;
				Position.X = value;
			}
		}

		public float
			Top
		{
			get { return Position.Y + Height; }
			set { Height = value - Position.Y; }
		}

		public Vector2
			Center
		{
			get { return Position + Size / 2; }
		}

		public bool
			IsVisible = true;

		public void Scale(float value)
		{
			Scale(value, value);
		}

		public void Scale(float x, float y)
		{
			Vector2
				oldSize = Size;
			Size *= new Vector2(x, y);
			// Shifting by half the size change keeps Center fixed: width 100 scaled by 0.5 moves X
			// right by 25.
			Position += (oldSize - Size) / 2;
		}
	}
}
