/*
 * Checks the game calls that run without a scene: text encryption, RSA request encryption and
 * hashing, URL-safe Base64, exception logging and the telco helper component. xUnit makes a new
 * instance for each test. The constructor points the game at that instance's own temporary data
 * folder and at a server address the tests expect no answer from. Dispose resets the engine and
 * deletes the folder. NewUtils builds the two components these calls rely on, the telco one first
 * with two entries.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Security;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Jobs 30-32: the public calls that run without a scene, and their error paths.</summary>
public class PublicCallsTests : IDisposable
{
	/// <summary>
	/// Unique for each instance, so no test reads files another test left behind.
	/// </summary>
	readonly string data = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

	public PublicCallsTests()
	{
		// Both variables are process-wide, which is why test parallelization is turned off for the
		// assembly; the reset and reload run only after both are set.
		Environment.SetEnvironmentVariable("GAME_DATA", data);
		Environment.SetEnvironmentVariable("GAME_SERVER", "http://127.0.0.1:9");
		Engine.Reset();
		PlayerPrefs.Reload();
	}

	public void Dispose()
	{
		Engine.Reset();
		// The recursive delete also removes the key and Log files the tests write here.
		if (Directory.Exists(data)) Directory.Delete(data, true);
	}

	static Utils NewUtils()
	{
		var telco = new GameObject("PelleVio").AddComponent<PelleVio.PelleVio>();
		// Order matters: the telco test expects a lookup of the second host to find the second
		// entry and a lookup of the other host to find the first.
		telco.TelcoDataAry = new[] { new TelcoData { TelcoName = "Lorrolia" }, new TelcoData { TelcoName = "Fentetor" } };
		return new GameObject("Utils").AddComponent<Utils>();
	}

	[Fact]
	public void TextEncryptionRoundTripsAndRefusesTheWrongPassword()
	{
		var encryption = new Encryption();
		string cipher = encryption.Encrypt("gems=50", "secret");

		Assert.NotEqual("gems=50", cipher);
		Assert.Equal("gems=50", encryption.Decrypt(cipher, "secret"));
		Assert.True(encryption.TryDecrypt(cipher, "secret", out string plain));
		Assert.Equal("gems=50", plain);

		// A wrong password makes TryDecrypt return false with an empty output instead of throwing,
		// and Decrypt likewise returns an empty string for input that is not Base64.
		Assert.False(encryption.TryDecrypt(cipher, "wrong", out plain));
		Assert.Equal("", plain);
		Assert.Equal("", encryption.Decrypt("not base64!", "secret"));
		// An empty password is refused with ArgumentNullException, and the next line shows that
		// non-ASCII passwords round-trip.
		Assert.Throws<ArgumentNullException>(() => encryption.Encrypt("x", ""));
		Assert.Equal("gems=50", encryption.Decrypt(encryption.Encrypt("gems=50", "pässwörd"), "pässwörd"));
	}

	[Fact]
	public void SecureRequestIsEncryptedWithTheUnpackedKeyAndHashed()
	{
		Utils utils = NewUtils();
		using RSA rsa = RSA.Create(1024);
		File.WriteAllText(utils.DirPath + "key.pem", rsa.ExportSubjectPublicKeyInfoPem());
		// KeyPath is relative to DirPath. InitiateData must run before any Encrypt, and the test
		// requires it to delete the key file once it has read it.
		utils.KeyPath = "key.pem";
		RSAEncryptor.InitiateData();
		Assert.False(File.Exists(utils.DirPath + "key.pem"));

		var form = new WWWForm();
		form.AddField("token", "abc");
		form.AddField("total", 1500);
		var encryptor = new RSAEncryptor();
		string plain = Encoding.UTF8.GetString(form.data);
		// Encrypt returns Base64 of PKCS#1 v1.5 ciphertext of the UTF-8 form body, as decrypting
		// with the private key shows.
		byte[] cipher = Convert.FromBase64String(encryptor.Encrypt(plain));
		Assert.Equal(plain, Encoding.UTF8.GetString(rsa.Decrypt(cipher, RSAEncryptionPadding.Pkcs1)));

		// Form values come back as strings, so the int 1500 reads as "1500"; StripForHashing joins
		// the values in field order, token then total, giving "abc1500".
		Assert.Equal("1500", encryptor.GetWWWFormFields(form)["total"]);
		Assert.Equal("abc1500", encryptor.StripForHashing(plain));
		// Hash256 is lowercase hex SHA-256 of the UTF-8 text, and Utils and RSAEncryptor agree on
		// it.
		Assert.Equal(Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("abc1500"))).ToLowerInvariant(), encryptor.Hash256("abc1500"));
		Assert.Equal(utils.Hash256("abc1500"), encryptor.Hash256("abc1500"));
		// Worked example: "-_8=" maps to standard "+/8=", which decodes to 0xfb 0xff; without the
		// trailing "=" the call throws, so padding is not restored.
		Assert.Equal(new byte[] { 0xfb, 0xff }, utils.FromUrlSafeBase64("-_8="));
		Assert.Throws<FormatException>(() => utils.FromUrlSafeBase64("-_8"));

		// The file ends up holding only "second", so each call replaces the log text instead of
		// appending to it.
		utils.LogExceptionText("first");
		utils.LogExceptionText("second");
		string log = Directory.GetFiles(Path.Combine(data, "Log"))[0];
		Assert.Equal("second", File.ReadAllText(log));
	}

	[Fact]
	public void EncryptingBeforeAnyKeyIsUnpackedFails()
	{
		NewUtils();
		// Assert.Throws matches the exact type, so the call must throw plain Exception in a fresh
		// test where InitiateData never ran.
		Assert.Throws<Exception>(() => new RSAEncryptor().Encrypt("x"));
	}

	[Fact]
	public void TelcoHelpersReadTheDeviceAndTheTelcoData()
	{
		// This is process-wide, so the finally block clears it for the tests that follow.
		Environment.SetEnvironmentVariable("GAME_CARRIER", "Fentetor");
		try
		{
			NewUtils();
			var telco = PelleVio.PelleVio.Instance;
			Engine.Frame();
			// GetTelco reports the carrier from GAME_CARRIER, and GetTelcoData resolves hosts
			// against the array NewUtils filled, after one engine frame has run.
			Assert.Equal("Fentetor", telco.GetTelcoData(PelleVio.TELCO_HOST.FENTETOR).TelcoName);
			Assert.Equal("Lorrolia", telco.GetTelcoData(PelleVio.TELCO_HOST.QUALAZO).TelcoName);
			Assert.Equal("Fentetor", telco.GetTelco());
			Assert.Contains("Pixel 7", telco.GetDeviceInfo());

			telco.ContestTelco = PelleVio.TELCO_HOST.FENTETOR;
			bool? contest = null;
			// The answer arrives through a callback; Engine.Run advances up to one second until it
			// does, and it is true because the contest host matches the carrier.
			telco.IsContestTelco(result => contest = result);
			Engine.Run(1, () => contest.HasValue);
			Assert.True(contest);

			Assert.Equal(PelleVio.CONNECTION_TYPE.NO_CONNECTION, telco.GetConnectionType());
			// The type starts as NO_CONNECTION, and an unrecognised network type keeps the last
			// one: after WIFI, Bluetooth still reports WIFI.
			telco.OnNetworkTypeChange("WIFI");
			telco.OnNetworkTypeChange("Bluetooth");
			Assert.Equal(PelleVio.CONNECTION_TYPE.WIFI, telco.GetConnectionType());

			var utility = new PelleVio.UGM_Utility();
			// Keeps only letters and digits and lowercases them, so "Hello, World!" gives
			// "helloworld".
			Assert.Equal("helloworld", utility.AlphaNumericRegexToLowerInvariant("Hello, World!"));
			Assert.Equal("text", new StreamReader(PelleVio.UGM_Utility.GenerateStreamFromString("text")).ReadToEnd());

			var output = new StringWriter();
			// shareMessage prints its text, so standard output is captured and then restored with
			// AutoFlush.
			Console.SetOut(output);
			telco.shareMessage("Title", "Play with me");
			Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
			Assert.Contains("Play with me", output.ToString());
		}
		finally
		{
			Environment.SetEnvironmentVariable("GAME_CARRIER", null);
		}
	}

	[Fact]
	public void StableConnectionPingFailsWhenTheServerDoesNotAnswer()
	{
		NewUtils();
		bool? stable = null;
		// The coroutine is started by hand; nothing answers at the configured server, so within
		// seven seconds of engine time the callback reports false.
		PelleVio.PelleVio.Instance.StartCoroutine(PelleVio.PelleVio.Instance.IsConnectionStable(result => stable = result));
		Engine.Run(7, () => stable.HasValue);
		Assert.False(stable);
	}
}
