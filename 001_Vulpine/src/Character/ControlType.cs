namespace Vulpine.Character
{
    /// <summary>
    /// Controll type for determining how the character is operated.
    /// </summary>
    public enum ControlType
    {
        Human,
        Netural,
        Enemy
    }
}
