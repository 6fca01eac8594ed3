/*
 * Serializable death-sequence settings. ActionPlayer picks one by matching name against the
 * finished action's deathMethod.
 */
namespace Metro2.Player
{
	[System.Serializable]
	public class PlayerDeathMethod
	{
		public string name;
		public float time;
		public string screenFadeType;
	}
}
