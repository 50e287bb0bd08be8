/*
 * Keeps one Utils object alive across scene loads and provides helpers for the data directory, a
 * public-key file path, connectivity checks, a daily log file, URL-safe Base64 decoding and
 * SHA-256 hex hashing. Awake enforces the single instance through the inherited Singleton field
 * and caps the frame rate at 30. The key path is stored as a file name set through KeyPath and
 * resolved against the persistent data directory on each read.
 */
using Org.BouncyCastle.Crypto;
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class Utils : Singleton<Utils> {

    string publicKeyPath;
    public AsymmetricKeyParameter PublicKeyParam { get; set; }
    public string PublicKeyBase64;

    #region Properties

    /// <summary>
    /// Creates the persistent data directory if it is missing, so callers get an existing folder
    /// path ending in a slash.
    /// </summary>
    public string DirPath {
        get {
            var filePath = Application.persistentDataPath + "/";
            if (!Directory.Exists(filePath)) {
                Directory.CreateDirectory(filePath);
            }
            return filePath;
        }
    }

    public string KeyPath {
        get {
            // Returns an empty string, rather than the bare directory, when no key file name has
            // been set.
            if (string.IsNullOrEmpty(publicKeyPath)) {
                return string.Empty;
            }
            var filePath = Application.persistentDataPath + "/";
            if (!Directory.Exists(filePath)) {
                Directory.CreateDirectory(filePath);
            }

            return filePath + publicKeyPath;
        }

        set {
            publicKeyPath = value;
        }
    }


    #endregion

    void Awake() {
        Application.targetFrameRate = 30;
        API.SendLog(59 , "Utils.cs");

        // The first Utils becomes the instance and survives scene changes. Any later Utils
        // destroys its own GameObject.
        if (Singleton<Utils>.instance == null) {
            Singleton<Utils>.instance = this;
            DontDestroyOnLoad(this);
        } else if (this != Singleton<Utils>.instance) {
            Destroy(gameObject);
        }

    }

    public NetworkReachability GetConnectionType() {
        return Application.internetReachability;
    }

    /// <summary>
    /// Returns true only if a stream to the fixed address can be opened, and any exception yields
    /// false. The call blocks until the request succeeds or fails.
    /// </summary>
    public bool CheckForInternetConnection() {
        try {
            API.SendLog(77 , "Utils.cs");
            using (WebClient client = new WebClient()) {
                using (client.OpenRead("http://www.google.com")) {
                    API.SendLog(81 , "Utils.cs");
                    return true;

                }
            }
        } catch {
            return false;
        }

    }

    public void LogExceptionText(string strlog = "") {
        try {
            string dirfolder = Application.persistentDataPath + "/Log";


            // The name combines the app version and the current date, so writes for the same
            // version on the same day go to one file.
            var logFileName = string.Format("{0}_{1}_{2}.txt" , "Log" , Application.version , DateTime.Now.ToString("yyyy-MM-dd"));


            var logFilePath = dirfolder + "/" + logFileName;


            if (!File.Exists(logFilePath)) {

                if (!Directory.Exists(Application.persistentDataPath + "/Log")) {
                    Directory.CreateDirectory(Application.persistentDataPath + "/Log");

                }

                // WriteAllText replaces any existing contents, so the file holds only the latest
                // message.
                File.WriteAllText(logFilePath , strlog);

            } else {
                File.Create(logFilePath).Dispose();
                File.WriteAllText(logFilePath , strlog);


            }


        } catch (Exception) {
        }
    }

    /// <summary>
    /// Maps the URL-safe characters '-' and '_' back to '+' and '/' before decoding. No padding is
    /// added, so the input must already be padded to a multiple of four characters.
    /// </summary>
    public byte[] FromUrlSafeBase64(string input) {
        return System.Convert.FromBase64String(input.Replace('-' , '+').Replace('_' , '/'));
    }

    public string Hash256(string value) {
        StringBuilder Sb = new StringBuilder();

        using (SHA256 hash = SHA256.Create()) {
            byte[] result =
              hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes(value));

            // Each byte becomes two lowercase hex digits, giving a 64-character string.
            foreach (byte b in result)
                Sb.Append(b.ToString("x2"));
        }

        return Sb.ToString();
    }

}
