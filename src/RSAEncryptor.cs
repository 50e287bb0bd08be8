/*
 * Encrypts strings with an RSA public key and builds the hashed form for score uploads. The key
 * comes either from an X.509 certificate loaded from a file or string, or, through InitiateData,
 * from the PEM file at Utils.KeyPath. That file is parsed once into Utils.PublicKeyParam and then
 * deleted. Encrypt prefers the certificate and otherwise uses the shared key with PKCS#1 v1.5
 * padding, returning base64. The parameterless constructor marks an instance ready only when
 * KeyPath is non-empty.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using UnityEngine;

using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Encodings;
using System.Collections.Generic;

public class RSAEncryptor {

	X509Certificate2 cert;

	bool initialized = false;

	public RSAEncryptor(){
		if (String.IsNullOrEmpty( Singleton<Utils>.Instance.KeyPath) ){
			initialized = false;
		} else
			initialized = true;
	}

	public RSAEncryptor(string certificateLocation) {

		LoadCertificateFromFile (certificateLocation);
	}

	public static void InitiateData(){
		// Runs only while PublicKeyParam is null, so later calls skip reading the already-deleted
		// key file.
		if (Singleton<Utils>.Instance.PublicKeyParam == null) {

			string publicKey = File.ReadAllText (Singleton<Utils>.Instance.KeyPath);

			// Keeps only the base64 body between the PEM markers, without line breaks.
			if (publicKey.Contains ("-----")) {
				publicKey = publicKey.Split (new[] { "-----" }, StringSplitOptions.RemoveEmptyEntries) [1];
			} 
			publicKey = publicKey.Replace ("\n", String.Empty);
			
			Singleton<Utils>.Instance.PublicKeyBase64 = publicKey;
			StreamReader textReader = File.OpenText(Singleton<Utils>.Instance.KeyPath); 
			// The file is read again in full, markers included, because PemReader needs the whole
			// PEM text. The cast throws if the object read is not a key parameter.
			PemReader pemReader = new PemReader(textReader);

			var pemObject = pemReader.ReadObject();

			AsymmetricKeyParameter asymmetricKeyParameter = (AsymmetricKeyParameter)pemObject;
			
			Singleton<Utils>.Instance.PublicKeyParam = asymmetricKeyParameter;

			textReader.Close();

			File.Delete( Singleton<Utils>.Instance.KeyPath );
		}
	}

	public void LoadCertificateFromFile(string certificateLocation) {

		try {
			cert = GetCertificateFromFile(certificateLocation);
			initialized = true;
		}
		catch (Exception ex) {
			initialized = false;
			throw new CryptographicException("There was an error reading the certificate.", ex);
		}

		if (cert.HasPrivateKey) {
			throw new CryptographicException("Use a certificate that does not contain a private key for security purposes.");
		}
	}

	public void LoadCertificateFromString(string certificateText) {

		try {
			cert = GetCertificate(certificateText);
			initialized = true;
		}
		catch (Exception ex) {
			initialized = false;
			throw new CryptographicException("There was an error reading the certificate.", ex); 
		}

		if (cert.HasPrivateKey) {
			throw new CryptographicException("Use a certificate that does not contain a private key for security purposes.");
		}
	}

	private X509Certificate2 GetCertificate(string key) {

		try {
			//The key given has the preceeding marker , thus we have to remove it .

			if (key.Contains ("-----")) {
				// For "-----BEGIN CERTIFICATE-----\nABC\n-----END CERTIFICATE-----", the split
				// gives "BEGIN CERTIFICATE", "\nABC\n" and "END CERTIFICATE", so index 1 is the
				// body.
				key = key.Split (new[] { "-----" }, StringSplitOptions.RemoveEmptyEntries) [1];
			} 

	  		key = key.Replace ("\n", String.Empty);

			// The body is decoded as DER certificate bytes. Any failure becomes a FormatException,
			// which both loaders wrap in a CryptographicException.
			return new X509Certificate2 (Convert.FromBase64String (key)); 
		}
		catch (Exception fe) {
			throw new FormatException("The certificate key was not in the expected format.", fe);
		}
	}

	private X509Certificate2 GetCertificateFromFile(string filePath) {

		string fileText = File.ReadAllText(filePath);
		return GetCertificate(fileText);
	}

	public string Encrypt(string message) {

		if (initialized) {
			byte[] encryptedBytes = null;
			if( cert != null ) {
				RSACryptoServiceProvider rsaCryptoServiceProvider = (RSACryptoServiceProvider) cert.PublicKey.Key;
				// Passing false for OAEP selects PKCS#1 v1.5 padding, the same scheme as the
				// BouncyCastle branch.
				encryptedBytes = rsaCryptoServiceProvider.Encrypt(System.Text.Encoding.UTF8.GetBytes(message),false);
			}else{

				Pkcs1Encoding eng = new Pkcs1Encoding (new RsaEngine ());
				eng.Init(true, Singleton<Utils>.Instance.PublicKeyParam );

				byte[] messageBytes = Encoding.UTF8.GetBytes (message);

				// ProcessBlock encrypts one block, so the UTF-8 message must fit the key size
				// minus 11 padding bytes, for example 245 bytes for a 2048-bit key.
				encryptedBytes = eng.ProcessBlock (messageBytes, 0, messageBytes.Length);
			}

			 
			return Convert.ToBase64String(encryptedBytes);

		} else {

			throw new Exception ("The RSA engine has not been initialized with a certificate yet.");
		}		
	}

	public Dictionary<string,string> GetWWWFormFields(WWWForm form){
		
		// Values stay URL-encoded. A repeated field name makes Add throw, and a field without "="
		// throws on item[1].
		var fields = System.Text.Encoding.UTF8.GetString( form.data )
			.Split('&')
			.Select(x => x.Split('='));
		
		Dictionary<string,string> formFields = new Dictionary<string, string>();

		foreach(var item in fields){
			formFields.Add( item[0] , item[1]);
		}

		return formFields;
	}

	/// <summary>
	/// Joins the field values in form order with no separators; for example,
	/// "c=up&amp;code=7&amp;hash=x" gives "up7x".
	/// </summary>
	public string StripForHashing(string formData){

		string concat = string.Empty;
		// loop through each field, note that the values are url encoded
		var fields = formData
			.Split('&')
			.Select(x => x.Split('='));

		foreach (var field in fields)
			concat += field [1];

		return concat;
	}

	/// <summary>
	/// Returns the SHA-256 of the UTF-8 bytes as 64 lowercase hex characters.
	/// </summary>
	public string Hash256( string value ) {
		StringBuilder Sb = new StringBuilder();

		using (SHA256 hash = SHA256Managed.Create()) {
			Encoding enc = Encoding.UTF8;

			Byte[] result = hash.ComputeHash(enc.GetBytes(value));

			foreach (Byte b in result)
				Sb.Append(b.ToString("x2"));
		}

		return Sb.ToString();
	}

	public WWWForm UploadScoreForm(string command, string code, string hash) {

        WWWForm form = new WWWForm();

        form.AddField("c", command);
        form.AddField("code", code);
        form.AddField("hash", hash);

		return form;
	}
}
