using System;

namespace Vulpine.Entity
{
    //Object sound effect processor.
    public enum ObjectSound
    {
        /// <summary>
        /// None is the default (0), so unset objects play no sound.
        /// </summary>
        None,
        Twig,
        Whip,
        Boulder,
        Cardboard
    }
}
