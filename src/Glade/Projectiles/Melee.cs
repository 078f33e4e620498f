/*
 * Projectile with no changes of its own; it uses base behaviour.
 */
using UnityEngine;
using Glade.Actors;
using Glade.Map;
using Glade.Server;

namespace Glade.Projectiles
{
    public class Melee : Projectile
    {
    }
}
