/// <summary>
/// The kind of match a scene holds (SceneInfo.matchType).
/// </summary>
public enum MatchType
{
	SinglePlayer,
	BombDelivery,
	TwoWayNukeTruck
}
