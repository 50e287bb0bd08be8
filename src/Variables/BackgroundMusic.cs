/*
 * Serializable choice between menu and in-game background music.
 */
using System;

namespace Variables
{
    [Serializable]
    public enum BackgroundMusic
    {
        MENU,
        GAME
    }
}
