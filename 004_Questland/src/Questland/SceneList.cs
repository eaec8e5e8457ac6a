namespace Questland
{
	/// <summary>
	/// The scenes of the build by their index: the splash opens the preloader, whose loading screen
	/// opens the start scene.
	/// </summary>
	public enum SceneList
	{
		Splash = 0,
		Preloader = 1,
		Start = 2
	}
}
