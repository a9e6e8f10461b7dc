/*
 * Declares getters for a character's health, stamina and psi pool sizes.
 */
namespace Ixsarix.Pegasus.Game.Contracts
{
    public interface ICharacterPoolCalculator
    {
        float GetHealth();
        float GetStamina();
        float GetPsiPool();
    }
}
