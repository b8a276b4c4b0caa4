// Stand-in for the game's characters: bosses, creatures and players, their deaths and the biomes a
// player has seen. What the game would show goes to standard output.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    public bool m_boss;
    public string m_name = "";
    public int m_level = 1;
    public bool m_tamed;
    private HitData m_lastHit;
    private ZNetView m_nview;

    private void Awake() { m_nview = GetComponent<ZNetView>(); }

    public bool IsPlayer() => this is Player;
    public bool IsTamed() => m_tamed;
    public int GetLevel() => m_level;

    // Every hit in this stand-in is deadly.
    public void Damage(HitData hit)
    {
        m_lastHit = hit;
        // Every hit kills here, whatever the damage. In the game a hit only subtracts from health,
        // and death comes when health runs out.
        OnDeath();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnDeath()
    {
        System.Console.WriteLine("[World] " + Localization.instance.Localize(m_name) + " dies.");
        Destroy(gameObject);
    }
}

public class Humanoid : Character { }

public class Player : Humanoid
{
    public static Player m_localPlayer;
    public long m_playerID;
    public string m_playerName = "";
    private readonly HashSet<string> m_knownBiome = new HashSet<string>();
    private bool m_dead;

    public long GetPlayerID() => m_playerID;
    public string GetPlayerName() => m_playerName;
    public bool IsDead() => m_dead;
    public Heightmap.Biome GetCurrentBiome() => WorldGenerator.instance.GetBiome(transform.position);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSpawned(bool spawnValkyrie)
    {
        m_dead = false;
        System.Console.WriteLine("[World] " + m_playerName + (spawnValkyrie ? " is brought by the Valkyrie." : " spawns."));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnDeath()
    {
        // This stub only marks the player dead and prints a line. The game's player death also
        // does more, such as leaving a tombstone with the player's items.
        m_dead = true;
        System.Console.WriteLine("[World] " + m_playerName + " dies.");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddKnownBiome(BiomeSector biome)
    {
        if (m_knownBiome.Add(biome.GetName(false))) System.Console.WriteLine("[World] " + m_playerName + " discovers " + biome.GetName(false) + ".");
    }
}

public class HitData
{
    public enum HitType
    {
        Undefined, EnemyHit, PlayerHit, Fall, Drowning, Burning, Freezing, Poisoned, Water, Smoke, EdgeOfWorld,
        Impact, Cart, Tree, Self, Structural, Turret, Boat, Stalagtite, Catapult, CinderFire, AshlandOcean, Lava,
        Obliterator, Drawbridge
    }

    public HitType m_hitType;
    public Character m_attacker;
    public Character GetAttacker() => m_attacker;
}

public class Heightmap
{
    public enum Biome { None = 0, Meadows = 1, Swamp = 2, Mountain = 4, BlackForest = 8, Plains = 16, AshLands = 32, DeepNorth = 64, Ocean = 256, Mistlands = 512 }
}

public class BiomeSector
{
    public Heightmap.Biome Biome;
    public BiomeSector(Heightmap.Biome biome) { Biome = biome; }
    public string GetName(bool localized) => Biome.ToString();
}

public interface Hoverable
{
    string GetHoverText();
    string GetHoverName();
}

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
    bool UseItem(Humanoid user, ItemDrop.ItemData item);
}

public class ItemDrop : MonoBehaviour
{
    public class ItemData { }
}
