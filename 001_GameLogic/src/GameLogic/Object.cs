/*
 * Base type for game objects: flag bits, team, name, the Update, OnCreated and OnDestroyed
 * lifecycle calls, and access to the scene object.
 */
using System;
using XNAEngine.XNAObjects;

namespace GameLogic
{
    public abstract class Object
    {
        public enum FlagTypes
        {
            Targetable = 1 << 1,
            TruckIsSafe = 1 << 2,
            Constant = 1 << 15
        }
        public enum Message
        {
            AimAt,
            FireAt,
            SetNormal,
            SetParent,
            AbductBeam,
            AbductBeamWide,
            AbductingYou
        }

        public const int FlagsAny = 0xffff;
        /// <summary>
        /// Every object starts with the Constant bit set.
        /// </summary>
        public int Flags = (int)FlagTypes.Constant;

        protected string m_sName = null;
        public string Name { get { return m_sName; } }

        public int Team = 0;

        public Object Next = null;
        public bool Live = false;

        public void SetFlag(FlagTypes flag)
        {
            Flags |= (int)flag;
        }
        public void ClearFlag(FlagTypes flag)
        {
            // Subtracting the flag from the 16-bit mask leaves every other bit set, e.g.
            // Targetable (2) gives 0xfffd.
            Flags &= FlagsAny - (int)flag;
        }
        public bool HasFlag(FlagTypes flag)
        {
            return (Flags & (int)flag) != 0;
        }
        /// <summary>
        /// True when any bit of iFlags is set, e.g. Flags 0x8002 tested with 2 gives true.
        /// </summary>
        public bool IntersectsFlags(int iFlags)
        {
            return (Flags & iFlags) != 0;    
        }
        
        public abstract void Update();

        public abstract void OnCreated();
        public abstract void OnDestroyed();

        public virtual void OnDamage(float fDamage, Object objInitiator) { }

        public abstract XNAObject GetObject();
    }
}
