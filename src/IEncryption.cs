/// <summary>
/// Password-based string encryption; decryption reports success as a bool and returns the text
/// through out.
/// </summary>
public interface IEncryption
{
	string Encrypt(string plainText, string password);
	bool TryDecrypt(string cipherText, string password, out string plainText);
}
