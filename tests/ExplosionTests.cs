/*
 * Drives the phone's explosion on the scripted engine clock and checks what it leaves behind. The
 * first test polls frames until the explosion object turns active, then follows it until it is
 * removed, and checks the phone and the nearby bodies. The second runs the whole sequence at once
 * and compares each body's damage to a linear falloff. It also checks that a repeat call changes
 * nothing that Program.Status reports.
 */
using System.Linq;
using PhoneHost;
using StressLevelZero.AI;
using StressLevelZero.Combat;
using StressLevelZero.Interaction;
using UnityEngine;
using Xunit;

namespace PhoneStuff.Tests
{
    public class ExplosionTests : PhoneTest
    {
        /// <summary>
        /// Single throws unless exactly one body carries the name, so a renamed or duplicated body
        /// fails at the lookup itself.
        /// </summary>
        private static GameObject Body(string name) => Program.bodies.Single(b => b.name == name);
        private static float Speed(string name) => Body(name).GetComponent<Rigidbody>().velocity.magnitude;

        [Fact]
        public void Explosion_blows_up_then_parks_the_phone_swapped_and_released_and_pushes_bodies_in_reach()
        {
            var phone = Start();
            phone.Explosion();
            GameObject boom = null;
            // Polls in 0.1 s steps for up to 13 s of engine time; if no active explosion appears,
            // boom stays null and the scale check throws.
            for (var waited = 0f; boom == null && waited < 13; waited += 0.1f)
            {
                Engine.RunFrames(0.1f);
                boom = Engine.scene.FirstOrDefault(o => o.name == "ExplosionPrefab" && o.active);
            }
            Assert.Equal(4, boom.transform.localScale.x);
            Engine.RunFrames(0.05f);
            Assert.True(boom.GetComponent<Light>().intensity > 0);

            Engine.RunFrames(5.5f);
            Assert.DoesNotContain(boom, Engine.scene);
            Assert.Equal(999, phone.transform.position.y);
            Assert.False(phone.transform.Find("SamsungNote7").gameObject.active);
            Assert.True(phone.transform.Find("iPhone13Pro").gameObject.active);
            Assert.False(phone.GetComponent<Grip>().held);
            Assert.All(Program.bodies.Where(b => b.name != "Out of reach"), b => Assert.True(Speed(b.name) > 0, b.name));
        }

        [Fact]
        public void Explosion_damage_falls_off_doubles_on_heads_and_spares_layer_13_and_what_is_out_of_reach()
        {
            var phone = Start();
            phone.Explosion();
            Engine.RunFrames(13);

            // Drops linearly from the centre value to 0.2 at distance 3.5. For example,
            // Falloff(10, 2.5) = 10 - 9.8 * 2.5 / 3.5 = 3, and Falloff(4.5, 1) is about 3.271, so
            // a head at distance 1 loses about 6.543.
            float Falloff(float atCentre, float distance) => atCentre + (0.2f - atCentre) * distance / 3.5f;
            var head = 2 * Falloff(4.5f, 1);
            var crab = Body("Head").transform.GetComponentInParent<AIBrain>();
            Assert.Equal(10 - head, crab.health, 3);
            Assert.Equal(head / 17.5f, crab.behaviour.muscleHits.Single().attack.damage, 3);
            Assert.Equal(head / 17.5f, crab.GetComponent<VisualDamageReceiver>().damageTaken, 3);
            Assert.Equal(10 - Falloff(4.5f, 2), Body("NPC").GetComponent<AIBrain>().health, 3);
            Assert.Equal(Falloff(10, 2.5f), Body("Prop").GetComponent<AttackReceiver>().damageTaken, 3);
            Assert.Equal(Falloff(10, 3), Body("Destructable").GetComponent<AttackReceiver>().damageTaken, 3);
            Assert.Equal(0, Body("Layer 13 body").GetComponent<AttackReceiver>().damageTaken);
            Assert.Equal(0, Body("Out of reach").GetComponent<AttackReceiver>().damageTaken);
            Assert.Equal(0, Speed("Out of reach"));

            // A second explosion after the first has finished must leave the reported status
            // unchanged.
            var after = Program.Status(phone);
            phone.Explosion();
            Engine.RunFrames(13);
            Assert.Equal(after, Program.Status(phone));
        }
    }
}
