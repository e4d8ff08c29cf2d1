/*
 * Nests a Weapon type with a public Cost inside Weapons, which keeps a private list of them.
 */
using System.Collections.Generic;

namespace XNADemo
{
    public class Weapons
    {
        List<Weapon> m_Weapons = new List<Weapon>();

        public class Weapon
        {
            public float Cost;

            public GameLogic.Object Create()
            {
                return null;
            }
        }
    }
}
