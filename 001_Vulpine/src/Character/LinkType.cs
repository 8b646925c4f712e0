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
		Attachment
	}
}
