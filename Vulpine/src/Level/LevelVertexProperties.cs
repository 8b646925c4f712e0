/*
 * Per-vertex flags. IsSelected is skipped by the content serializer, but IsCustomColored is kept.
 */
using System;
using Microsoft.Xna.Framework.Content;

namespace Vulpine.Level
{
	[Serializable()]
	public struct LevelVertexProperties
	{
		public bool IsCustomColored;

		[ContentSerializerIgnore]
		public bool IsSelected;
	}
}
