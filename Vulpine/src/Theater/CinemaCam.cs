/*
 * Three camera choices, numbered in order: Cast (0), Speaker (1) and ActiveEntities (2).
 */
namespace Vulpine.Theater
{
	public enum CinemaCam
	{
		Cast,
		Speaker,
		ActiveEntities
	}
}
