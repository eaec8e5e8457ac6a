/// <summary>
/// Called with the index of the barter shop tab the player picked.
/// </summary>
public delegate void OnBarterTabSleceted(int index);
