/*
 * Lists character classes, skills and sub skills; skills and sub skills start at 1, so 0 names no
 * member.
 */
namespace Ixsarix.Pegasus.Data.Enums
{
    public enum CharacterClass
    {
        SOLDIER,
        MERCENARY,
        TECHNOLOGIST,
        SPECIALIST
    }

    public enum CharacterSkill
    {
        Strength = 1,
        Dexterity,
        Perception,
        PsiPower
    }

    public enum CharacterSubSkill
    {
        Punching = 1,
        Pistole,
        Rifle,
        LightBlade,
        RushGun,
        Predator,
        LightGatling,
        PsiDamageTransfer
    }
}
