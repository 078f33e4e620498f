/*
 * Serializable pairing of an actor with its hate amount, from 0 to 255.
 */
using System;

namespace Glade.Actors.Server
{
    [Serializable]
    public class Hate
    {
        public Actor actor;
        public byte amount;
    }
}
