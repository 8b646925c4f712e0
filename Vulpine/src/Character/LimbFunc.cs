namespace Vulpine.Character
{
	//Limb function for defining limb ID.
	public enum LimbFunc
	{
		/// <summary>
		/// Values follow declaration order, so inserting a limb renumbers every later one, Custom
		/// included.
		/// </summary>
		Head,
		Body,
		Bicep,
		Wrist,
		Hand,
		Pinky,
		PinkyTip,
		RingFinger,
		RingFingerTip,
		MiddleFinger,
		MiddleFingerTip,
		IndexFinger,
		IndexFingerTip,
		Thumb,
		ThumbTip,
		Thigh,
		Calf,
		Foot,
		FootTip,
		Tail,
		TailTip,
		Ear,
		Custom,
		WeaponBasic,
		RightArmPosition,
		LeftArmPosition,
		ArmsLength,
		ArmsCollapse,
		/// <summary>
		/// Shares value 0 with Head: attachments keep an AttachFunc in Function, whose None is 0.
		/// </summary>
		None = 0
	}
}
