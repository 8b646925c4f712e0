namespace Vulpine.Character
{
	//Linking type. A "limb" defines a limb link whilst an 
	//"attachment" defines limb extensions.
	public enum LinkType
	{
		/// <summary>
		/// Limb is the default (0).
		/// </summary>
		Limb,
		Attachment,
		/// <summary>
		/// Names the callers use for bone limbs (value 0): they take angles, attack and are hit.
		/// </summary>
		Skeleton = Limb,
		Automatic = Limb,
		Simple = Limb
	}
}
