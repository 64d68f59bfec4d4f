/// <summary>
/// How a note goes away: no animation, flying away or exploding.
/// </summary>
public enum NoteAnimationType
{
	None,
	FlyAway,
	Explode
}
