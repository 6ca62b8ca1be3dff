/*
 * Scales an area effect's particle systems to an area size. Apply walks the configured entries
 * and, following each entry's flags, sets the shape scale and adds area-based amounts to start
 * size, lifetime and speed. Start runs Apply once with the level-derived value when
 * applyLeveledScaling is set, using the level stored by SetLevel. Amounts are added onto the
 * systems' current values, so each further call to Apply adds again rather than resetting.
 */
using System.Collections.Generic;
using UnityEngine;
using Garrato;

public class AOEParticleComponent : MonoBehaviour, ILeveledComponent
{
    /// <summary>
    /// Per-system settings. Each apply flag switches on one adjustment, and each multiply value is
    /// the amount added per unit of area; for size it is per unit above 1.
    /// </summary>
    [System.Serializable]
    public class AOEParticleSystem
    {
       public ParticleSystem system;
       public bool applyEmissionScale;
       public bool applySize;
       public bool useSizeRatio;
       
       public float sizeMultiply;
       public bool applyLifetime;
       public float lifetimeMultiply;
       public bool applySpeed;
       public float speedMultiply;
    }

    public List<AOEParticleSystem> aoeParticleSystems;

    public LeveledFloat leveledScaling = new LeveledFloat();
    public bool applyLeveledScaling;
    
    
    /// <summary>
    /// Set through ILeveledComponent. It must be set before Start to affect the leveled scaling, or
    /// it stays 0.
    /// </summary>
    float level;

    void ILeveledComponent.SetLevel(float level)
    {
        this.level = level;
    }

    /// <summary>
    /// MinMaxCurve is a struct, so the caller must assign the returned copy back to the module.
    /// Adds multiplier × areaOfEffect to the constant and to both bounds; for example, multiplier
    /// 0.2 and area 3 add 0.6 to each.
    /// </summary>
    ParticleSystem.MinMaxCurve ApplyMultiplier(ParticleSystem.MinMaxCurve curve, float multiplier, float areaOfEffect)
    {
        curve.constant += multiplier * areaOfEffect;
        curve.constantMin += multiplier * areaOfEffect;
        curve.constantMax += multiplier * areaOfEffect;

        return curve;
    }

    private void Start()
    {
        if (applyLeveledScaling)
            Apply(leveledScaling.GetValue(level));
    }

    public void Apply(float areaOfEffect)
    {
        foreach (AOEParticleSystem aoeParticle in aoeParticleSystems)
        {
            if (aoeParticle.system == null)
                continue;

            /* Apply settings to shape module */
            if (aoeParticle.applyEmissionScale)
            {
                // Modules are handles onto the system, so setting through this local writes to the
                // particle system. The scale is replaced, not added to.
                ParticleSystem.ShapeModule shape = aoeParticle.system.shape;
                shape.scale = new Vector3(areaOfEffect, areaOfEffect, areaOfEffect);
            }
            
            if (aoeParticle.applySize)
            {
                ParticleSystem.MainModule main = aoeParticle.system.main;
                if (main.startSize3D)
                {
                    // Spreads sizeMultiply × (area − 1) over the axes in proportion to each axis'
                    // share of the summed size, separately for constant, min and max. For example,
                    // with sizes 1, 1 and 2, sizeMultiply 2 and area 3, X and Y each gain 2 × 0.25
                    // × 2 = 1, and Z gains 2.
                    if (aoeParticle.useSizeRatio)
                    {
                        float sumConstant = main.startSizeX.constant + main.startSizeY.constant + main.startSizeZ.constant;
                        float sumConstMin = main.startSizeX.constantMin + main.startSizeY.constantMin + main.startSizeZ.constantMin;
                        float sumConstMax = main.startSizeX.constantMax + main.startSizeY.constantMax + main.startSizeZ.constantMax;

                        ParticleSystem.MinMaxCurve x = main.startSizeX;
                        ParticleSystem.MinMaxCurve y = main.startSizeY;
                        ParticleSystem.MinMaxCurve z = main.startSizeZ;

                        x.constant += (aoeParticle.sizeMultiply * (x.constant / sumConstant)) * (areaOfEffect - 1);
                        x.constantMin += (aoeParticle.sizeMultiply * (x.constantMin / sumConstMin)) * (areaOfEffect - 1);
                        x.constantMax += (aoeParticle.sizeMultiply * (x.constantMax / sumConstMax)) * (areaOfEffect - 1);
                        y.constant += (aoeParticle.sizeMultiply * (y.constant / sumConstant)) * (areaOfEffect - 1);
                        y.constantMin += (aoeParticle.sizeMultiply * (y.constantMin / sumConstMin)) * (areaOfEffect - 1);
                        y.constantMax += (aoeParticle.sizeMultiply * (y.constantMax / sumConstMax)) * (areaOfEffect - 1);
                        z.constant += (aoeParticle.sizeMultiply * (z.constant / sumConstant)) * (areaOfEffect - 1);
                        z.constantMin += (aoeParticle.sizeMultiply * (z.constantMin / sumConstMin)) * (areaOfEffect - 1);
                        z.constantMax += (aoeParticle.sizeMultiply * (z.constantMax / sumConstMax)) * (areaOfEffect - 1);

                        main.startSizeX = x;
                        main.startSizeY = y;
                        main.startSizeZ = z;
                    }
                    else
                    {
                        // Each axis gains the full sizeMultiply × (area − 1), so an area of 1
                        // leaves the size unchanged.
                        main.startSizeX = ApplyMultiplier(main.startSizeX, aoeParticle.sizeMultiply, areaOfEffect - 1);
                        main.startSizeY = ApplyMultiplier(main.startSizeY, aoeParticle.sizeMultiply, areaOfEffect - 1);
                        main.startSizeZ = ApplyMultiplier(main.startSizeZ, aoeParticle.sizeMultiply, areaOfEffect - 1);
                    }
                }
                else
                {
                    main.startSize = ApplyMultiplier(main.startSize, aoeParticle.sizeMultiply, areaOfEffect - 1);
                }
            }
            
            if (aoeParticle.applyLifetime)
            {
                ParticleSystem.MainModule main = aoeParticle.system.main;
                // Lifetime and speed use the area itself, not area − 1, so even an area of 1 adds
                // the full multiply value.
                main.startLifetime = ApplyMultiplier(main.startLifetime, aoeParticle.lifetimeMultiply, areaOfEffect);
            }
            
            if (aoeParticle.applySpeed)
            {
                ParticleSystem.MainModule main = aoeParticle.system.main;
                main.startSpeed = ApplyMultiplier(main.startSpeed, aoeParticle.speedMultiply, areaOfEffect);
            }
        }
    }
}
