/*
 * Holds the lists of player and monster classes; monster classes add sprites, item drops and
 * formulas that turn a level into XP, gold and a random-item drop chance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class DroppableItem
{
    public float DropRate;
    public Item Item;
}

public class MonsterClass : CharacterClass
{
    public Transform Monster;
    public string SpritePrefix;
    public string SpritePrefixSide;
    public string SpritePrefixRear;
    public CreatureAttributes BaseAttributes;
    public int Level;
    public List<DroppableItem> DroppableItems;
    public MonsterBehaviourSet Behaviour;

    public int GetXpValue(int monsterLevel)
    {
        // The cast truncates: level 4 gives 4^1.6 ≈ 9.19, times 25 is 229.7, so 229.
        return (int)(Mathf.Pow(monsterLevel, 1.6f) * 25);
    }

    public int GetGoldValue(int monsterLevel)
    {
        // Level 3 gives 4 × 3 × 2 = 24.
        return (1 + monsterLevel) * monsterLevel * 2;
    }

    public float GetItemDropRate(int monsterLevel)
    {
        return Mathf.Sqrt(monsterLevel) * 0.012f;
    }
}

public class ClassManager : MonoBehaviour
{
    public List<CharacterClass> Classes;
    public List<MonsterClass> Monsters;

    public CharacterClass FindClass(string name)
    {
        // The first class whose asset name matches, or null if none does.
        return Classes.Find(c => c.Name == name);
    }
}
