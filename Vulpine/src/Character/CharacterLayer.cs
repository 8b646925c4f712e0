namespace Vulpine.Character
{
	//Character layers for defining character limb strata.
	public enum CharacterLayer
	{
		Back,
		BackArm,
		BackCoat,
		BackLeg,
		Body,
		Head,
		FrontLeg,
		FrontCoat,
		FrontArm,
		Front
	}

	//Character layer order for defining limb ordering
	//and special movement ordering.
	public enum CharacterLayerOrder
	{
		Standard,
		BackArmInFront,
		BackArmExtendedBack,
		BackArmInFrontOfBody,
		ArmsBehindBody,
		Normal = Standard
	}
}
