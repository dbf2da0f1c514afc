/*
 * Flag enum of equipment slots, each a distinct bit of a 16-bit value, so several slots combine
 * into one value.
 */
using System;

namespace VoidKingdoms.Game
{
    [Flags]
    public enum EquipmentSlot : ushort
    {
        None,

        MainHand = 1,
        Offhand = 2,
        Torso = 4,
        Head = 8,
        Legs = 16,
        Arms = 32,
        Feet = 64,
        Hands = 128,
        Belt = 256,
        Back = 512,
        Shoulders = 1024,
        Earrings = 2048,
        Necklace = 4096,
        Ring = 8192
    }
}
