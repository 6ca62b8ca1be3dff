/*
 * Places trigger and collider boxes beside the player or at fixed points and checks what the game
 * does as bodies reach them. That covers a quicksave, damage, an interior volume's entry in the
 * global shader values, the weather low-pass on the mixer, and the raw enter, exit and collision
 * messages that CollisionHook passes on. Volume builds each trigger as a BoxCollider that is
 * already sized, placed and marked as a trigger before the game's component is added.
 */
using System.Collections.Generic;
using System.IO;
using Garrato.Player;
using Garrato.Sky;
using Garrato.Utility;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Garrato.Tests
{
    // Trigger volumes the player walks into, and the physics messages they rest on.
    public class TriggerTests : GameTest
    {
        // A trigger box placed in the world with a component of the game on it.
        static T Volume<T>(Vector3 position, Vector3 size) where T : Component
        {
            // The object is named after the component type, so failures and logs show which volume
            // it is.
            var box = new GameObject(typeof(T).Name).AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = size;
            box.transform.position = position;
            // The component goes on last, so it finds a finished trigger box.
            return box.gameObject.AddComponent<T>();
        }

        [Fact]
        public void WalkingThroughASavePointQuicksavesOnce()
        {
            PlayerCharacter player = Play();
            // The box is 4 m ahead, 1 m up and 4 m wide across the path, so walking forward
            // carries the player through it.
            Volume<SavePoint>(player.transform.position + player.transform.forward * 4f + Vector3.up, new Vector3(4f, 2f, 1f));
            Program.Run("hold W 1");
            PlayerLoop.Run(0.5f);
            // The quicksave file name ends with the character's CharName.
            string saves = Path.Combine(dataPath, "Saves"), quicksave = "quicksave_" + player.characterData.CharName;
            Assert.True(File.Exists(Path.Combine(saves, quicksave + ".sav")));
            // Once: a second quicksave would have moved the first to a backup.
            Assert.False(File.Exists(Path.Combine(saves, quicksave + "_backup_0.sav")));
            NoErrors();
        }

        [Fact]
        public void ADamageTriggerHurtsThePlayerStandingInItOnce()
        {
            PlayerCharacter player = Play();
            float health = player.Stats.health.Value;
            // The trap encloses the spot where the player stands, so no movement is needed for it
            // to fire.
            DamageTrigger trap = Volume<DamageTrigger>(player.transform.position + Vector3.up, new Vector3(2f, 2f, 2f));
            trap.damage = 10f;
            // Half a second of frames lets the physics step report the overlap.
            PlayerLoop.Run(0.5f);
            float hurt = player.Stats.health.Value;
            Assert.True(hurt < health, "not hurt: " + hurt);
            // Standing on does not hurt again (allowRedamage is off).
            PlayerLoop.Run(0.5f);
            Assert.Equal(hurt, player.Stats.health.Value);
            NoErrors();
        }

        [Fact]
        public void AnInteriorVolumeIsKnownToTheInteriorManagerWhileEnabled()
        {
            Play();
            var box = new GameObject("Interior").AddComponent<BoxCollider>();
            box.center = new Vector3(0f, 1f, 0f);
            box.size = new Vector3(4f, 2f, 6f);
            box.transform.position = new Vector3(20f, 0f, 20f);
            // A scale of 2 on x doubles the box's width in world space.
            box.transform.localScale = new Vector3(2f, 1f, 1f);
            InteriorVolume volume = box.gameObject.AddComponent<InteriorVolume>();
            PlayerLoop.Run(0.5f);
            // Its box in world space, kept past the manager's Start.
            Assert.Equal(1f, Shader.GetGlobalFloat("_SnowVolumeCount"));
            // The y of 1 is the collider center's 1 added to the transform's 0. The center's x of
            // 0 stays 0 under the scale.
            Assert.Equal(new Vector4(20f, 1f, 20f, 0f), Shader.GetGlobalVectorArray("_SnowVolumePositions")[0]);
            // The width of 8 is the collider's 4 times the scale's 2. The other sizes have a scale
            // of 1.
            Assert.Equal(new Vector4(8f, 2f, 6f, 0f), Shader.GetGlobalVectorArray("_SnowVolumeSize")[0]);
            volume.enabled = false;
            // Disabling the volume updates the count at once, with no frame stepped.
            Assert.Equal(0f, Shader.GetGlobalFloat("_SnowVolumeCount"));
            NoErrors();
        }

        [Fact]
        public void WalkingIntoAnInteriorVolumeClosesTheRainLowPassOnTheGamesMixer()
        {
            PlayerCharacter player = Play();
            var box = new GameObject("Interior").AddComponent<BoxCollider>();
            box.size = new Vector3(20f, 10f, 20f);
            // The 20 m box is centred 12 m ahead, so its near face is 2 m in front of the player
            // and a second of walking carries the player inside.
            box.transform.position = player.transform.position + player.transform.forward * 12f;
            InteriorVolume volume = box.gameObject.AddComponent<InteriorVolume>();
            WeatherManager weather = WeatherManager.instance;
            // GetFloat must find the exposed parameter on the mixer, or the assert fails before
            // any value is compared.
            float Cutoff() { Assert.True(DefaultGameSettingsAsset.Instance.mixer.GetFloat(weather.weatherLowpassParameterID, out float f)); return f; }
            PlayerLoop.Run(0.5f);
            // Before the walk the player is outside, so the cutoff is at its disabled value.
            Assert.Equal(weather.weatherLowpassDisabled, Cutoff());
            Program.Run("hold W 1");
            PlayerLoop.Run(1.5f);
            Assert.Equal(weather.weatherLowpassEnabled, Cutoff());
            // A volume that lets the weather through (its collider removed) still holds the camera after it is turned off and on again.
            volume.enableWeatherCollision = false;
            volume.enabled = false;
            volume.enabled = true;
            // A step between the two toggles lets the first re-enable be handled before the second
            // one.
            PlayerLoop.Run(0.5f);
            volume.enabled = false;
            volume.enabled = true;
            PlayerLoop.Run(1.5f);
            Assert.Equal(weather.weatherLowpassEnabled, Cutoff());
            NoErrors();
        }

        [Fact]
        public void TriggersNeedABodyAndSendEnterThenExitAndABodyHittingAColliderSendsCollisionEnterOnce()
        {
            PlayerLoop.Reset();
            var seen = new List<string>();
            CollisionHook hook = Volume<CollisionHook>(Vector3.zero, Vector3.one);
            hook.OnTriggerEnterHook += c => seen.Add("enter " + c.name);
            hook.OnTriggerExitHook += c => seen.Add("exit " + c.name);
            var ball = new GameObject("ball").AddComponent<SphereCollider>();
            ball.transform.position = new Vector3(3f, 0f, 0f);
            // A collider without a Rigidbody or CharacterController moves through unseen.
            foreach (float x in new[] { 0f, 3f }) { ball.transform.position = new Vector3(x, 0f, 0f); PlayerLoop.Run(0.1f); }
            Assert.Empty(seen);
            // A kinematic body makes the ball count for triggers, and it keeps moving only where
            // it is placed.
            ball.gameObject.AddComponent<Rigidbody>().isKinematic = true;
            // From 0.5, which touches the unit box, to 0 inside it and then out to 3: two frames
            // inside still give a single enter, followed by one exit.
            foreach (float x in new[] { 0.5f, 0f, 3f }) { ball.transform.position = new Vector3(x, 0f, 0f); PlayerLoop.Run(0.1f); }
            Assert.Equal(new[] { "enter ball", "exit ball" }, seen);

            // A falling body lands on a box and rests on it: one collision enter on each side.
            var floor = new GameObject("floor").AddComponent<BoxCollider>();
            // The floor's default 1 m box puts its top at y 0.
            floor.transform.position = new Vector3(10f, -0.5f, 0f);
            CollisionHook floorHook = floor.gameObject.AddComponent<CollisionHook>();
            floorHook.OnCollisionEnterHook += c => seen.Add("floor hit by " + c.collider.name);
            CollisionHook ballHook = ball.gameObject.AddComponent<CollisionHook>();
            ballHook.OnCollisionEnterHook += c => seen.Add("ball hit " + c.collider.name);
            ball.transform.position = new Vector3(10f, 2f, 0f);
            // Turning kinematic off lets gravity take the ball.
            ball.GetComponent<Rigidbody>().isKinematic = false;
            // Two seconds are enough for the ball to fall onto the floor and settle. The ball's
            // hook reports first, then the floor's.
            PlayerLoop.Run(2f);
            Assert.Equal(new[] { "enter ball", "exit ball", "ball hit floor", "floor hit by ball" }, seen);
            // The default sphere's radius is 0.5, so resting on y 0 puts its center near 0.5.
            Assert.InRange(ball.transform.position.y, 0.5f, 0.6f);
            NoErrors();
        }
    }
}
