// Stands in for ZPlayerPrefs, an encrypted wrapper over PlayerPrefs: the game only sets its password and salt.
public static class ZPlayerPrefs
{
	static string _password, _salt;

	public static void Initialize(string password, string salt)
	{
		_password = password;
		_salt = salt;
	}
}
