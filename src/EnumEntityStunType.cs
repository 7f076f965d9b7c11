/// <summary>
/// Stun kinds that are passed to BeginStun; None has the value 0.
/// </summary>
public enum EnumEntityStunType
{
	None,
	Prone,
	Kneel
}
