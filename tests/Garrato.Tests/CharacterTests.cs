/*
 * Tests on characters: damage passing through registered modifiers to a death message, and the
 * material atlas cache handing one atlas to all meshes of the materials it packed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Garrato.Player;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Garrato.Tests
{
    public class CharacterTests : GameTest
    {
        [Fact]
        public void DamageRunsThroughTheModifiersAndALethalHitKills()
        {
            Play();
            PlayerCharacter player = PlayerCharacter.instance;
            CharacterStatsController stats = player.Stats;
            stats.health.Value = stats.health.MaximumValue.Value;
            float full = stats.health.Value;
            // Registered on ModifyDamageIn, this turns a 20-point hit into 10.
            Func<float, DamageContext, float> halve = (damage, context) => damage / 2;
            stats.ModifyDamageIn.RegisterMod(halve);
            CharacterBase killed = null;
            Action<CharacterBase, DamageContext> onDeath = (character, context) => killed = character;
            // The death message hands over the character that died; the listener keeps it so the
            // test can compare it with the player.
            MessagingSystem.AddListener<CharacterDeathMessage>(onDeath);

            // The critical multiplier of -1 is set so the result stays exactly 10; the returned
            // damage and the health loss both match.
            Assert.Equal(10f, stats.Damage(20, new DamageContext(player) { criticalHitChanceMultiplier = -1 }));
            Assert.Equal(full - 10f, stats.health.Value);
            Assert.False(player.Dead);

            stats.ModifyDamageIn.UnregisterMod(halve);
            // With the halving mod gone, four times full health is more than whatever health
            // remains, so the hit is lethal.
            stats.Damage(full * 4, new DamageContext(player) { criticalHitChanceMultiplier = -1 });
            Assert.True(player.Dead);
            Assert.Same(player, killed);
            // The dead take no more damage.
            Assert.Equal(0f, stats.Damage(5, new DamageContext(player)));
            // The messaging system is global, so the listener is removed before the next test.
            MessagingSystem.RemoveListener<CharacterDeathMessage>(onDeath);
        }

        [Fact]
        public void AnAtlasIsSharedOnlyByMeshesOfTheMaterialsItPackedWhichGetTheirRects()
        {
            PlayerLoop.Reset();
            AtlasMat skin = new AtlasMat { simpleMaterial = new Material(Shader.Find("Standard")) };
            AtlasMat cloth = new AtlasMat { simpleMaterial = new Material(Shader.Find("Standard")) };
            // The factory handed to GetOrCreateAtlas: it builds an atlas with its own override
            // material and generates it from the given meshes.
            MaterialAtlas MakeAtlas(List<MaterialAtlas.AtlasMesh> meshes)
            {
                var atlas = new MaterialAtlas { overrideMaterial = new Material(Shader.Find("Standard")) };
                atlas.Generate(meshes, false);
                return atlas;
            }
            MaterialAtlas skinAtlas = MaterialAtlasCache.GetOrCreateAtlas(new List<MaterialAtlas.AtlasMesh> { new MaterialAtlas.AtlasMesh { mesh = new Mesh(), mat = skin } }, MakeAtlas);
            MaterialAtlas clothAtlas = MaterialAtlasCache.GetOrCreateAtlas(new List<MaterialAtlas.AtlasMesh> { new MaterialAtlas.AtlasMesh { mesh = new Mesh(), mat = cloth } }, MakeAtlas);
            // Skin and cloth are different materials, so each one gets its own atlas.
            Assert.NotSame(skinAtlas, clothAtlas);
            // Another mesh of the same material, as a second avatar asks for it, gets the material's rect.
            var otherCloth = new List<MaterialAtlas.AtlasMesh> { new MaterialAtlas.AtlasMesh { mesh = new Mesh(), mat = cloth } };
            // A new mesh of cloth gets back the cloth atlas instead of a new one.
            Assert.Same(clothAtlas, MaterialAtlasCache.GetOrCreateAtlas(otherCloth, MakeAtlas));
            // Single shows that the cloth atlas packed exactly one rect, and the new mesh is given
            // that same rect.
            Assert.Equal(clothAtlas.atlassedRects.Values.Single(), clothAtlas.GetRects(otherCloth).Single());
        }
    }
}
