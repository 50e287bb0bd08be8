/*
 * Plain data holders for server JSON replies: status, result and description strings, with
 * GameInfoJSON adding a GameInfoData payload.
 */
using System;


[Serializable]
public class GenericJSON {

	public string status { get; set;}

	public string result { get; set; }

	public string description { get; set; }
}

public class GameInfoJSON {

	public string status { get; set;}

	public string result { get; set; }

	public string description { get; set; }

	public GameInfoData data { get; set; }
}
