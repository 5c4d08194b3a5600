/*
 * Holds one damage factor for each pair of enemy sprite type and laser type, in a flat array. The
 * constructor fills it once, and GetLaserSensibilityFor reads it. Each sprite type owns a row of 7
 * consecutive slots, one per laser type value, so the array of 56 holds 8 rows. Every slot starts
 * at the neutral 1.0 and only the listed pairs are changed. Any pair that is not set, and any
 * lookup that falls outside the table, yields 1.0.
 */
using static AI;
using UnityEngine;
using JalbeVio;

public sealed class LaserSensibilityManager : XKObject
{
    #region Members

    /// <summary>
    /// Row-major layout: slot = laser + sprite * 7, so sprite values 0 to 7 fit.
    /// </summary>
    private readonly float[] m_LaserSensibilities = new float[56];
    
    #endregion

    public LaserSensibilityManager()
    {
        RetrieveLaserSensibilities();
    }

    /// <summary>
    /// Example: a sprite type with value 2 and a laser type with value 3 give 2 * 7 + 3 = 17. The
    /// caller's check keeps laser values below 7 so that one row never reads into the next.
    /// </summary>
    private static int GetSensibilityIdx(ESpriteType spriteType, Laser.ELaserType laserType)
    {
        return (int)laserType + (int)spriteType * 7;
    }

    public float GetLaserSensibilityFor(ESpriteType spriteType, Laser.ELaserType laserType)
    {
        // Laser values of 7 or more would reach into another sprite's row. They skip the table and
        // get 1.0 without a log.
        if ((byte)laserType < 7)
        {
            int idx = GetSensibilityIdx(spriteType, laserType);
            // A sprite value of 8 or more gives an index past the end. That case is logged and
            // falls through to 1.0.
            if (idx < m_LaserSensibilities.Length)
            {
                return m_LaserSensibilities[idx];
            }
            else
            {
                XKLog.Log("Error", string.Format(
                    "LaserSensibilityManager :: GetLaserSensibilityFor -> For {0}, cannot find sensibility to {1}",
                    spriteType.ToString(),
                    laserType.ToString()));
            }
        }

        // Neutral factor returned for every rejected lookup.
        return 1.0f;
    }

    private void RetrieveLaserSensibilities()
    {
        //1.0f * Regular Sensibility
        //1e-2f * Almost nothing
        //0f * Full Immunity
        //2f * Double damage (...etc)

        for(int i = 0; i < m_LaserSensibilities.Length; ++i)
        {
            // Sets every slot to regular damage first, including the seventh laser column, which
            // none of the rows below set.
            m_LaserSensibilities[i] = 1.0f;
        }
        
        // Hornet takes 2.5 times regular damage from ice and a fifth from microwaves; the other
        // lasers stay at 1.0. Every row below also sets microwaves to 0.2.
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.Hornet, Laser.ELaserType.LaserBase)] = 1.0f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.Hornet, Laser.ELaserType.LaserIce)] = 2.5f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.Hornet, Laser.ELaserType.LaserFire)] = 1.0f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.Hornet, Laser.ELaserType.LaserChirurgical)] = 1.0f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.Hornet, Laser.ELaserType.LaserMicrowaves)] = 2e-1f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.Hornet, Laser.ELaserType.LaserGrapnel)] = 1.0f;

        // SimpleHornet copies Hornet's row exactly, so both hornets take the same damage.
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.SimpleHornet, Laser.ELaserType.LaserBase)] = 1.0f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.SimpleHornet, Laser.ELaserType.LaserIce)] = 2.5f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.SimpleHornet, Laser.ELaserType.LaserFire)] = 1.0f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.SimpleHornet, Laser.ELaserType.LaserChirurgical)] = 1.0f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.SimpleHornet, Laser.ELaserType.LaserMicrowaves)] = 2e-1f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.SimpleHornet, Laser.ELaserType.LaserGrapnel)] = 1.0f;
        
        // FishStick takes three quarters damage from ice.
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.FishStick, Laser.ELaserType.LaserBase)] = 1.0f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.FishStick, Laser.ELaserType.LaserIce)] = 0.75f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.FishStick, Laser.ELaserType.LaserFire)] = 1.0f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.FishStick, Laser.ELaserType.LaserChirurgical)] = 1.0f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.FishStick, Laser.ELaserType.LaserMicrowaves)] = 2e-1f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.FishStick, Laser.ELaserType.LaserGrapnel)] = 1.0f;

        // Cricket differs from regular damage only in the shared microwave factor.
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.Cricket, Laser.ELaserType.LaserBase)] = 1.0f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.Cricket, Laser.ELaserType.LaserIce)] = 1.0f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.Cricket, Laser.ELaserType.LaserFire)] = 1.0f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.Cricket, Laser.ELaserType.LaserChirurgical)] = 1.0f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.Cricket, Laser.ELaserType.LaserMicrowaves)] = 2e-1f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.Cricket, Laser.ELaserType.LaserGrapnel)] = 1.0f;
        
        // Rot takes a quarter damage from ice.
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.Rot, Laser.ELaserType.LaserBase)] = 1.0f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.Rot, Laser.ELaserType.LaserIce)] = 25e-2f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.Rot, Laser.ELaserType.LaserFire)] = 1.0f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.Rot, Laser.ELaserType.LaserChirurgical)] = 1.0f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.Rot, Laser.ELaserType.LaserMicrowaves)] = 2e-1f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.Rot, Laser.ELaserType.LaserGrapnel)] = 1.0f;

        // HornetMother takes half damage from ice.
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.HornetMother, Laser.ELaserType.LaserBase)] = 1.0f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.HornetMother, Laser.ELaserType.LaserIce)] = 0.5f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.HornetMother, Laser.ELaserType.LaserFire)] = 1.0f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.HornetMother, Laser.ELaserType.LaserChirurgical)] = 1.0f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.HornetMother, Laser.ELaserType.LaserMicrowaves)] = 2e-1f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.HornetMother, Laser.ELaserType.LaserGrapnel)] = 1.0f;

        // The chrysalis is immune to ice, takes a tenth of regular damage from the base laser and
        // half from fire and chirurgical. It takes 20 times from microwaves, which makes
        // microwaves a hundred times stronger on it than on the other rows (20 against 0.2).
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.HornetMotherChrysalis, Laser.ELaserType.LaserBase)] = 1e-1f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.HornetMotherChrysalis, Laser.ELaserType.LaserIce)] = 0f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.HornetMotherChrysalis, Laser.ELaserType.LaserFire)] = 5e-1f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.HornetMotherChrysalis, Laser.ELaserType.LaserChirurgical)] = 5e-1f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.HornetMotherChrysalis, Laser.ELaserType.LaserMicrowaves)] = 2e1f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.HornetMotherChrysalis, Laser.ELaserType.LaserGrapnel)] = 1.0f;

        // This row repeats the chrysalis values under SpawnableEnemiesCount.
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.SpawnableEnemiesCount, Laser.ELaserType.LaserBase)] = 1e-1f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.SpawnableEnemiesCount, Laser.ELaserType.LaserIce)] = 0f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.SpawnableEnemiesCount, Laser.ELaserType.LaserFire)] = 5e-1f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.SpawnableEnemiesCount, Laser.ELaserType.LaserChirurgical)] = 5e-1f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.SpawnableEnemiesCount, Laser.ELaserType.LaserMicrowaves)] = 2e1f;
        m_LaserSensibilities[GetSensibilityIdx(ESpriteType.SpawnableEnemiesCount, Laser.ELaserType.LaserGrapnel)] = 1.0f;
    }
}
