/*
 * Holds a screen rectangle with two color sets; the constructor only stores the position, size and
 * both colors it is given.
 */
using Vulpine.Graphics;
using Microsoft.Xna.Framework;

namespace Vulpine
{
	public class InterfaceBar : InterfaceBase
	{
		public ColorSet Color1;
		public ColorSet Color2;

		public InterfaceBar(Vector2 pos, Vector2 size, ColorSet color1, ColorSet color2)
		{
			Position = pos;
			Size = size;
			Color1 = color1;
			Color2 = color2;
		}
	}
}
