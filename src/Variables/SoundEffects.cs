/*
 * Serializable set of nineteen sound effects valued by declaration order, so inserting an entry
 * shifts the value of every later one.
 */
using System;

namespace Variables
{
    [Serializable]
    public enum SoundEffects
    {
        ENERGYDRINK,
        GAMESTARTWHISTLE,
        JUMP,
        MAGNET,
        MENURETURN,
        MENUSCROLL,
        MENUSELECT,
        STARCOLLECT,
        STARCOLLECTBONUS,
        STARCOLLECTPICKUP,
        FALLDOWN_STONE,
        FALLDOWN_ENEMY,
        ENEMY_FLY,
        TWINKLE,
        ROCK_CRUSH,
        KICK_BALL,
        GOALSCORE,
        VUVUZELA,
        FREESTYLE_SFX
    }
}
