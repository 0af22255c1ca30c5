using UnityEngine;

/// <summary>
/// Counters of one game, saved with it, or of every game played, kept in PlayerPrefs.
/// </summary>
public class GameStats
{
    public float PlayedBefore;
    public int TreasuresFound;
    public int HeroesRecruited;
    public int QuestsCompleted;

    private float m_since = Time.realtimeSinceStartup;

    /// <summary>
    /// In seconds, up to now.
    /// </summary>
    public float TimePlayed
    {
        get { return PlayedBefore + Time.realtimeSinceStartup - m_since; }
    }

    public static GameStats Lifetime()
    {
        return new GameStats
        {
            PlayedBefore = PlayerPrefs.GetFloat("TimePlayed"),
            TreasuresFound = PlayerPrefs.GetInt("TreasuresFound"),
            HeroesRecruited = PlayerPrefs.GetInt("HeroesRecruited"),
            QuestsCompleted = PlayerPrefs.GetInt("QuestsCompleted"),
        };
    }

    /// <summary>
    /// Counts the time played so far into PlayedBefore, and stores the lifetime counters.
    /// </summary>
    public void Write()
    {
        PlayedBefore = TimePlayed;
        m_since = Time.realtimeSinceStartup;
        Game.UniverseStats.PlayedBefore = Game.UniverseStats.TimePlayed;
        Game.UniverseStats.m_since = m_since;
        PlayerPrefs.SetFloat("TimePlayed", Game.UniverseStats.PlayedBefore);
        PlayerPrefs.SetInt("TreasuresFound", Game.UniverseStats.TreasuresFound);
        PlayerPrefs.SetInt("HeroesRecruited", Game.UniverseStats.HeroesRecruited);
        PlayerPrefs.SetInt("QuestsCompleted", Game.UniverseStats.QuestsCompleted);
    }
}
