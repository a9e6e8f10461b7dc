/*
 * Holds one ACTIONMOD.DAT row: a base value, a count, and eight fixed target and factor slots,
 * each property read and written as a column of that name.
 */
namespace Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos
{
    /// <summary>
    /// Base plus Nom weighted skill targets, read as the numbered Target/Factor pairs.
    /// </summary>
    public class ActionMod : IxsarixDefinitionBase
    {
        public int Nom { get; set; }
        public float Base { get; set; }
        /// <summary>
        /// A slot a row doesn't fill still exists, reads as 0, and is written back as 0.
        /// </summary>
        public int Target1 { get; set; }
        public float Factor1 { get; set; }
        public int Target2 { get; set; }
        public float Factor2 { get; set; }
        public int Target3 { get; set; }
        public float Factor3 { get; set; }
        public int Target4 { get; set; }
        public float Factor4 { get; set; }
        public int Target5 { get; set; }
        public float Factor5 { get; set; }
        public int Target6 { get; set; }
        public float Factor6 { get; set; }
        public int Target7 { get; set; }
        public float Factor7 { get; set; }
        public int Target8 { get; set; }
        public float Factor8 { get; set; }
    }
}
