/*
 * Holds one GAMEPLAYSETTING.DAT row: a single float value under an identifier.
 */
namespace Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos
{
    public class GamePlaySetting : IxsarixDefinitionBase
    {
        public float Value { get; set; }
    }
}
