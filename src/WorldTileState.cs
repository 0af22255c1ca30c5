/// <summary>
/// Visibility of a world tile
/// </summary>
public enum WorldTileState
{
	/// <summary>
	/// Hidden is the zero value, so tiles start hidden by default.
	/// </summary>
	Hidden,
	Shrouded,
	Visible
}
