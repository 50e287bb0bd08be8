public class API_DEPRECATED_V1
{
    public API_DEPRECATED_V1()
    {

    }
}

/// <summary>
/// Use for all non-traffics Android users
/// </summary>
public class API_GOOGLE : API
{
    /// <summary>
    /// The second argument is the carrier code sent with requests; Google and several carriers
    /// share server and code "5".
    /// </summary>
    public API_GOOGLE()
        : base("https://api-one.example/game/mobile/api_mini_game.php",
            "5")
    {

    }
}

/// <summary>
/// Use to all Telderia users
/// </summary>
public class API_TELDERIA : API
{
    /// <summary>
    /// Shares its server and code "8" with API_MELREVEX.
    /// </summary>
    public API_TELDERIA()
        : base("https://api-two.example/int_game/mobile/api_mini_game.php",
            "8")
    {

    }
}

/// <summary>
/// Use to all Lorrolia users
/// </summary>
public class API_LORROLIA : API
{
    public API_LORROLIA()
        : base("https://api-one.example/game/mobile/api_mini_game.php",
            "5")
    {

    }
}

/// <summary>
/// Use to all Fentetor users
/// </summary>
public class API_FENTETOR : API
{
    /// <summary>
    /// Its own server, yet the same code "5" as the Google endpoint.
    /// </summary>
    public API_FENTETOR()
        : base("https://api-three.example/mobile/api_mini_game.php",
            "5")
    {

    }
}

/// <summary>
/// Use to all Qualazo users
/// </summary>
public class API_QUALAZO : API
{
    public API_QUALAZO()
        : base("https://api-one.example/game/mobile/api_mini_game.php",
            "5")
    {

    }
}

/// <summary>
/// Same server and code as API_TELDERIA.
/// </summary>
public class API_MELREVEX : API
{
    public API_MELREVEX()
        : base("https://api-two.example/int_game/mobile/api_mini_game.php",
            "8")
    {

    }
}
