/*
 * Contract for damageable objects: DamageApply takes an int amount and the damaging Actor and
 * returns a short, and OnHpChange and OnKill are get-only callbacks.
 */
using System;
using System.Collections.Generic;
using Glade;
using Glade.Actors;
using Glade.Map;

public interface IDamageable
{
    short Health { get; set; }
    short HealthMax { get; }
    List<DamageModifier> DamageModifiers { get; }
    MaterialTier MaterialTier { get; }

    short DamageApply(int damage, Actor damagingActor);
    void DropResources();
    void Destroy();
    Action<IDamageable, short> OnHpChange { get; }
    Action<IDamageable> OnKill { get; }
}
