/*
 * Holds one shared attacker index that any code can read or set; it starts at -1 until something
 * assigns it.
 */
using UnityEngine;

public static class AttackAIBlackboard
{
    static int m_nFirstAttackerToAttack = -1;
    public static int FirstAttackerToAttack
    {
        get { return m_nFirstAttackerToAttack;  }
        set { m_nFirstAttackerToAttack = value; }
    }
}
