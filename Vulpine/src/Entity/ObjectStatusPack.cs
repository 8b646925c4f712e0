/*
 * Serializable value pair of Power and Weight floats, copied whole on assignment.
 */
namespace Vulpine.Entity
{
    [System.Serializable]
    public struct ObjectStatusPack
    {
        public float Power;
        public float Weight;
    }
}
