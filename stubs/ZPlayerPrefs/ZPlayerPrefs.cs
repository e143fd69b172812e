// Stands in for ZPlayerPrefs, an encrypted wrapper over PlayerPrefs: the game only sets its password and salt, and never reads through it.
public static class ZPlayerPrefs
{
	public static void Initialize(string password, string salt) { }
}
