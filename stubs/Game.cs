// Stand-ins for the game's own types that src/ names: AI brains, attacks, damage receivers and grips.
using System.Collections.Generic;
using StressLevelZero.Combat;
using UnityEngine;

namespace StressLevelZero.Combat
{
    public class Attack { public float damage; }

    /// <summary>Adds each attack to its damage taken: the base of the game's damage receivers here.</summary>
    public class AttackReceiver : MonoBehaviour
    {
        public float damageTaken;
        public void ReceiveAttack(Attack attack) => damageTaken += attack.damage;
    }

    public class VisualDamageReceiver : AttackReceiver { }
}

namespace StressLevelZero.AI
{
    public class AIBrain : MonoBehaviour
    {
        public float health = 10;
        public BehaviourBaseNav behaviour = new BehaviourBaseNav();
        public bool isDead => health <= 0;
        public void DealDamage(float damage) => health = Mathf.Clamp(health - damage, 0, health);
    }

    public class BehaviourBaseNav
    {
        public readonly List<PuppetMasta.MuscleHit> muscleHits = new List<PuppetMasta.MuscleHit>();
        public void OnMuscleHit(PuppetMasta.MuscleHit hit) => muscleHits.Add(hit);
    }
}

namespace StressLevelZero.Props
{
    public class ObjectDestructable : AttackReceiver { }
}

namespace StressLevelZero.Interaction
{
    public class Grip : MonoBehaviour
    {
        public bool held;
        public void ForceDetach(bool instant) => held = false;
    }
}

namespace PuppetMasta
{
    public class MuscleHit { public Attack attack; }
}

public class Prop_DamageReceiver : AttackReceiver { }
