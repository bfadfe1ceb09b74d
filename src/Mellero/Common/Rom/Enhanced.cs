namespace Mellero.Common.Rom
{
	/// <summary>
	/// Enhancement categories of NItem.Enhance.
	/// </summary>
	public enum EnhancedCategoryType
	{
		basic,
		weapon,
		expendable,
		change,
	}

	/// <summary>
	/// Positions in NItem.GetCanEnhancedBaseParamList.
	/// </summary>
	public enum EnhancedBaseParamType
	{
		consumption,
		useWeapon,
		useEquip,
		equipPos,
		level,
		price,
		range,
	}

	/// <summary>
	/// Positions in NItem.GetCanEnhancedWeaponParamList.
	/// </summary>
	public enum EnhancedWeaponParamType
	{
		attackAttrDamage,
	}

	/// <summary>
	/// Positions in NItem.GetCanEnhancedExpendableParamList.
	/// </summary>
	public enum EnhancedExpendableParamType
	{
		hitpoint,
		hitpointPercent,
		magicpoint,
		magicpointPercent,
	}

	/// <summary>
	/// Positions in NItem.GetCanEnhancedChangeParamList.
	/// </summary>
	public enum EnhancedChangeType
	{
		maxHitpoint,
		maxMagicpoint,
		attack,
		defense,
		magic,
		speed,
		evasion,
		dexterity,
	}

	/// <summary>
	/// How NItem.AdvancedEnhance combines a value with the one already set.
	/// </summary>
	public enum EnhancedSameParamOperation
	{
		add,
		overwrite,
	}
}
