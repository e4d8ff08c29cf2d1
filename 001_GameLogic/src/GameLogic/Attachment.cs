/*
 * Maps each attachment type's descriptor to a new attachment instance and lists the descriptors on
 * offer. Each concrete attachment exposes one static Descriptor, GetDescriptors gathers them, and
 * CreateFromDescriptor turns a chosen one back into a new object. Matching is by reference, so
 * only those exact static instances work.
 */
using System.Collections.Generic;

namespace GameLogic
{
    public abstract class Attachment : MessageableObject
    {
        public class Descriptor
        {
            public string Name;
            public float Cost;
            public float Crystals;
            public string Description;
            public string Icon;

            public Descriptor(string sName, float fCost, float fCrystals, string sDescription, string sIcon)
            {
                Name = sName;
                Cost = fCost;
                Crystals = fCrystals;
                Description = sDescription;
                Icon = sIcon;
            }
        }

        /// <summary>
        /// All-null, zero fallback that GetDescriptor returns for subclasses that do not override
        /// it. It is not in GetDescriptors, and CreateFromDescriptor has no branch for it, so it
        /// yields null.
        /// </summary>
        private static Descriptor s_Descriptor = new Descriptor(null, 0, 0, null, null);

        /// <summary>
        /// Compares references with ==, not field values. A new Descriptor with the same name and
        /// costs matches nothing and returns null, as does null input.
        /// </summary>
        public static Object CreateFromDescriptor(Descriptor descriptor)
        {
            if (descriptor == BasicBeamGun.s_Descriptor)
            {
                return new BasicBeamGun();
            }
            if (descriptor == BasicGun.s_Descriptor)
            {
                return new BasicGun();
            }
            if (descriptor == EscortBasicGun.s_Descriptor)
            {
                return new EscortBasicGun();
            }
            if (descriptor == MediumGun.s_Descriptor)
            {
                return new MediumGun();
            }
            if (descriptor == DisablerBeamGun.s_Descriptor)
            {
                return new DisablerBeamGun();
            }
            if (descriptor == LauncherGun.s_Descriptor)
            {
                return new LauncherGun();
            }
            return null;
        }

        /// <summary>
        /// Builds a new list on each call, so callers may add or remove entries freely, though the
        /// Descriptor objects inside are shared instances.
        /// </summary>
        public static List<Descriptor> GetDescriptors()
        {
            List<Descriptor> descriptors = new List<Descriptor>();
            descriptors.Add(BasicGun.s_Descriptor);
            descriptors.Add(BasicBeamGun.s_Descriptor);
            descriptors.Add(EscortBasicGun.s_Descriptor);
            descriptors.Add(MediumGun.s_Descriptor);
            descriptors.Add(DisablerBeamGun.s_Descriptor);
            descriptors.Add(LauncherGun.s_Descriptor);
            return descriptors;
        }

        public virtual Descriptor GetDescriptor()
        {
            return s_Descriptor;
        }
    }
}
