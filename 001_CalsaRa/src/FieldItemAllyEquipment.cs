/// <summary>
/// Three sealed field items, each tied to tap input, one ally group type and its own item sound.
/// Each draws a new group from the matching factory on the game manager's equipment factory.
/// Placement is allowed only while that factory's in-use count stays below the item's configured
/// maximum. Using an item runs the base use handling first and then plays its sound.
/// </summary>
public sealed class FieldItemNuclearStation : FieldItem
{
	public FieldItemNuclearStation() : base( Equipment.EInputType.Tap, FieldItem.EFieldItemType.NuclearStation )
	{

	}

	#region FieldItem

	protected override IAllyGroup	GetGroupFactoryElement()
	{
		// A new nuclear station group comes from that group type's factory on the game manager.
		return JalbeVio.MonoBehaviourPersistantSingleton<GameManager>.Instance.EquipmentFact.GetFactoryOfType<AllyGroupNuclearStation>().GetElement();
	}

	protected override bool	CanAddNewInstance()
	{
		// The comparison is strict: with MaxCount 3 and three stations in use, 3 < 3 is false, so
		// a fourth is refused. A MaxCount of 0 blocks placement entirely.
		return JalbeVio.MonoBehaviourPersistantSingleton<GameManager>.Instance.EquipmentFact.GetFactoryOfType<AllyGroupNuclearStation>().UsedElementsCount < ItemDatas.MaxCount;
	}

	public override void	OnUseEquipment()
	{
		// The base use handling runs before the sound is played.
		base.OnUseEquipment();
		JalbeVio.MonoBehaviourPersistantSingleton<GameManager>.Instance.SoundConfig.PlaySound( SoundConfig.EItemSound.NuclearStation );
	}

	#endregion
}

//-------

public sealed class FieldItemPrism : FieldItem
{
	public FieldItemPrism() : base( Equipment.EInputType.Tap, FieldItem.EFieldItemType.Prism )
	{

	}

	#region FieldItem

	protected override IAllyGroup	GetGroupFactoryElement()
	{
		// This follows the nuclear station pattern but draws from the prism group factory.
		return JalbeVio.MonoBehaviourPersistantSingleton<GameManager>.Instance.EquipmentFact.GetFactoryOfType<AllyGroupPrism>().GetElement();
	}

	protected override bool	CanAddNewInstance()
	{
		// The limit counts only prism groups in use, independent of the other item types.
		return JalbeVio.MonoBehaviourPersistantSingleton<GameManager>.Instance.EquipmentFact.GetFactoryOfType<AllyGroupPrism>().UsedElementsCount < ItemDatas.MaxCount;
	}

	public override void	OnUseEquipment()
	{
		base.OnUseEquipment();
		JalbeVio.MonoBehaviourPersistantSingleton<GameManager>.Instance.SoundConfig.PlaySound( SoundConfig.EItemSound.Prism );
	}

	#endregion
}

//-------

public sealed class FieldItemTurret : FieldItem
{
	public FieldItemTurret() : base( Equipment.EInputType.Tap, FieldItem.EFieldItemType.Turret )
	{

	}

	#region FieldItem

	protected override IAllyGroup	GetGroupFactoryElement()
	{
		return JalbeVio.MonoBehaviourPersistantSingleton<GameManager>.Instance.EquipmentFact.GetFactoryOfType<AllyGroupTurret>().GetElement();
	}

	protected override bool	CanAddNewInstance()
	{
		// The turret limit is checked against the turret factory alone, as for the other items.
		return JalbeVio.MonoBehaviourPersistantSingleton<GameManager>.Instance.EquipmentFact.GetFactoryOfType<AllyGroupTurret>().UsedElementsCount < ItemDatas.MaxCount;
	}

	public override void	OnUseEquipment()
	{
		base.OnUseEquipment();
		// Each item plays its own sound entry from the shared sound configuration.
		JalbeVio.MonoBehaviourPersistantSingleton<GameManager>.Instance.SoundConfig.PlaySound( SoundConfig.EItemSound.Turret );
	}

	#endregion
}
